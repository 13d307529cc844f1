/*
 * Maps one tblInstcode row onto a change-tracking entity, with each setter storing a differing
 * value and adding its property name to ChangedAttributes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// One installation code of a request, by code type.
    /// </summary>
    public class ASInstCode : Entity
    {
        public ASInstCode()
        {
            _tablename = "tblInstcode";
        }

        private int _idInstcode;
        [Key]
        [Editable(false)]
        public int idInstcode { get { return _idInstcode; } set { if (_idInstcode != value) { _idInstcode = value; ChangedAttributes.Add("idInstcode"); } } }

        /// <summary>
        /// A non-nullable int, so a new code holds 0 here until it is assigned.
        /// </summary>
        private int _idxWASRequest;
        public int idxWASRequest { get { return _idxWASRequest; } set { if (_idxWASRequest != value) { _idxWASRequest = value; ChangedAttributes.Add("idxWASRequest"); } } }

        /// <summary>
        /// Code is an int that defaults to 0, and Instcode is a string held exactly as assigned;
        /// each records its own name when changed.
        /// </summary>
        private int _Code;
        public int Code { get { return _Code; } set { if (_Code != value) { _Code = value; ChangedAttributes.Add("Code"); } } }

        private string _Instcode;
        public string Instcode { get { return _Instcode; } set { if (_Instcode != value) { _Instcode = value; ChangedAttributes.Add("Instcode"); } } }
    }
}
