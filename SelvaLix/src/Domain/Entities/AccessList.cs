/*
 * Holds one row of tblAccessList, made up of a name, two flags and an int type, each tracked in
 * ChangedAttributes when it changes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// A named list of allowed or blocked values (e.g. IP addresses) of a user.
    /// </summary>
    public class AccessList : Entity
    {
        public AccessList()
        {
            _tablename = "tblAccessList";
        }

        private int _idAccessList;
        [Key]
        [Editable(false)]
        public int idAccessList { get { return _idAccessList; } set { if (_idAccessList != value) { _idAccessList = value; ChangedAttributes.Add("idAccessList"); } } }

        private string _Name;
        public string Name { get { return _Name; } set { if (_Name != value) { _Name = value; ChangedAttributes.Add("Name"); } } }

        private bool _isBlacklist;
        /// <summary>
        /// isBlacklist and Internal are independent flags that start false; AccessListItem rows
        /// refer to a list through their own idxAccessList int.
        /// </summary>
        public bool isBlacklist { get { return _isBlacklist; } set { if (_isBlacklist != value) { _isBlacklist = value; ChangedAttributes.Add("isBlacklist"); } } }

        private bool _Internal;
        public bool Internal { get { return _Internal; } set { if (_Internal != value) { _Internal = value; ChangedAttributes.Add("Internal"); } } }

        private int _Type;
        /// <summary>
        /// Type is a bare int with no enum or range check here, so any number is stored and
        /// recorded.
        /// </summary>
        public int Type { get { return _Type; } set { if (_Type != value) { _Type = value; ChangedAttributes.Add("Type"); } } }
    }
}
