using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Attributes;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// One licence value (LicVal) row.
    /// </summary>
    public class DpLicVal : Entity
    {
        public DpLicVal()
        {
            _tablename = "tblLicVal";
        }

        private int _idLicVal;
        [Key]
        [Editable(false)]
        public int idLicVal { get { return _idLicVal; } set { if (_idLicVal != value) { _idLicVal = value; ChangedAttributes.Add("idLicVal"); } } }

        [Database(IgnoreProperty = true)]
        public bool deleteTag { get; set; }

        /// <summary>
        /// The in-memory deletion mark: a tagged value is deleted instead of saved by storeLicVals.
        /// </summary>
        public bool hasToBeDeleted()
        {
            return deleteTag;
        }
    }
}
