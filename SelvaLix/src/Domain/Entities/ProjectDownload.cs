/*
 * Maps one row of tblProjectDownload. The constructor sets the table name the Entity base works
 * with. Each mapped setter records its property name in ChangedAttributes only when the value
 * actually changes, so the change set lists just the columns that were touched. Created and
 * Modified are marked to be ignored by the database layer and never enter that set.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Attributes;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// A download link shown in the customer portal for a project.
    /// </summary>
    public class ProjectDownload : Entity
    {
        public ProjectDownload()
        {
            _tablename = "tblProjectDownload";
        }

        private int _idProjectDownload;
        [Key]
        [Editable(false)]
        public int idProjectDownload { get { return _idProjectDownload; } set { if (_idProjectDownload != value) { _idProjectDownload = value; ChangedAttributes.Add("idProjectDownload"); } } }

        private int _idxProject;
        public int idxProject { get { return _idxProject; } set { if (_idxProject != value) { _idxProject = value; ChangedAttributes.Add("idxProject"); } } }

        private string _DownloadDesc;
        public string DownloadDesc { get { return _DownloadDesc; } set { if (_DownloadDesc != value) { _DownloadDesc = value; ChangedAttributes.Add("DownloadDesc"); } } }

        private string _DownloadURL;
        public string DownloadURL { get { return _DownloadURL; } set { if (_DownloadURL != value) { _DownloadURL = value; ChangedAttributes.Add("DownloadURL"); } } }

        /// <summary>
        /// Plain auto-properties with no change tracking, so assigning them never adds to
        /// ChangedAttributes.
        /// </summary>
        [Database(IgnoreProperty = true)]
        public DateTime Created { get; set; }

        [Database(IgnoreProperty = true)]
        public DateTime Modified { get; set; }
    }
}
