/*
 * Maps one usage data value row of tblMData, tied to a head and a section by their ids, with four
 * nullable typed value slots. Column properties record their names in ChangedAttributes only when
 * the assigned value differs. The SECT_ properties mirror section fields; they are plain
 * auto-properties marked with IgnoreProperty and never touch ChangedAttributes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Attributes;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// One usage data value, stored under its section.
    /// </summary>
    public class MData : Entity
    {
        public MData()
        {
            _tablename = "tblMData";
        }

        private int _idMData;
        [Key]
        [Editable(false)]
        public int idMData { get { return _idMData; } set { if (_idMData != value) { _idMData = value; ChangedAttributes.Add("idMData"); } } }

        private int _idxMDataHead;
        public int idxMDataHead { get { return _idxMDataHead; } set { if (_idxMDataHead != value) { _idxMDataHead = value; ChangedAttributes.Add("idxMDataHead"); } } }

        private int _idxMDataSection;
        public int idxMDataSection { get { return _idxMDataSection; } set { if (_idxMDataSection != value) { _idxMDataSection = value; ChangedAttributes.Add("idxMDataSection"); } } }

        private DateTime? _Occurred;
        /// <summary>
        /// Uses the same null-to-MinValue mapping as LicVal.LastApplied: reading a null column
        /// yields DateTime.MinValue, and assigning MinValue stores null.
        /// </summary>
        public DateTime Occurred { get { return _Occurred ?? DateTime.MinValue; } set { if ((_Occurred ?? DateTime.MinValue) != value) { _Occurred = value == DateTime.MinValue ? (DateTime?)null : value; ChangedAttributes.Add("Occurred"); } } }

        /// <summary>
        /// Nullable comparison treats null and 0 as different, so assigning 0 to an unset iValue
        /// records a change.
        /// </summary>
        private int? _iValue;
        public int? iValue { get { return _iValue; } set { if (_iValue != value) { _iValue = value; ChangedAttributes.Add("iValue"); } } }

        /// <summary>
        /// Lifted != on double? is true for NaN against NaN, so assigning NaN again records dValue
        /// each time.
        /// </summary>
        private double? _dValue;
        public double? dValue { get { return _dValue; } set { if (_dValue != value) { _dValue = value; ChangedAttributes.Add("dValue"); } } }

        private DateTime? _dtValue;
        public DateTime? dtValue { get { return _dtValue; } set { if (_dtValue != value) { _dtValue = value; ChangedAttributes.Add("dtValue"); } } }

        private string _sValue;
        public string sValue { get { return _sValue; } set { if (_sValue != value) { _sValue = value; ChangedAttributes.Add("sValue"); } } }

        /// <summary>
        /// These values live only on the instance; setting them leaves ChangedAttributes unchanged.
        /// </summary>
        [Database(IgnoreProperty = true)]
        public string SECT_Projectname { get; set; }

        [Database(IgnoreProperty = true)]
        public string SECT_ModuleID { get; set; }

        [Database(IgnoreProperty = true)]
        public int SECT_MDType { get; set; }

        [Database(IgnoreProperty = true)]
        public string SECT_MDSection { get; set; }

        [Database(IgnoreProperty = true)]
        public string SECT_MDEntry { get; set; }

        [Database(IgnoreProperty = true)]
        public int SECT_DType { get; set; }
    }
}
