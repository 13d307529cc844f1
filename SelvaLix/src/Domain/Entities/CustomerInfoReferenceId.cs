/*
 * Maps one row of tblCustomerInfoReferenceId and exposes only its key: the constructor fixes the
 * table name, and the key setter adds "idCustomerInfoReferenceId" to ChangedAttributes only when
 * the assigned value differs from the current one.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// One row of tblCustomerInfoReferenceId.
    /// </summary>
    public class CustomerInfoReferenceId : Entity
    {
        public CustomerInfoReferenceId()
        {
            _tablename = "tblCustomerInfoReferenceId";
        }

        private int _idCustomerInfoReferenceId;
        [Key]
        [Editable(false)]
        public int idCustomerInfoReferenceId { get { return _idCustomerInfoReferenceId; } set { if (_idCustomerInfoReferenceId != value) { _idCustomerInfoReferenceId = value; ChangedAttributes.Add("idCustomerInfoReferenceId"); } } }
    }
}
