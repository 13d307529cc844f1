/*
 * Maps one tblWASActivationSlot row onto a change-tracking entity. Each column setter writes its
 * backing field and adds the property name to the inherited ChangedAttributes only when the value
 * actually changes. Created and Modified are the exception: they are plain auto-properties whose
 * assignments are never recorded.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Attributes;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// One installation slot of an activation.
    /// </summary>
    public class ASActivationSlot : Entity
    {
        public ASActivationSlot()
        {
            // Assigned before anything else, so the table name is in place on every instance.
            _tablename = "tblWASActivationSlot";
        }

        private int _idWASActivationSlot;
        [Key]
        [Editable(false)]
        public int idWASActivationSlot { get { return _idWASActivationSlot; } set { if (_idWASActivationSlot != value) { _idWASActivationSlot = value; ChangedAttributes.Add("idWASActivationSlot"); } } }

        /// <summary>
        /// Non-nullable, so a new slot holds 0 here, and assigning 0 records no change.
        /// </summary>
        private int _idxWASActivation;
        public int idxWASActivation { get { return _idxWASActivation; } set { if (_idxWASActivation != value) { _idxWASActivation = value; ChangedAttributes.Add("idxWASActivation"); } } }

        /// <summary>
        /// The four request references below are nullable: null means unset, and moving between
        /// null and any number, including 0, is recorded.
        /// </summary>
        private int? _idxRequestForInstcodes;
        public int? idxRequestForInstcodes { get { return _idxRequestForInstcodes; } set { if (_idxRequestForInstcodes != value) { _idxRequestForInstcodes = value; ChangedAttributes.Add("idxRequestForInstcodes"); } } }

        private int? _idxRequestOfLastActivation;
        public int? idxRequestOfLastActivation { get { return _idxRequestOfLastActivation; } set { if (_idxRequestOfLastActivation != value) { _idxRequestOfLastActivation = value; ChangedAttributes.Add("idxRequestOfLastActivation"); } } }

        private int? _idxRequestOfLastReactivation;
        public int? idxRequestOfLastReactivation { get { return _idxRequestOfLastReactivation; } set { if (_idxRequestOfLastReactivation != value) { _idxRequestOfLastReactivation = value; ChangedAttributes.Add("idxRequestOfLastReactivation"); } } }

        private int? _idxRequestOfLastDeactivation;
        public int? idxRequestOfLastDeactivation { get { return _idxRequestOfLastDeactivation; } set { if (_idxRequestOfLastDeactivation != value) { _idxRequestOfLastDeactivation = value; ChangedAttributes.Add("idxRequestOfLastDeactivation"); } } }

        private string _Hostname;
        public string Hostname { get { return _Hostname; } set { if (_Hostname != value) { _Hostname = value; ChangedAttributes.Add("Hostname"); } } }

        private int _Hosttype;
        public int Hosttype { get { return _Hosttype; } set { if (_Hosttype != value) { _Hosttype = value; ChangedAttributes.Add("Hosttype"); } } }

        private string _ReactRecogType;
        public string ReactRecogType { get { return _ReactRecogType; } set { if (_ReactRecogType != value) { _ReactRecogType = value; ChangedAttributes.Add("ReactRecogType"); } } }

        /// <summary>
        /// Both counters accept any int, negative included; NoOfActivations++ reads the value, adds
        /// one and goes through the setter, so the increment is recorded.
        /// </summary>
        private int _NoOfActivations;
        public int NoOfActivations { get { return _NoOfActivations; } set { if (_NoOfActivations != value) { _NoOfActivations = value; ChangedAttributes.Add("NoOfActivations"); } } }

        private int _NoOfReactivations;
        public int NoOfReactivations { get { return _NoOfReactivations; } set { if (_NoOfReactivations != value) { _NoOfReactivations = value; ChangedAttributes.Add("NoOfReactivations"); } } }

        /// <summary>
        /// Defaults to false, so a new slot reads as inactive until Active = true is assigned and
        /// recorded.
        /// </summary>
        private bool _Active;
        public bool Active { get { return _Active; } set { if (_Active != value) { _Active = value; ChangedAttributes.Add("Active"); } } }

        /// <summary>
        /// Flagged with Database(IgnoreProperty = true) and kept outside change tracking, as is
        /// Modified below.
        /// </summary>
        [Database(IgnoreProperty = true)]
        public DateTime Created { get; set; }

        [Database(IgnoreProperty = true)]
        public DateTime Modified { get; set; }
    }
}
