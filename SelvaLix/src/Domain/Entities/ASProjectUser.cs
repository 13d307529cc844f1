/*
 * Links one project to one user in tblProjectUser, tracking changes to its key and its two index
 * columns through ChangedAttributes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Attributes;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// Assignment of a project to a user.
    /// </summary>
    public class ASProjectUser : Entity
    {
        public ASProjectUser()
        {
            _tablename = "tblProjectUser";
        }

        private int _idProjectUser;
        [Key]
        [Editable(false)]
        public int idProjectUser { get { return _idProjectUser; } set { if (_idProjectUser != value) { _idProjectUser = value; ChangedAttributes.Add("idProjectUser"); } } }

        private int _idxProject;
        /// <summary>
        /// idxProject and idxUser are plain ints; this class does not check that they refer to
        /// existing rows, and assigning 0 on a fresh object is not recorded.
        /// </summary>
        public int idxProject { get { return _idxProject; } set { if (_idxProject != value) { _idxProject = value; ChangedAttributes.Add("idxProject"); } } }

        private int _idxUser;
        public int idxUser { get { return _idxUser; } set { if (_idxUser != value) { _idxUser = value; ChangedAttributes.Add("idxUser"); } } }

        /// <summary>
        /// The three properties below carry Database(IgnoreProperty = true) and plain
        /// auto-accessors, so writing them never calls ChangedAttributes.Add.
        /// </summary>
        [Database(IgnoreProperty = true)]
        public string Projectname { get; set; }

        [Database(IgnoreProperty = true)]
        public string Projectdesc { get; set; }

        [Database(IgnoreProperty = true)]
        public bool ToDelete { get; set; }
    }
}
