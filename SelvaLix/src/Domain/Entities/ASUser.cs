namespace SelvaLix.Domain.Entities
{
  using SelvaLix.Extensions;
  using log4net;
  using PelteLin.NET.Dapper.Attributes;
  using PelteLin.NET.Dapper.Domain.Entities;
  using System;
  using System.ComponentModel.DataAnnotations;
  using System.Reflection;

  /// <summary>
  /// Defines the <see cref="ASUser" />
  /// </summary>
  public class ASUser : Entity
  {
    /// <summary>
    /// Defines the log
    /// </summary>
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Defines the _idUser
    /// </summary>
    private int _idUser;

    /// <summary>
    /// Defines the _Username
    /// </summary>
    private string _Username;

    /// <summary>
    /// Defines the _Password
    /// </summary>
    private string _Password;

    /// <summary>
    /// Defines the _FirstName
    /// </summary>
    private string _FirstName;

    /// <summary>
    /// Defines the _LastName
    /// </summary>
    private string _LastName;

    /// <summary>
    /// Defines the _Alias
    /// </summary>
    private string _Alias;

    /// <summary>
    /// Defines the _eMail
    /// </summary>
    private string _eMail;

    /// <summary>
    /// Defines the _IsAdministrator
    /// </summary>
    private bool _IsAdministrator;

    /// <summary>
    /// Defines the _ViewAndModify
    /// </summary>
    private bool _ViewAndModify;

    /// <summary>
    /// Defines the _Tools
    /// </summary>
    private bool _Tools;

    /// <summary>
    /// Defines the _IsActive
    /// </summary>
    private bool _IsActive;

    /// <summary>
    /// Defines the _ChangePassword
    /// </summary>
    private bool _ChangePassword;

    /// <summary>
    /// Defines the _CreateKeys
    /// </summary>
    private bool _CreateKeys;

    /// <summary>
    /// Defines the _Reports
    /// </summary>
    private bool _Reports;

    /// <summary>
    /// Defines the _Language
    /// </summary>
    private string _Language;

    /// <summary>
    /// Defines the _LastLogin
    /// </summary>
    private DateTime? _LastLogin;

    /// <summary>
    /// Defines the _DateFormat
    /// </summary>
    private string _DateFormat;

    /// <summary>
    /// Defines the _DisplayFieldsWASRequest
    /// </summary>
    private string _DisplayFieldsWASRequest;

    /// <summary>
    /// Defines the _DisplayFieldsWASActivation
    /// </summary>
    private string _DisplayFieldsWASActivation;

    /// <summary>
    /// Defines the _GridFontSize
    /// </summary>
    private string _GridFontSize;

    /// <summary>
    /// Defines the _GridRowCount
    /// </summary>
    private double _GridRowCount;

    /// <summary>
    /// Defines the _ReportGenTimeout
    /// </summary>
    private int _ReportGenTimeout;

    /// <summary>
    /// Defines the _DefaultProject
    /// </summary>
    private string _DefaultProject;

    /// <summary>
    /// Defines the _AllProjects
    /// </summary>
    private bool _AllProjects;

    /// <summary>
    /// Defines the _ShowModulename
    /// </summary>
    private bool _ShowModulename;

    /// <summary>
    /// Defines the _SessionTimeout
    /// </summary>
    private int _SessionTimeout;

    /// <summary>
    /// Defines the _Timezone
    /// </summary>
    private string _Timezone;

    /// <summary>
    /// Defines the _Start_SearchProject
    /// </summary>
    private string _Start_SearchProject;

    /// <summary>
    /// Defines the _Start_WhereToSearch
    /// </summary>
    private string _Start_WhereToSearch;

    /// <summary>
    /// Defines the _Start_TransDistDur
    /// </summary>
    private string _Start_TransDistDur;

    /// <summary>
    /// Defines the _Start_TransHistDur
    /// </summary>
    private string _Start_TransHistDur;

    /// <summary>
    /// Defines the _Analytics_Project
    /// </summary>
    private string _Analytics_Project;

    /// <summary>
    /// Defines the _Analytics_Module
    /// </summary>
    private string _Analytics_Module;

    /// <summary>
    /// Defines the _Analytics_Duration
    /// </summary>
    private string _Analytics_Duration;

    /// <summary>
    /// Defines the _Analytics_Entry
    /// </summary>
    private string _Analytics_Entry;

    /// <summary>
    /// Defines the _Analytics_Version
    /// </summary>
    private string _Analytics_Version;

    /// <summary>
    /// Defines the _DefaultView
    /// </summary>
    private string _DefaultView;

    /// <summary>
    /// Defines the _AllowManualProductActivation
    /// </summary>
    private bool _AllowManualProductActivation;

    /// <summary>
    /// Defines the _DeactivateLicenseUsage
    /// </summary>
    private bool _DeactivateLicenseUsage;

    /// <summary>
    /// Defines the _ModifyNotes
    /// </summary>
    private bool _ModifyNotes;

    /// <summary>
    /// Defines the _CreateAddressOrReseller
    /// </summary>
    private bool _CreateAddressOrReseller;

    /// <summary>
    /// Defines the _Metrics
    /// </summary>
    private bool _Metrics;

    /// <summary>
    /// Defines the _ModifyKey
    /// </summary>
    private bool _ModifyKey;

    /// <summary>
    /// Defines the _DeleteKeyAddressReseller
    /// </summary>
    private bool _DeleteKeyAddressReseller;

    /// <summary>
    /// Defines the _ModifyLicenseFiles
    /// </summary>
    private bool _ModifyLicenseFiles;

    /// <summary>
    /// Defines the _Start_TypeOfSearch
    /// </summary>
    private string _Start_TypeOfSearch;

    /// <summary>
    /// Defines the _AutomatedNotice
    /// </summary>
    private bool _AutomatedNotice;

    /// <summary>
    /// Defines the _AllAddresses
    /// </summary>
    private bool _AllAddresses;

    /// <summary>
    /// Defines the _AddressesWithKey
    /// </summary>
    private bool _AddressesWithKey;

    /// <summary>
    /// Defines the _AddressesWithoutKey
    /// </summary>
    private bool _AddressesWithoutKey;

    /// <summary>
    /// Defines the _UserTheme
    /// </summary>
    private string _UserTheme;

    /// <summary>
    /// Defines the _PasswordUpdatedDate
    /// </summary>
    private DateTime? _PasswordUpdatedDate;

    /// <summary>
    /// Defines the _SecretAccessKey
    /// </summary>
    private string _SecretAccessKey;

    /// <summary>
    /// Defines the _RecoveryCodes
    /// </summary>
    private string _RecoveryCodes;

    /// <summary>
    /// Defines the _AgreementDate
    /// </summary>
    private DateTime? _AgreementDate;

    /// <summary>
    /// Defines the _MSADisplayDate
    /// </summary>
    private DateTime? _MSADisplayDate;

    /// <summary>
    /// Defines the _Dashboard
    /// </summary>
    private bool _Dashboard;

    /// <summary>
    /// Defines the _ManagePortalUsers
    /// </summary>
    private bool _ManagePortalUsers;

    /// <summary>
    /// Defines the _CreatedBy
    /// </summary>
    private string _CreatedBy;

    /// <summary>
    /// Defines the _ModifiedBy
    /// </summary>
    private string _ModifiedBy;

    /// <summary>
    /// Defines the _TransactionPeriodInMonths
    /// </summary>
    private int _TransactionPeriodInMonths = -1;

    /// <summary>
    /// defines Constructor
    /// </summary>
    public ASUser()
    {
      // The table name is set before any property is assigned, so every instance maps to tblUser.
      // Field initializers such as the -1 for TransactionPeriodInMonths bypass the setters, so
      // construction adds nothing to ChangedAttributes.
      _tablename = "tblUser";
    }

    #region Properties

    /// <summary>
    /// Gets or sets the idUser
    /// </summary>
    [Key]
    [Editable(false)]
    public int idUser
    {
      get
      {
        return _idUser;
      }

      set
      {
        // Each setter records its column name only when the new value differs from the held one,
        // so reassigning the same value leaves the field out of ChangedAttributes. On a new
        // record, assigning 0, false or null records nothing, because those are already the held
        // defaults. Changing a value and then changing it back still leaves the name recorded, and
        // each real change calls Add again. Key and Editable(false) do not stop this setter from
        // recording "idUser".
        if (_idUser != value)
        {
          this._idUser = value;

          this.ChangedAttributes.Add("idUser");
        }
      }
    }

    /// <summary>
    /// Gets or sets the Username
    /// </summary>
    [DataType(DataType.Text)]
    [StringLength(50)]
    public string Username
    {
      get
      {
        return _Username;
      }

      set
      {
        // Strings are compared with the ordinal, case-sensitive string operator, so "abc" to "ABC"
        // is a change, and null and "" count as different values. The StringLength attribute is
        // not checked here: a 51-character value is held and recorded, and only a validator
        // reading the attribute would reject it.
        if (_Username != value)
        {
          this._Username = value;

          this.ChangedAttributes.Add("Username");
        }
      }
    }

    /// <summary>
    /// Gets or sets the Password
    /// </summary>
    [DataType(DataType.Text)]
    [StringLength(50)]
    public string Password
    {
      get
      {
        return _Password;
      }

      set
      {
        if (_Password != value)
        {
          this._Password = value;

          this.ChangedAttributes.Add("Password");
        }
      }
    }

    /// <summary>
    /// Gets or sets the FirstName
    /// </summary>
    [DataType(DataType.Text)]
    [StringLength(50)]
    public string FirstName
    {
      get
      {
        return _FirstName;
      }

      set
      {
        if (_FirstName != value)
        {
          this._FirstName = value;

          this.ChangedAttributes.Add("FirstName");
        }
      }
    }

    /// <summary>
    /// Gets or sets the LastName
    /// </summary>
    [DataType(DataType.Text)]
    [StringLength(50)]
    public string LastName
    {
      get
      {
        return _LastName;
      }

      set
      {
        if (_LastName != value)
        {
          this._LastName = value;

          this.ChangedAttributes.Add("LastName");
        }
      }
    }

    /// <summary>
    /// Gets or sets the Alias
    /// </summary>
    [DataType(DataType.Text)]
    [StringLength(50)]
    public string Alias
    {
      get
      {
        return _Alias;
      }

      set
      {
        if (_Alias != value)
        {
          this._Alias = value;

          this.ChangedAttributes.Add("Alias");
        }
      }
    }

    /// <summary>
    /// Gets or sets the eMail
    /// </summary>
    [DataType(DataType.Text)]
    [StringLength(255)]
    public string eMail
    {
      get
      {
        return _eMail;
      }

      set
      {
        if (_eMail != value)
        {
          this._eMail = value;

          this.ChangedAttributes.Add("eMail");
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether IsAdministrator
    /// </summary>
    public bool IsAdministrator
    {
      get
      {
        return _IsAdministrator;
      }

      set
      {
        if (_IsAdministrator != value)
        {
          this._IsAdministrator = value;

          this.ChangedAttributes.Add("IsAdministrator");
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether ViewAndModify
    /// </summary>
    public bool ViewAndModify
    {
      get
      {
        return _ViewAndModify;
      }

      set
      {
        if (_ViewAndModify != value)
        {
          this._ViewAndModify = value;

          this.ChangedAttributes.Add("ViewAndModify");
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether Tools
    /// </summary>
    public bool Tools
    {
      get
      {
        return _Tools;
      }

      set
      {
        if (_Tools != value)
        {
          this._Tools = value;

          this.ChangedAttributes.Add("Tools");
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether IsActive
    /// </summary>
    public bool IsActive
    {
      get
      {
        return _IsActive;
      }

      set
      {
        if (_IsActive != value)
        {
          this._IsActive = value;

          this.ChangedAttributes.Add("IsActive");
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether ChangePassword
    /// </summary>
    public bool ChangePassword
    {
      get
      {
        return _ChangePassword;
      }

      set
      {
        if (_ChangePassword != value)
        {
          this._ChangePassword = value;

          this.ChangedAttributes.Add("ChangePassword");
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether CreateKeys
    /// </summary>
    public bool CreateKeys
    {
      get
      {
        return _CreateKeys;
      }

      set
      {
        if (_CreateKeys != value)
        {
          this._CreateKeys = value;

          this.ChangedAttributes.Add("CreateKeys");
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether Reports
    /// </summary>
    public bool Reports
    {
      get
      {
        return _Reports;
      }

      set
      {
        if (_Reports != value)
        {
          this._Reports = value;

          this.ChangedAttributes.Add("Reports");
        }
      }
    }

    /// <summary>
    /// Gets or sets the Language
    /// </summary>
    [DataType(DataType.Text)]
    [StringLength(50)]
    public string Language
    {
      get
      {
        return _Language;
      }

      set
      {
        if (_Language != value)
        {
          this._Language = value;

          this.ChangedAttributes.Add("Language");
        }
      }
    }

    /// <summary>
    /// Gets or sets the LastLogin
    /// </summary>
    [DataType(DataType.DateTime)]
    public DateTime LastLogin
    {
      get
      {
        // A null column is exposed as DateTime.MinValue, so callers cannot tell a stored null from
        // a stored MinValue through this property.
        return _LastLogin ?? DateTime.MinValue;
      }

      set
      {
        // The comparison uses the same null-to-MinValue mapping as the getter, so assigning
        // MinValue to an unset date records nothing. DateTime equality compares ticks only.
        // Assigning the same instant with a different Kind is not a change, and the held Kind
        // stays as it was.
        if ((_LastLogin ?? DateTime.MinValue) != value)
        {
          // MinValue is written back as null, so the column holds null rather than the minimum
          // date. For example, if a date is held and MinValue is assigned, the field becomes null
          // and "LastLogin" is recorded; reading afterwards returns MinValue.
          if (value == DateTime.MinValue)
          {
            this._LastLogin = null;
          }
          else
          {
            this._LastLogin = value;
          }

          this.ChangedAttributes.Add("LastLogin");
        }
      }
    }

    /// <summary>
    /// Gets or sets the DateFormat
    /// </summary>
    [DataType(DataType.Text)]
    [StringLength(40)]
    public string DateFormat
    {
      get
      {
        return _DateFormat;
      }

      set
      {
        if (_DateFormat != value)
        {
          this._DateFormat = value;

          this.ChangedAttributes.Add("DateFormat");
        }
      }
    }

    /// <summary>
    /// Gets or sets the DisplayFieldsWASRequest
    /// </summary>
    [DataType(DataType.Text)]
    [StringLength(255)]
    public string DisplayFieldsWASRequest
    {
      get
      {
        return _DisplayFieldsWASRequest;
      }

      set
      {
        if (_DisplayFieldsWASRequest != value)
        {
          this._DisplayFieldsWASRequest = value;

          this.ChangedAttributes.Add("DisplayFieldsWASRequest");
        }
      }
    }

    /// <summary>
    /// Gets or sets the DisplayFieldsWASActivation
    /// </summary>
    [DataType(DataType.Text)]
    [StringLength(255)]
    public string DisplayFieldsWASActivation
    {
      get
      {
        return _DisplayFieldsWASActivation;
      }

      set
      {
        if (_DisplayFieldsWASActivation != value)
        {
          this._DisplayFieldsWASActivation = value;

          this.ChangedAttributes.Add("DisplayFieldsWASActivation");
        }
      }
    }

    /// <summary>
    /// Gets or sets the GridFontSize
    /// </summary>
    [DataType(DataType.Text)]
    [StringLength(40)]
    public string GridFontSize
    {
      get
      {
        return _GridFontSize;
      }

      set
      {
        if (_GridFontSize != value)
        {
          this._GridFontSize = value;

          this.ChangedAttributes.Add("GridFontSize");
        }
      }
    }

    /// <summary>
    /// Gets or sets the GridRowCount
    /// </summary>
    public double GridRowCount
    {
      get
      {
        return _GridRowCount;
      }

      set
      {
        // Doubles are compared exactly, so 25 and 25.0000001 differ and record a change. NaN never
        // equals itself, so assigning NaN records "GridRowCount" every time, even when NaN is
        // already held.
        if (_GridRowCount != value)
        {
          this._GridRowCount = value;

          this.ChangedAttributes.Add("GridRowCount");
        }
      }
    }

    /// <summary>
    /// Gets or sets the ReportGenTimeout
    /// </summary>
    public int ReportGenTimeout
    {
      get
      {
        return _ReportGenTimeout;
      }

      set
      {
        if (_ReportGenTimeout != value)
        {
          this._ReportGenTimeout = value;

          this.ChangedAttributes.Add("ReportGenTimeout");
        }
      }
    }

    /// <summary>
    /// Gets or sets the DefaultProject
    /// </summary>
    [DataType(DataType.Text)]
    [StringLength(255)]
    public string DefaultProject
    {
      get
      {
        return _DefaultProject;
      }

      set
      {
        if (_DefaultProject != value)
        {
          this._DefaultProject = value;

          this.ChangedAttributes.Add("DefaultProject");
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether AllProjects
    /// </summary>
    public bool AllProjects
    {
      get
      {
        return _AllProjects;
      }

      set
      {
        if (_AllProjects != value)
        {
          this._AllProjects = value;

          this.ChangedAttributes.Add("AllProjects");
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether ShowModulename
    /// </summary>
    public bool ShowModulename
    {
      get
      {
        return _ShowModulename;
      }

      set
      {
        if (_ShowModulename != value)
        {
          this._ShowModulename = value;

          this.ChangedAttributes.Add("ShowModulename");
        }
      }
    }

    /// <summary>
    /// Gets or sets the SessionTimeout
    /// </summary>
    public int SessionTimeout
    {
      get
      {
        return _SessionTimeout;
      }

      set
      {
        if (_SessionTimeout != value)
        {
          this._SessionTimeout = value;

          this.ChangedAttributes.Add("SessionTimeout");
        }
      }
    }

    /// <summary>
    /// Gets or sets the Timezone
    /// </summary>
    [DataType(DataType.Text)]
    [StringLength(250)]
    public string Timezone
    {
      get
      {
        return _Timezone;
      }

      set
      {
        if (_Timezone != value)
        {
          this._Timezone = value;

          this.ChangedAttributes.Add("Timezone");
        }
      }
    }

    /// <summary>
    /// Gets or sets the TransactionPeriodInMonths
    /// </summary>
    public int TransactionPeriodInMonths
    {
      get
      {
        return _TransactionPeriodInMonths;
      }

      set
      {
        // The field starts at -1 through its initializer, not through this setter. A new record
        // that keeps -1 never lists this column. Unlike the other int fields, assigning 0 to a new
        // record is a real change, because 0 differs from -1.
        if (_TransactionPeriodInMonths != value)
        {
          this._TransactionPeriodInMonths = value;

          this.ChangedAttributes.Add("TransactionPeriodInMonths");
        }
      }
    }

    /// <summary>
    /// Gets or sets the Start_SearchProject
    /// </summary>
    [DataType(DataType.Text)]
    [StringLength(255)]
    public string Start_SearchProject
    {
      get
      {
        return _Start_SearchProject;
      }

      set
      {
        if (_Start_SearchProject != value)
        {
          this._Start_SearchProject = value;

          this.ChangedAttributes.Add("Start_SearchProject");
        }
      }
    }

    /// <summary>
    /// Gets or sets the Start_WhereToSearch
    /// </summary>
    [DataType(DataType.Text)]
    [StringLength(255)]
    public string Start_WhereToSearch
    {
      get
      {
        return _Start_WhereToSearch;
      }

      set
      {
        if (_Start_WhereToSearch != value)
        {
          this._Start_WhereToSearch = value;

          this.ChangedAttributes.Add("Start_WhereToSearch");
        }
      }
    }

    /// <summary>
    /// Gets or sets the Start_TransDistDur
    /// </summary>
    [DataType(DataType.Text)]
    [StringLength(255)]
    public string Start_TransDistDur
    {
      get
      {
        return _Start_TransDistDur;
      }

      set
      {
        if (_Start_TransDistDur != value)
        {
          this._Start_TransDistDur = value;

          this.ChangedAttributes.Add("Start_TransDistDur");
        }
      }
    }

    /// <summary>
    /// Gets or sets the Start_TransHistDur
    /// </summary>
    [DataType(DataType.Text)]
    [StringLength(255)]
    public string Start_TransHistDur
    {
      get
      {
        return _Start_TransHistDur;
      }

      set
      {
        if (_Start_TransHistDur != value)
        {
          this._Start_TransHistDur = value;

          this.ChangedAttributes.Add("Start_TransHistDur");
        }
      }
    }

    /// <summary>
    /// Gets or sets the Analytics_Project
    /// </summary>
    [DataType(DataType.Text)]
    [StringLength(255)]
    public string Analytics_Project
    {
      get
      {
        return _Analytics_Project;
      }

      set
      {
        if (_Analytics_Project != value)
        {
          this._Analytics_Project = value;

          this.ChangedAttributes.Add("Analytics_Project");
        }
      }
    }

    /// <summary>
    /// Gets or sets the Analytics_Module
    /// </summary>
    [DataType(DataType.Text)]
    [StringLength(255)]
    public string Analytics_Module
    {
      get
      {
        return _Analytics_Module;
      }

      set
      {
        if (_Analytics_Module != value)
        {
          this._Analytics_Module = value;

          this.ChangedAttributes.Add("Analytics_Module");
        }
      }
    }

    /// <summary>
    /// Gets or sets the Analytics_Duration
    /// </summary>
    [DataType(DataType.Text)]
    [StringLength(255)]
    public string Analytics_Duration
    {
      get
      {
        return _Analytics_Duration;
      }

      set
      {
        if (_Analytics_Duration != value)
        {
          this._Analytics_Duration = value;

          this.ChangedAttributes.Add("Analytics_Duration");
        }
      }
    }

    /// <summary>
    /// Gets or sets the Analytics_Entry
    /// </summary>
    [DataType(DataType.Text)]
    [StringLength(255)]
    public string Analytics_Entry
    {
      get
      {
        return _Analytics_Entry;
      }

      set
      {
        if (_Analytics_Entry != value)
        {
          this._Analytics_Entry = value;

          this.ChangedAttributes.Add("Analytics_Entry");
        }
      }
    }

    /// <summary>
    /// Gets or sets the Analytics_Version
    /// </summary>
    [DataType(DataType.Text)]
    [StringLength(255)]
    public string Analytics_Version
    {
      get
      {
        return _Analytics_Version;
      }

      set
      {
        if (_Analytics_Version != value)
        {
          this._Analytics_Version = value;

          this.ChangedAttributes.Add("Analytics_Version");
        }
      }
    }

    /// <summary>
    /// Gets or sets the DefaultView
    /// </summary>
    [DataType(DataType.Text)]
    [StringLength(40)]
    public string DefaultView
    {
      get
      {
        return _DefaultView;
      }

      set
      {
        if (_DefaultView != value)
        {
          this._DefaultView = value;

          this.ChangedAttributes.Add("DefaultView");
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether allow user to activate product manually
    /// </summary>
    public bool AllowManualProductActivation
    {
      get
      {
        return _AllowManualProductActivation;
      }

      set
      {
        if (_AllowManualProductActivation != value)
        {
          this._AllowManualProductActivation = value;

          this.ChangedAttributes.Add("AllowManualProductActivation");
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether user has permission to remove activated product
    /// </summary>
    public bool DeactivateLicenseUsage
    {
      get
      {
        return _DeactivateLicenseUsage;
      }

      set
      {
        if (_DeactivateLicenseUsage != value)
        {
          this._DeactivateLicenseUsage = value;

          this.ChangedAttributes.Add("DeactivateLicenseUsage");
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether ModifyNotes
    /// </summary>
    public bool ModifyNotes
    {
      get
      {
        return _ModifyNotes;
      }

      set
      {
        if (_ModifyNotes != value)
        {
          this._ModifyNotes = value;

          this.ChangedAttributes.Add("ModifyNotes");
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether CreateAddressOrReseller
    /// </summary>
    public bool CreateAddressOrReseller
    {
      get
      {
        return _CreateAddressOrReseller;
      }

      set
      {
        if (_CreateAddressOrReseller != value)
        {
          this._CreateAddressOrReseller = value;

          this.ChangedAttributes.Add("CreateAddressOrReseller");
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether Metrics
    /// </summary>
    public bool Metrics
    {
      get
      {
        return _Metrics;
      }

      set
      {
        if (_Metrics != value)
        {
          this._Metrics = value;

          this.ChangedAttributes.Add("Metrics");
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether ModifyKey
    /// </summary>
    public bool ModifyKey
    {
      get
      {
        return _ModifyKey;
      }

      set
      {
        if (_ModifyKey != value)
        {
          this._ModifyKey = value;

          this.ChangedAttributes.Add("ModifyKey");
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether DeleteKeyAddressReseller
    /// </summary>
    public bool DeleteKeyAddressReseller
    {
      get
      {
        return _DeleteKeyAddressReseller;
      }

      set
      {
        if (_DeleteKeyAddressReseller != value)
        {
          this._DeleteKeyAddressReseller = value;

          this.ChangedAttributes.Add("DeleteKeyAddressReseller");
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether ModifyLicenseFiles
    /// </summary>
    public bool ModifyLicenseFiles
    {
      get
      {
        return _ModifyLicenseFiles;
      }

      set
      {
        if (_ModifyLicenseFiles != value)
        {
          this._ModifyLicenseFiles = value;

          this.ChangedAttributes.Add("ModifyLicenseFiles");
        }
      }
    }

    /// <summary>
    /// Gets or sets the Start_TypeOfSearch
    /// </summary>
    [DataType(DataType.Text)]
    [StringLength(255)]
    public string Start_TypeOfSearch
    {
      get
      {
        return _Start_TypeOfSearch;
      }

      set
      {
        if (_Start_TypeOfSearch != value)
        {
          this._Start_TypeOfSearch = value;

          this.ChangedAttributes.Add("Start_TypeOfSearch");
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether automatedNotice
    /// </summary>
    public bool AutomatedNotice
    {
      get
      {
        return _AutomatedNotice;
      }

      set
      {
        if (_AutomatedNotice != value)
        {
          this._AutomatedNotice = value;

          this.ChangedAttributes.Add("AutomatedNotice");
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether AllAddresses
    /// </summary>
    public bool AllAddresses
    {
      get
      {
        return _AllAddresses;
      }

      set
      {
        if (_AllAddresses != value)
        {
          this._AllAddresses = value;

          this.ChangedAttributes.Add("AllAddresses");
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether AddressesWithKey
    /// </summary>
    public bool AddressesWithKey
    {
      get
      {
        return _AddressesWithKey;
      }

      set
      {
        if (_AddressesWithKey != value)
        {
          this._AddressesWithKey = value;

          this.ChangedAttributes.Add("AddressesWithKey");
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether AddressesWithoutKey
    /// </summary>
    public bool AddressesWithoutKey
    {
      get
      {
        return _AddressesWithoutKey;
      }

      set
      {
        if (_AddressesWithoutKey != value)
        {
          this._AddressesWithoutKey = value;

          this.ChangedAttributes.Add("AddressesWithoutKey");
        }
      }
    }

    /// <summary>
    /// Gets or sets the UserTheme
    /// </summary>
    [DataType(DataType.Text)]
    [StringLength(255)]
    public string UserTheme
    {
      get
      {
        return _UserTheme;
      }

      set
      {
        if (_UserTheme != value)
        {
          this._UserTheme = value;

          this.ChangedAttributes.Add("UserTheme");
        }
      }
    }

    /// <summary>
    /// Gets or sets Date when user last changed their Password
    /// </summary>
    [DataType(DataType.DateTime)]
    public DateTime PasswordUpdatedDate
    {
      get
      {
        // A null column reads as MinValue, so a user who never changed the password and one stored
        // with MinValue look the same here.
        return _PasswordUpdatedDate ?? DateTime.MinValue;
      }

      set
      {
        // Same rule as LastLogin: MinValue and null are treated as one value. Assigning MinValue
        // when no date is held records nothing, and assigning it over a held date stores null.
        if ((_PasswordUpdatedDate ?? DateTime.MinValue) != value)
        {
          if (value == DateTime.MinValue)
          {
            this._PasswordUpdatedDate = null;
          }
          else
          {
            this._PasswordUpdatedDate = value;
          }

          this.ChangedAttributes.Add("PasswordUpdatedDate");
        }
      }
    }

    /// <summary>
    /// Gets or sets TOS-7912
    /// Value used as secret access key for device trust feature
    /// </summary>
    [DataType(DataType.Text)]
    [StringLength(255)]
    public string SecretAccessKey
    {
      // This holds the encrypted text written by SecretAccessKeyOpen. The 255-character limit
      // applies to that stored encrypted form, not to the plain value assigned through
      // SecretAccessKeyOpen.
      get
      {
        return _SecretAccessKey;
      }

      set
      {
        if (_SecretAccessKey != value)
        {
          this._SecretAccessKey = value;

          this.ChangedAttributes.Add("SecretAccessKey");
        }
      }
    }

    /// <summary>
    /// Gets or sets TOS-7647
    /// User to store recovery code
    /// </summary>
    [DataType(DataType.Text)]
    [StringLength(255)]
    public string RecoveryCodes
    {
      // This holds the encrypted form written by RecoveryCodesOpen, not the plain codes.
      get
      {
        return _RecoveryCodes;
      }

      set
      {
        if (_RecoveryCodes != value)
        {
          this._RecoveryCodes = value;

          this.ChangedAttributes.Add("RecoveryCodes");
        }
      }
    }

    /// <summary>
    /// Gets or sets TOS-7792
    /// User to store agreement date
    /// </summary>
    [DataType(DataType.DateTime)]
    public DateTime AgreementDate
    {
      get
      {
        // A null column reads as MinValue, so "no agreement recorded" shows up as the minimum date
        // rather than null.
        return _AgreementDate ?? DateTime.MinValue;
      }

      set
      {
        // Same null-to-MinValue rule as LastLogin; a null agreement date reads as MinValue.
        if ((_AgreementDate ?? DateTime.MinValue) != value)
        {
          if (value == DateTime.MinValue)
          {
            this._AgreementDate = null;
          }
          else
          {
            this._AgreementDate = value;
          }

          this.ChangedAttributes.Add("AgreementDate");
        }
      }
    }

    /// <summary>
    /// Gets or sets the MSADisplayDate
    /// </summary>
    [DataType(DataType.DateTime)]
    public DateTime MSADisplayDate
    {
      get
      {
        // A null column reads as MinValue.
        return _MSADisplayDate ?? DateTime.MinValue;
      }

      set
      {
        // Same null-to-MinValue rule as LastLogin; a null display date reads as MinValue.
        if ((_MSADisplayDate ?? DateTime.MinValue) != value)
        {
          if (value == DateTime.MinValue)
          {
            this._MSADisplayDate = null;
          }
          else
          {
            this._MSADisplayDate = value;
          }

          this.ChangedAttributes.Add("MSADisplayDate");
        }
      }
    }

    /// <summary>
    /// Gets or sets TOS-7878
    /// Selected permissions for user
    /// </summary>
    public bool Dashboard
    {
      get
      {
        return _Dashboard;
      }

      set
      {
        if (_Dashboard != value)
        {
          this._Dashboard = value;

          this.ChangedAttributes.Add("Dashboard");
        }
      }
    }

    /// <summary>
    /// Gets or sets TOS-7878
    /// Selected permissions for user
    /// </summary>
    public bool ManagePortalUsers
    {
      get
      {
        return _ManagePortalUsers;
      }

      set
      {
        if (_ManagePortalUsers != value)
        {
          this._ManagePortalUsers = value;

          this.ChangedAttributes.Add("ManagePortalUsers");
        }
      }
    }

    /// <summary>
    /// Gets or sets the CreatedBy
    /// </summary>
    [DataType(DataType.Text)]
    [StringLength(40)]
    public string CreatedBy
    {
      get
      {
        return _CreatedBy;
      }

      set
      {
        if (_CreatedBy != value)
        {
          this._CreatedBy = value;

          this.ChangedAttributes.Add("CreatedBy");
        }
      }
    }

    /// <summary>
    /// Gets or sets the ModifiedBy
    /// </summary>
    [DataType(DataType.Text)]
    [StringLength(40)]
    public string ModifiedBy
    {
      get
      {
        return _ModifiedBy;
      }

      set
      {
        if (_ModifiedBy != value)
        {
          this._ModifiedBy = value;

          this.ChangedAttributes.Add("ModifiedBy");
        }
      }
    }

    /// <summary>
    /// Gets or sets the SecretAccessKeyOpen
    /// </summary>
    [Database(IgnoreProperty = true)]
    public string SecretAccessKeyOpen
    {
      get
      {
        // A null or empty stored value returns the empty string without calling DecryptString. A
        // record with no key therefore reads as "" here, even when SecretAccessKey itself is null.
        if (string.IsNullOrEmpty(this.SecretAccessKey))
        {
          return string.Empty;
        }
        else
        {
          // DecryptString runs on every read; the plain value is not cached in this class.
          return this.SecretAccessKey.DecryptString();
        }
      }

      set
      {
        // Null and empty both store string.Empty, never null. For example, if SecretAccessKey is
        // null and null is assigned here, the column becomes "" and "SecretAccessKey" is recorded
        // as changed, because null and "" differ.
        if (string.IsNullOrEmpty(value))
        {
          this.SecretAccessKey = string.Empty;
        }
        else
        {
          // The encrypted text is written through the SecretAccessKey setter, so change tracking
          // and the save use that column's name. This property is marked for the database layer to
          // ignore, and it never adds its own name to ChangedAttributes.
          this.SecretAccessKey = value.EncryptString();
        }
      }
    }

    /// <summary>
    /// Gets or sets the RecoveryCodesOpen
    /// </summary>
    [Database(IgnoreProperty = true)]
    public string RecoveryCodesOpen
    {
      get
      {
        // A null or empty stored value returns "" without calling DecryptString.
        if (string.IsNullOrEmpty(this.RecoveryCodes))
        {
          return string.Empty;
        }
        else
        {
          return this.RecoveryCodes.DecryptString();
        }
      }

      set
      {
        // Same rule as SecretAccessKeyOpen: null and empty both store string.Empty. Assigning null
        // while RecoveryCodes is null records "RecoveryCodes", because the column moves from null
        // to "".
        if (string.IsNullOrEmpty(value))
        {
          this.RecoveryCodes = string.Empty;
        }
        else
        {
          // Goes through the RecoveryCodes setter, so the change is recorded under that column.
          // The 255-character limit there applies to the encrypted text.
          this.RecoveryCodes = value.EncryptString();
        }
      }
    }
    #endregion
  }
}
