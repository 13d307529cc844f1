using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using PelteLin.NET.Dapper.Attributes;
using PelteLin.NET.Dapper.Domain.Entities;
using SelvaLix.service;
namespace SelvaLix.Domain.Entities
{
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security.AccessControl;

using PelteLin.NET.Dapper.Attributes;
using PelteLin.NET.Dapper.Domain.Entities;
 /// <summary>
 /// Record for one free-text notice attached to an activation (idxWASActivation); author names are
 /// capped at 250 characters.
 /// </summary>
 public class Notice : Entity
{


        /// <summary>
        /// Persistent key of corresponding database table row
        /// </summary>  
		private int _idNotice = 0;
		
		/// <summary>
        /// Attribute idxWASActivation of type <see cref="Int32" />. 
        /// </summary>  
		private int _idxWASActivation = 0;
		
		/// <summary>
        /// Attribute Text of type <see cref="string" />. 
        /// </summary>  
		private string _text = null;
		
		/// <summary>
        /// Attribute IsAutomatedNotice of type <see cref="Boolean" />. 
		/// 
        /// Default: false
        /// </summary>  
		private bool _isAutomatedNotice = false;
		
		/// <summary>
        /// Attribute CreatedBy of type <see cref="string" />. 
        /// </summary>  
		private string _createdBy = null;
		
		/// <summary>
        /// Attribute ModifiedBy of type <see cref="string" />. 
        /// </summary>  
		private string _modifiedBy = null;
			
		/// <summary>
		/// Attribute Created of type <see cref="DateTime" />.
		/// 
		/// This attribute is mapped from database table to class automatically 
		/// and read from database by convention.
		/// </summary>
        private DateTime? _Created = null;

		/// <summary>
		/// Attribute Modified of type <see cref="DateTime" />.
		/// 
		/// This attribute is mapped from database table to class automatically 
		/// and read from database by convention. 
		/// </summary>
        private DateTime? _Modified = null;
		
	


        public Notice() : base()
        {
			
            // Table name used both for saving and for the Created/Modified lookups below, which
            // query by the "idNotice" column of this table.
            this._tablename = "tblNotice";
           
        }
		
		
        /// <summary>
        /// Persistent key of corresponding database table row
        /// </summary> 
        [Key] 
        [Editable(false)]
        public int idNotice
        {
            get
            {
                return _idNotice;
            }
            // Unlike the other setters, the key does not record a change, so
            // assigning it alone marks nothing to be saved.
            set
            {
                    _idNotice = value;
            }
        } 		
		
		
		
        public int idxWASActivation
        {
            get
            {
                return _idxWASActivation;
            }
            set
            {
                    if (this._idxWASActivation != value)
                    {
                        _idxWASActivation = value;
                        _changedAttributes.Add("idxWASActivation");
                    }
            }
        } 		
		
		
        [DataType(DataType.Text)]
		
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                    if (this._text != value)
                    {
                        _text = value;
                        // Only fields listed in _changedAttributes are saved, so a field assigned
                        // without going through its setter is never written. Setting the same
                        // string again adds nothing, because string != compares contents.
                        _changedAttributes.Add("Text");
                    }
            }
        } 		
		
		
		
        public bool IsAutomatedNotice
        {
            get
            {
                return _isAutomatedNotice;
            }
            set
            {
                    // Assigning the current value again records no change, leaving the field out
                    // of the next save.
                    if (this._isAutomatedNotice != value)
                    {
                        _isAutomatedNotice = value;
                        _changedAttributes.Add("IsAutomatedNotice");
                    }
            }
        } 		
		
		
        [DataType(DataType.Text)][StringLength(250)]
        public string CreatedBy
        {
            get
            {
                return _createdBy;
            }
            set
            {
                    if (this._createdBy != value)
                    {
                        _createdBy = value;
                        _changedAttributes.Add("CreatedBy");
                    }
            }
        } 		
		
		
        [DataType(DataType.Text)][StringLength(250)]
        public string ModifiedBy
        {
            get
            {
                return _modifiedBy;
            }
            set
            {
                    if (this._modifiedBy != value)
                    {
                        _modifiedBy = value;
                        _changedAttributes.Add("ModifiedBy");
                    }
            }
        } 		
		
		
		#region Only Getter Attributes
        /// <summary>
		/// Attribute Created of type <see cref="DateTime" />.
		/// 
        /// This attribute is mapped from database table to class automatically 
        /// and read from database by convention.
		/// 
		/// </summary>
		/// <value>
		/// <para>Only a <b>getter</b> is defined for this member which makes 
		/// the underlying database attribute read-only. This means that changes may 
		/// <i>not</i> be made persitent by calling UpdataDB operation. Attribute will
		/// always return the database value.</para> 
		/// <para>In general, it is not recommended to modify Only Getter Attributes.</para>
		/// </value>
		[Database(IgnoreProperty=true)]
        public DateTime Created
        {
            get
            {
				// The creation time is fetched from the database at most once per instance and
				// cached in _Created; a Notice that is never saved keeps retrying, since the
				// lookup only runs for a positive idNotice.
				if (!_Created.HasValue) {					
                    if (this.idNotice > 0)
                    {
                        // Table and key column are passed by name, so renaming the key property or
                        // table requires changing these strings too.
                        _Created = LPUtils.getCreatedFromTable(this._tablename, "idNotice", this.idNotice);
                    }
                }
				// Returns DateTime.MinValue when no row exists yet (id 0 or negative) or the
				// lookup gave no value, so callers must treat MinValue as "unknown" rather than a
				// real timestamp.
				return (_Created == null) ? DateTime.MinValue : (DateTime)_Created;
			}
         }
  		
		/// <summary>
		/// Attribute Modified of type <see cref="DateTime" />.
		/// 
        /// This attribute is mapped from database table to class automatically 
        /// and read from database by convention.
		/// 
		/// </summary>
		/// <value>
		/// <para>Only a <b>getter</b> is defined for this member which makes 
		/// the underlying database attribute read-only. This means that changes may 
		/// <i>not</i> be made persitent by calling UpdataDB operation. Attribute will
		/// always return the database value.</para> 
		/// <para>In general, it is not recommended to modify Only Getter Attributes.</para>
		/// </value>
		[Database(IgnoreProperty=true)]
        public DateTime Modified
        {
            get
            {
				// Same lazy, cached lookup as Created: one database read on first access for a
				// saved row, and later changes to the row's Modified value are not seen by this
				// instance.
				if (!_Modified.HasValue) {					
                    if (this.idNotice > 0)
                    {
                        _Modified = LPUtils.getModifiedFromTable(this._tablename, "idNotice", this.idNotice);
                    }
                }
				return (_Modified == null) ? DateTime.MinValue : (DateTime)_Modified;
			}
         }
  		#endregion
	}
}
