/*
 * Holds one value of an access list in tblAccessListItem, tied to its list by idxAccessList and
 * tracked through ChangedAttributes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Attributes;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// One value of an access list.
    /// </summary>
    public class AccessListItem : Entity
    {
        public AccessListItem()
        {
            _tablename = "tblAccessListItem";
        }

        private int _idAccessListItem;
        [Key]
        [Editable(false)]
        public int idAccessListItem { get { return _idAccessListItem; } set { if (_idAccessListItem != value) { _idAccessListItem = value; ChangedAttributes.Add("idAccessListItem"); } } }

        private int _idxAccessList;
        public int idxAccessList { get { return _idxAccessList; } set { if (_idxAccessList != value) { _idxAccessList = value; ChangedAttributes.Add("idxAccessList"); } } }

        private string _Value;
        /// <summary>
        /// Value is free text; this class accepts duplicates within one list, empty strings and
        /// null alike.
        /// </summary>
        public string Value { get { return _Value; } set { if (_Value != value) { _Value = value; ChangedAttributes.Add("Value"); } } }

        /// <summary>
        /// ToDelete is an untracked auto-property marked Database(IgnoreProperty = true), so
        /// setting it never touches ChangedAttributes.
        /// </summary>
        [Database(IgnoreProperty = true)]
        public bool ToDelete { get; set; }
    }
}
