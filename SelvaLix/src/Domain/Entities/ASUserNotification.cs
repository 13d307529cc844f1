namespace SelvaLix.Domain.Entities
{
  using log4net;
  using PelteLin.NET.Dapper.Domain.Entities;
  using System.ComponentModel.DataAnnotations;
  using System.Reflection;

  /// <summary>
  /// Defines the <see cref="ASUserNotification" />
  /// </summary>
  public class ASUserNotification : Entity
  {
    /// <summary>
    /// Defines the log
    /// </summary>
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Defines the _idUserNotification
    /// </summary>
    private int _idUserNotification;

    /// <summary>
    /// Defines the _idxUser
    /// </summary>
    private int _idxUser;

    /// <summary>
    /// Defines the _NotificationId
    /// </summary>
    private string _NotificationId;

    /// <summary>
    /// Defines the _Rejected
    /// </summary>
    private bool _Rejected;

    /// <summary>
    /// Defines the _ChangeVal
    /// </summary>
    private int _ChangeVal;

    /// <summary>
    /// Defines the _CreatedBy
    /// </summary>
    private string _CreatedBy;

    /// <summary>
    /// Defines the _ModifiedBy
    /// </summary>
    private string _ModifiedBy;

    /// <summary>
    /// defines Constructor
    /// </summary>
    public ASUserNotification()
    {
      // Every instance maps to tblUserNotification. As in ASUser, the constructor assigns no
      // property, so construction adds nothing to ChangedAttributes.
      _tablename = "tblUserNotification";
    }

    #region Properties

    /// <summary>
    /// Gets or sets the idUserNotification
    /// </summary>
    [Key]
    [Editable(false)]
    public int idUserNotification
    {
      get
      {
        return _idUserNotification;
      }

      set
      {
        // A column name is recorded only when the value actually changes. Key and Editable(false)
        // do not stop this setter from recording "idUserNotification".
        if (_idUserNotification != value)
        {
          this._idUserNotification = value;

          this.ChangedAttributes.Add("idUserNotification");
        }
      }
    }

    /// <summary>
    /// Gets or sets the idxUser
    /// </summary>
    public int idxUser
    {
      get
      {
        return _idxUser;
      }

      set
      {
        // The default is 0, so assigning 0 to a new record records nothing; only a non-zero value
        // lists "idxUser" as changed.
        if (_idxUser != value)
        {
          this._idxUser = value;

          this.ChangedAttributes.Add("idxUser");
        }
      }
    }

    /// <summary>
    /// Gets or sets the NotificationId
    /// </summary>
    [DataType(DataType.Text)]
    [StringLength(255)]
    public string NotificationId
    {
      get
      {
        return _NotificationId;
      }

      set
      {
        // Ordinal, case-sensitive comparison: "N1" and "n1" are different identifiers, and null
        // differs from "". The 255 limit is not enforced by this setter.
        if (_NotificationId != value)
        {
          this._NotificationId = value;

          this.ChangedAttributes.Add("NotificationId");
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether Rejected
    /// </summary>
    public bool Rejected
    {
      get
      {
        return _Rejected;
      }

      set
      {
        // Rejected starts false, so assigning false to a new record records nothing.
        if (_Rejected != value)
        {
          this._Rejected = value;

          this.ChangedAttributes.Add("Rejected");
        }
      }
    }

    /// <summary>
    /// Gets or sets the ChangeVal
    /// </summary>
    public int ChangeVal
    {
      get
      {
        return _ChangeVal;
      }

      set
      {
        // Starts at 0; assigning 0 to a new record records nothing, while any other value lists
        // "ChangeVal".
        if (_ChangeVal != value)
        {
          this._ChangeVal = value;

          this.ChangedAttributes.Add("ChangeVal");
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
    #endregion
  }
}
