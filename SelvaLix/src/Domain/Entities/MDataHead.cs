/*
 * Maps one usage data transfer head row of tblMDataHead, holding the serial, module id, key and
 * anonymization flag of a transfer and when it occurred. Each setter writes its private field and
 * records the property name in ChangedAttributes only on a real change.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// The head of one usage data (MData) transfer.
    /// </summary>
    public class MDataHead : Entity
    {
        public MDataHead()
        {
            _tablename = "tblMDataHead";
        }

        private int _idMDataHead;
        [Key]
        [Editable(false)]
        public int idMDataHead { get { return _idMDataHead; } set { if (_idMDataHead != value) { _idMDataHead = value; ChangedAttributes.Add("idMDataHead"); } } }

        /// <summary>
        /// Null and 0 are distinct values here, so assigning 0 over null counts as a change and is
        /// recorded.
        /// </summary>
        private int? _idxWASActivation;
        public int? idxWASActivation { get { return _idxWASActivation; } set { if (_idxWASActivation != value) { _idxWASActivation = value; ChangedAttributes.Add("idxWASActivation"); } } }

        private string _Serial;
        public string Serial { get { return _Serial; } set { if (_Serial != value) { _Serial = value; ChangedAttributes.Add("Serial"); } } }

        private string _ModuleId;
        public string ModuleId { get { return _ModuleId; } set { if (_ModuleId != value) { _ModuleId = value; ChangedAttributes.Add("ModuleId"); } } }

        private string _MDKey;
        public string MDKey { get { return _MDKey; } set { if (_MDKey != value) { _MDKey = value; ChangedAttributes.Add("MDKey"); } } }

        private bool _Anonymized;
        public bool Anonymized { get { return _Anonymized; } set { if (_Anonymized != value) { _Anonymized = value; ChangedAttributes.Add("Anonymized"); } } }

        private DateTime? _Occurred;
        /// <summary>
        /// Occurred maps null to DateTime.MinValue on read and MinValue to null on write. DateTime
        /// equality compares ticks only, so a value that differs just in Kind is not recorded.
        /// </summary>
        public DateTime Occurred { get { return _Occurred ?? DateTime.MinValue; } set { if ((_Occurred ?? DateTime.MinValue) != value) { _Occurred = value == DateTime.MinValue ? (DateTime?)null : value; ChangedAttributes.Add("Occurred"); } } }
    }
}
