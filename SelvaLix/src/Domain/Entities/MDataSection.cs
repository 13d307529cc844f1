/*
 * Maps one row of tblMDataSection, the descriptor a usage value refers to through
 * MData.idxMDataSection. Each setter stores its private field and adds the property name to
 * ChangedAttributes only when the value differs. No setter validates its input, and a new instance
 * starts with null strings and a zero DType.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// A section (project, module, type, section, entry, data type) of usage data.
    /// </summary>
    public class MDataSection : Entity
    {
        public MDataSection()
        {
            _tablename = "tblMDataSection";
        }

        private int _idMDataSection;
        [Key]
        [Editable(false)]
        public int idMDataSection { get { return _idMDataSection; } set { if (_idMDataSection != value) { _idMDataSection = value; ChangedAttributes.Add("idMDataSection"); } } }

        private string _Projectname;
        public string Projectname { get { return _Projectname; } set { if (_Projectname != value) { _Projectname = value; ChangedAttributes.Add("Projectname"); } } }

        private string _ModuleID;
        public string ModuleID { get { return _ModuleID; } set { if (_ModuleID != value) { _ModuleID = value; ChangedAttributes.Add("ModuleID"); } } }

        private string _MDType;
        /// <summary>
        /// MDType is text here, while DType is an int; both accept any value, with no range or
        /// format check in this class.
        /// </summary>
        public string MDType { get { return _MDType; } set { if (_MDType != value) { _MDType = value; ChangedAttributes.Add("MDType"); } } }

        private string _MDSection;
        public string MDSection { get { return _MDSection; } set { if (_MDSection != value) { _MDSection = value; ChangedAttributes.Add("MDSection"); } } }

        /// <summary>
        /// Strings start null, so any non-null assignment over null counts as a change and is
        /// recorded.
        /// </summary>
        private string _MDEntry;
        public string MDEntry { get { return _MDEntry; } set { if (_MDEntry != value) { _MDEntry = value; ChangedAttributes.Add("MDEntry"); } } }

        private int _DType;
        public int DType { get { return _DType; } set { if (_DType != value) { _DType = value; ChangedAttributes.Add("DType"); } } }
    }
}
