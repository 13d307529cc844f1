/*
 * Maps one tblCustomerInfoWASActivation row holding two int references next to its own key; each
 * setter records its name in ChangedAttributes only when the value changes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// Link of a customer info to an activation.
    /// </summary>
    public class ASCustomerInfoWASActivation : Entity
    {
        public ASCustomerInfoWASActivation()
        {
            _tablename = "tblCustomerInfoWASActivation";
        }

        private int _idCustomerInfoWASActivation;
        [Key]
        [Editable(false)]
        public int idCustomerInfoWASActivation { get { return _idCustomerInfoWASActivation; } set { if (_idCustomerInfoWASActivation != value) { _idCustomerInfoWASActivation = value; ChangedAttributes.Add("idCustomerInfoWASActivation"); } } }

        /// <summary>
        /// Both references are non-nullable ints starting at 0, so a new link records them only
        /// once each receives a non-zero value; nothing here checks that the pair is unique.
        /// </summary>
        private int _idxCustomerInfo;
        public int idxCustomerInfo { get { return _idxCustomerInfo; } set { if (_idxCustomerInfo != value) { _idxCustomerInfo = value; ChangedAttributes.Add("idxCustomerInfo"); } } }

        private int _idxWASActivation;
        public int idxWASActivation { get { return _idxWASActivation; } set { if (_idxWASActivation != value) { _idxWASActivation = value; ChangedAttributes.Add("idxWASActivation"); } } }
    }
}
