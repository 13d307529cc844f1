/*
 * Maps one row of tblShop down to its int key, whose setter adds "idShop" to ChangedAttributes
 * only when the value differs.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// One row of tblShop.
    /// </summary>
    public class ASShop : Entity
    {
        public ASShop()
        {
            _tablename = "tblShop";
        }

        private int _idShop;
        [Key]
        [Editable(false)]
        public int idShop { get { return _idShop; } set { if (_idShop != value) { _idShop = value; ChangedAttributes.Add("idShop"); } } }
    }
}
