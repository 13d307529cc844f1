/*
 * Maps one row of tblToAcknowledge, linking a request (idxWASRequest) and a history entry
 * (idxHistory) to an acknowledgement type and the stored rollback script text. The constructor
 * names the table for the Entity base. Each setter adds its property name to ChangedAttributes
 * only when the new value differs from the old one, so unchanged properties stay out of the change
 * set.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// What a request leaves to be acknowledged by the client, with the script that rolls it back.
    /// </summary>
    public class ToAcknowledge : Entity
    {
        public ToAcknowledge()
        {
            _tablename = "tblToAcknowledge";
        }

        private int _idToAcknowledge;
        [Key]
        [Editable(false)]
        public int idToAcknowledge { get { return _idToAcknowledge; } set { if (_idToAcknowledge != value) { _idToAcknowledge = value; ChangedAttributes.Add("idToAcknowledge"); } } }

        private int _idxWASRequest;
        public int idxWASRequest { get { return _idxWASRequest; } set { if (_idxWASRequest != value) { _idxWASRequest = value; ChangedAttributes.Add("idxWASRequest"); } } }

        private int _idxHistory;
        public int idxHistory { get { return _idxHistory; } set { if (_idxHistory != value) { _idxHistory = value; ChangedAttributes.Add("idxHistory"); } } }

        /// <summary>
        /// AckType is kept as a plain int; this class gives its values no meaning.
        /// </summary>
        private int _AckType;
        public int AckType { get { return _AckType; } set { if (_AckType != value) { _AckType = value; ChangedAttributes.Add("AckType"); } } }

        private string _RollbackScript;
        public string RollbackScript { get { return _RollbackScript; } set { if (_RollbackScript != value) { _RollbackScript = value; ChangedAttributes.Add("RollbackScript"); } } }
    }
}
