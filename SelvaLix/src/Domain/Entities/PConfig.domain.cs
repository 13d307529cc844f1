/*
 * Holds one configuration row of the tblPConfig table: a name and value, a licence reference, two
 * flags and a numeric tag. Each setter compares the new value with the stored one and adds the
 * property name to ChangedAttributes only when they differ. A freshly built object therefore
 * starts with default values and no recorded changes, and only later assignments that really alter
 * a field are recorded.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using PelteLin.NET.Dapper.Attributes;
using PelteLin.NET.Dapper.Domain.Entities;
using log4net;
namespace SelvaLix.Domain.Entities
{
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Security.AccessControl;

using PelteLin.NET.Dapper.Attributes;
using PelteLin.NET.Dapper.Domain.Entities;
 public class PConfig : Entity
{


        /// <summary>
        /// A single logger shared by all instances; in this static initializer the current method's
        /// declaring type is PConfig, so the logger is named after this class.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		
        /// <summary>
        /// Persistent key of corresponding database table row
        /// </summary>  
		private int _idPConfig = 0;
		
		/// <summary>
        /// Attribute idxPLicence of type <see cref="Int32" />. 
        /// </summary>  
		private int _idxPLicence = 0;
		
		/// <summary>
        /// Attribute Configname of type <see cref="string" />. 
        /// </summary>  
		private string _Configname = null;
		
		/// <summary>
        /// Attribute Configvalue of type <see cref="string" />. 
        /// </summary>  
		private string _Configvalue = null;
		
		/// <summary>
        /// Attribute IsSystem of type <see cref="Boolean" />. 
		/// 
        /// Default: false
        /// </summary>  
		private bool _IsSystem = false;
		
		/// <summary>
        /// Attribute IsVisible of type <see cref="Boolean" />. 
		/// 
        /// Default: false
        /// </summary>  
		private bool _IsVisible = false;
		
		/// <summary>
        /// Attribute ConfigTag of type <see cref="Int32" />. 
        /// </summary>  
		private int _ConfigTag = 0;
			


        public PConfig() : base()
        {
			
            // Assigned after the base constructor has run, so this table name replaces any value
            // the base set.
            this._tablename = "tblPConfig";
           
        }
		
		
        /// <summary>
        /// Persistent key of corresponding database table row
        /// </summary> 
        [Key] 
        [Editable(false)]
        public int idPConfig
        {
            get
            {
                return _idPConfig;
            }
            set
            {
                    // Unlike the key setter in Notice, this one records a change: setting
                    // idPConfig from 0 to 5 adds "idPConfig", while setting 5 again adds nothing.
                    if (this._idPConfig != value)
                    {
                        _idPConfig = value;
                        this.ChangedAttributes.Add("idPConfig");
                    }
            }
        } 		
		
		
		
        public int idxPLicence
        {
            get
            {
                return _idxPLicence;
            }
            set
            {
                    if (this._idxPLicence != value)
                    {
                        _idxPLicence = value;
                        this.ChangedAttributes.Add("idxPLicence");
                    }
            }
        } 		
		
		
        /// <summary>
        /// The 255-character limit applies only where these annotations are validated; the setter
        /// itself accepts a string of any length.
        /// </summary>
        [DataType(DataType.Text)][StringLength(255)]
        public string Configname
        {
            get
            {
                return _Configname;
            }
            set
            {
                    // The string != operator compares contents, so an equal but separate string
                    // records no change, while going from null to an empty string does.
                    if (this._Configname != value)
                    {
                        _Configname = value;
                        ChangedAttributes.Add("Configname");
                    }
            }
        } 		
		
		
        /// <summary>
        /// Unlike Configname, Configvalue carries no StringLength, so no length limit is declared
        /// for it.
        /// </summary>
        [DataType(DataType.Text)]
		
        public string Configvalue
        {
            get
            {
                return _Configvalue;
            }
            set
            {
                    if (this._Configvalue != value)
                    {
                        _Configvalue = value;
                        ChangedAttributes.Add("Configvalue");
                    }
            }
        } 		
		
		
		
        public bool IsSystem
        {
            get
            {
                return _IsSystem;
            }
            set
            {
                    if (this._IsSystem != value)
                    {
                        _IsSystem = value;
                        this.ChangedAttributes.Add("IsSystem");
                    }
            }
        } 		
		
		
		
        public bool IsVisible
        {
            get
            {
                return _IsVisible;
            }
            set
            {
                    if (this._IsVisible != value)
                    {
                        _IsVisible = value;
                        this.ChangedAttributes.Add("IsVisible");
                    }
            }
        } 		
		
		
		
        public int ConfigTag
        {
            get
            {
                return _ConfigTag;
            }
            set
            {
                    // The field starts at 0, so assigning 0 to a new object matches the default
                    // and records nothing.
                    if (this._ConfigTag != value)
                    {
                        _ConfigTag = value;
                        this.ChangedAttributes.Add("ConfigTag");
                    }
            }
        } 		

	}
}
