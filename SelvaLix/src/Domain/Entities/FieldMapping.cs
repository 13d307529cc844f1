/*
 * Maps one row of tblFieldMapping with only its key column: the constructor sets the table name,
 * and a key change is recorded in ChangedAttributes only when the value actually differs.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// One row of tblFieldMapping.
    /// </summary>
    public class FieldMapping : Entity
    {
        public FieldMapping()
        {
            _tablename = "tblFieldMapping";
        }

        private int _idFieldMapping;
        [Key]
        [Editable(false)]
        public int idFieldMapping { get { return _idFieldMapping; } set { if (_idFieldMapping != value) { _idFieldMapping = value; ChangedAttributes.Add("idFieldMapping"); } } }
    }
}
