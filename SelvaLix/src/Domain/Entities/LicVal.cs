/*
 * Holds one licence value row of tblLicVal. Each column property stores into a private field and
 * records its name in ChangedAttributes only on a real change. The effective value is not one
 * column: getValue reads LVChangeValue whenever Modifier is non-zero and LVValue otherwise.
 * setValue writes through LVChangeValue and Modifier, so LVValue stays as loaded. Two internal
 * flags travel with the instance alongside the columns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// One licence value (LV) of a licence value set.
    /// </summary>
    public class LicVal : Entity
    {
        public LicVal()
        {
            _tablename = "tblLicVal";
        }

        private int _idLicVal;
        [Key]
        [Editable(false)]
        public int idLicVal { get { return _idLicVal; } set { if (_idLicVal != value) { _idLicVal = value; ChangedAttributes.Add("idLicVal"); } } }

        private int _idxLicValueSet;
        public int idxLicValueSet { get { return _idxLicValueSet; } set { if (_idxLicValueSet != value) { _idxLicValueSet = value; ChangedAttributes.Add("idxLicValueSet"); } } }

        private int _Grouptype;
        public int Grouptype { get { return _Grouptype; } set { if (_Grouptype != value) { _Grouptype = value; ChangedAttributes.Add("Grouptype"); } } }

        private string _ModuleID;
        public string ModuleID { get { return _ModuleID; } set { if (_ModuleID != value) { _ModuleID = value; ChangedAttributes.Add("ModuleID"); } } }

        private int _Parttype;
        public int Parttype { get { return _Parttype; } set { if (_Parttype != value) { _Parttype = value; ChangedAttributes.Add("Parttype"); } } }

        private int _PartID;
        public int PartID { get { return _PartID; } set { if (_PartID != value) { _PartID = value; ChangedAttributes.Add("PartID"); } } }

        private string _Partname;
        public string Partname { get { return _Partname; } set { if (_Partname != value) { _Partname = value; ChangedAttributes.Add("Partname"); } } }

        private int _LVToken;
        public int LVToken { get { return _LVToken; } set { if (_LVToken != value) { _LVToken = value; ChangedAttributes.Add("LVToken"); } } }

        private string _LVValue;
        public string LVValue { get { return _LVValue; } set { if (_LVValue != value) { _LVValue = value; ChangedAttributes.Add("LVValue"); } } }

        private string _LVName;
        public string LVName { get { return _LVName; } set { if (_LVName != value) { _LVName = value; ChangedAttributes.Add("LVName"); } } }

        private int _Modifier;
        public int Modifier { get { return _Modifier; } set { if (_Modifier != value) { _Modifier = value; ChangedAttributes.Add("Modifier"); } } }

        private string _LVChangeValue;
        public string LVChangeValue { get { return _LVChangeValue; } set { if (_LVChangeValue != value) { _LVChangeValue = value; ChangedAttributes.Add("LVChangeValue"); } } }

        private bool _isVisible;
        public bool isVisible { get { return _isVisible; } set { if (_isVisible != value) { _isVisible = value; ChangedAttributes.Add("isVisible"); } } }

        private bool _isSystem;
        public bool isSystem { get { return _isSystem; } set { if (_isSystem != value) { _isSystem = value; ChangedAttributes.Add("isSystem"); } } }

        private int _Tag;
        public int Tag { get { return _Tag; } set { if (_Tag != value) { _Tag = value; ChangedAttributes.Add("Tag"); } } }

        private DateTime? _LastApplied;
        /// <summary>
        /// A null column reads as DateTime.MinValue, and assigning MinValue stores null, so
        /// MinValue stands for "not set". For example, with the field null, assigning MinValue
        /// compares equal and records nothing, while assigning a real date and then MinValue clears
        /// it and records LastApplied both times.
        /// </summary>
        public DateTime LastApplied { get { return _LastApplied ?? DateTime.MinValue; } set { if ((_LastApplied ?? DateTime.MinValue) != value) { _LastApplied = value == DateTime.MinValue ? (DateTime?)null : value; ChangedAttributes.Add("LastApplied"); } } }

        /// <summary>
        /// Modifier value of a value changed on the server; LVChangeValue then holds the value.
        /// </summary>
        public const int ModifierModified = 2;
        // deletion mark (deleteMe) and sweep mark (LicValAggregate.setDelTag); neither is a column
        internal bool deleted;
        internal bool tag;
        /// <summary>
        /// Any non-zero Modifier makes LVChangeValue take precedence over LVValue.
        /// </summary>
        public string getValue()
        {
            // Example: with LVValue "5" and Modifier 0 the result is "5"; after setValue("7")
            // Modifier is 2 and the result is "7". A null LVChangeValue is returned as is when
            // Modifier is non-zero.
            return Modifier != 0 ? LVChangeValue : LVValue;
        }
        /// <summary>
        /// LVValue is kept: a different value goes to LVChangeValue and marks the value modified.
        /// </summary>
        public void setValue(string val)
        {
            // Once the value is modified, every call overwrites LVChangeValue, even with a value
            // equal to LVValue, so setValue("5") after the example above returns "5" from
            // LVChangeValue while Modifier stays 2.
            if (Modifier == ModifierModified)
            {
                LVChangeValue = val;
            }
            else if (LVValue != val)
            {
                // Reached only when Modifier is not 2 and the value differs. Both assignments go
                // through the property setters, so LVChangeValue and Modifier each enter
                // ChangedAttributes if they change.
                LVChangeValue = val;
                Modifier = ModifierModified;
            }
        }
        /// <summary>
        /// Marks the value to be deleted by the next LicValService.saveLicVals.
        /// </summary>
        public void deleteMe()
        {
            // Only sets the flag; no column changes, so ChangedAttributes is untouched.
            deleted = true;
        }
    }
}
