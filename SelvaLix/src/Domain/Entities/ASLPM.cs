/*
 * Maps one row of tblLPM that holds only its int key, whose setter adds "idLPM" to
 * ChangedAttributes only when the new value differs.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// One row of tblLPM.
    /// </summary>
    public class ASLPM : Entity
    {
        public ASLPM()
        {
            _tablename = "tblLPM";
        }

        private int _idLPM;
        [Key]
        [Editable(false)]
        public int idLPM { get { return _idLPM; } set { if (_idLPM != value) { _idLPM = value; ChangedAttributes.Add("idLPM"); } } }
    }
}
