/*
 * Holds the index values idxWASRequest, idxWASActivation and idxWASActivationSlot of one
 * tblWASRequestActivationLink row, with each setter reporting real changes to ChangedAttributes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// Link of a request to the activation and slot it used.
    /// </summary>
    public class ASRequestActivationLink : Entity
    {
        public ASRequestActivationLink()
        {
            _tablename = "tblWASRequestActivationLink";
        }

        private int _idWASRequestActivationLink;
        [Key]
        [Editable(false)]
        public int idWASRequestActivationLink { get { return _idWASRequestActivationLink; } set { if (_idWASRequestActivationLink != value) { _idWASRequestActivationLink = value; ChangedAttributes.Add("idWASRequestActivationLink"); } } }

        private int _idxWASRequest;
        /// <summary>
        /// idxWASRequest is a plain int that starts at 0, so it cannot be left empty the way the
        /// two nullable indexes can.
        /// </summary>
        public int idxWASRequest { get { return _idxWASRequest; } set { if (_idxWASRequest != value) { _idxWASRequest = value; ChangedAttributes.Add("idxWASRequest"); } } }

        private int? _idxWASActivation;
        /// <summary>
        /// Both activation indexes are int?, so they can stay null; under the lifted != null
        /// differs from 0, so setting 0 on a fresh object records the name.
        /// </summary>
        public int? idxWASActivation { get { return _idxWASActivation; } set { if (_idxWASActivation != value) { _idxWASActivation = value; ChangedAttributes.Add("idxWASActivation"); } } }

        private int? _idxWASActivationSlot;
        public int? idxWASActivationSlot { get { return _idxWASActivationSlot; } set { if (_idxWASActivationSlot != value) { _idxWASActivationSlot = value; ChangedAttributes.Add("idxWASActivationSlot"); } } }
    }
}
