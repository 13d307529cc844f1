/*
 * Maps one row of tblPKeyGenConf, the key generator setting of one module within a licence
 * configuration of a project. Besides the project and licence ids and the module id, it holds
 * source and project XML file names, one bool flag and several int settings. Each setter writes
 * its private field and adds the property name to ChangedAttributes only on a real change. A new
 * instance starts with zeros, false and nulls, and the constructor records nothing.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// The key generator setting of one product (module) of a licence.
    /// </summary>
    public class PKeyGenConf : Entity
    {
        public PKeyGenConf()
        {
            _tablename = "tblPKeyGenConf";
        }

        private int _idKeyGenConf;
        [Key]
        [Editable(false)]
        public int idKeyGenConf { get { return _idKeyGenConf; } set { if (_idKeyGenConf != value) { _idKeyGenConf = value; ChangedAttributes.Add("idKeyGenConf"); } } }

        /// <summary>
        /// idxProject and idxPLicence are plain ints with no link check here; 0 is their default
        /// and cannot be told apart from an assigned 0.
        /// </summary>
        private int _idxProject;
        public int idxProject { get { return _idxProject; } set { if (_idxProject != value) { _idxProject = value; ChangedAttributes.Add("idxProject"); } } }

        private int _idxPLicence;
        public int idxPLicence { get { return _idxPLicence; } set { if (_idxPLicence != value) { _idxPLicence = value; ChangedAttributes.Add("idxPLicence"); } } }

        private string _ModuleID;
        public string ModuleID { get { return _ModuleID; } set { if (_ModuleID != value) { _ModuleID = value; ChangedAttributes.Add("ModuleID"); } } }

        private string _SourceFile;
        public string SourceFile { get { return _SourceFile; } set { if (_SourceFile != value) { _SourceFile = value; ChangedAttributes.Add("SourceFile"); } } }

        private string _ProjectXMLFilename;
        public string ProjectXMLFilename { get { return _ProjectXMLFilename; } set { if (_ProjectXMLFilename != value) { _ProjectXMLFilename = value; ChangedAttributes.Add("ProjectXMLFilename"); } } }

        private bool _KeyForModuleID;
        /// <summary>
        /// KeyForModuleID is a bool, while the KeyWith settings below are ints, so they can hold
        /// any integer, not only 0 or 1.
        /// </summary>
        public bool KeyForModuleID { get { return _KeyForModuleID; } set { if (_KeyForModuleID != value) { _KeyForModuleID = value; ChangedAttributes.Add("KeyForModuleID"); } } }

        private int _KeyWithDemo;
        public int KeyWithDemo { get { return _KeyWithDemo; } set { if (_KeyWithDemo != value) { _KeyWithDemo = value; ChangedAttributes.Add("KeyWithDemo"); } } }

        private int _KeyWithValue;
        public int KeyWithValue { get { return _KeyWithValue; } set { if (_KeyWithValue != value) { _KeyWithValue = value; ChangedAttributes.Add("KeyWithValue"); } } }

        private int _KeyWithAbsValue;
        public int KeyWithAbsValue { get { return _KeyWithAbsValue; } set { if (_KeyWithAbsValue != value) { _KeyWithAbsValue = value; ChangedAttributes.Add("KeyWithAbsValue"); } } }

        /// <summary>
        /// KeyWithDays and KeyWithAbsDays accept negative and zero values alike; no range check is
        /// made in this class.
        /// </summary>
        private int _KeyWithDays;
        public int KeyWithDays { get { return _KeyWithDays; } set { if (_KeyWithDays != value) { _KeyWithDays = value; ChangedAttributes.Add("KeyWithDays"); } } }

        private int _KeyWithAbsDays;
        public int KeyWithAbsDays { get { return _KeyWithAbsDays; } set { if (_KeyWithAbsDays != value) { _KeyWithAbsDays = value; ChangedAttributes.Add("KeyWithAbsDays"); } } }

        private int _KeyWithWebActivation;
        /// <summary>
        /// Assigning the current value, such as 0 on a fresh instance, adds nothing to
        /// ChangedAttributes.
        /// </summary>
        public int KeyWithWebActivation { get { return _KeyWithWebActivation; } set { if (_KeyWithWebActivation != value) { _KeyWithWebActivation = value; ChangedAttributes.Add("KeyWithWebActivation"); } } }
    }
}
