/*
 * Maps tblHistory with only its key column; the constructor sets the table name, and the key
 * setter records "idHistory" in ChangedAttributes when its value changes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// One row of tblHistory.
    /// </summary>
    public class ASHistory : Entity
    {
        public ASHistory()
        {
            _tablename = "tblHistory";
        }

        private int _idHistory;
        [Key]
        [Editable(false)]
        public int idHistory { get { return _idHistory; } set { if (_idHistory != value) { _idHistory = value; ChangedAttributes.Add("idHistory"); } } }
    }
}
