/*
 * Maps one tblAnswer row onto an entity whose setters add the property name to ChangedAttributes
 * only when a value differs.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// The key sent back for a request and whether the client acknowledged it.
    /// </summary>
    public class ASAnswer : Entity
    {
        public ASAnswer()
        {
            _tablename = "tblAnswer";
        }

        private int _idAnswer;
        [Key]
        [Editable(false)]
        public int idAnswer { get { return _idAnswer; } set { if (_idAnswer != value) { _idAnswer = value; ChangedAttributes.Add("idAnswer"); } } }

        /// <summary>
        /// A plain int that defaults to 0, so a new answer records this column only once a non-zero
        /// value is assigned.
        /// </summary>
        private int _idxWASRequest;
        public int idxWASRequest { get { return _idxWASRequest; } set { if (_idxWASRequest != value) { _idxWASRequest = value; ChangedAttributes.Add("idxWASRequest"); } } }

        private int _Keytype;
        public int Keytype { get { return _Keytype; } set { if (_Keytype != value) { _Keytype = value; ChangedAttributes.Add("Keytype"); } } }

        /// <summary>
        /// Held as a string exactly as assigned; no format or length is checked.
        /// </summary>
        private string _SentKey;
        public string SentKey { get { return _SentKey; } set { if (_SentKey != value) { _SentKey = value; ChangedAttributes.Add("SentKey"); } } }

        /// <summary>
        /// Starts false, so flipping it to true later adds only "IsAcknowledged" to
        /// ChangedAttributes unless other properties also change.
        /// </summary>
        private bool _IsAcknowledged;
        public bool IsAcknowledged { get { return _IsAcknowledged; } set { if (_IsAcknowledged != value) { _IsAcknowledged = value; ChangedAttributes.Add("IsAcknowledged"); } } }
    }
}
