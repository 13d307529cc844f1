/*
 * Maps tblHistoryTmp with one property, its key, whose setter records "idHistoryTmp" in
 * ChangedAttributes on a change; the constructor supplies the table name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// One row of tblHistoryTmp.
    /// </summary>
    public class ASHistoryTmp : Entity
    {
        public ASHistoryTmp()
        {
            _tablename = "tblHistoryTmp";
        }

        private int _idHistoryTmp;
        [Key]
        [Editable(false)]
        public int idHistoryTmp { get { return _idHistoryTmp; } set { if (_idHistoryTmp != value) { _idHistoryTmp = value; ChangedAttributes.Add("idHistoryTmp"); } } }
    }
}
