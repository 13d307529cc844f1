/*
 * Holds one user row of the AspNetUsers table with change tracking. Each setter compares the new
 * value with the stored one, and only when they differ does it store the value and add the
 * property name to ChangedAttributes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// A customer portal login (ASP.NET Identity user).
    /// </summary>
    public class ASPNETUsers : Entity
    {
        public ASPNETUsers()
        {
            _tablename = "AspNetUsers";
        }

        private string _Id;
        /// <summary>
        /// The key here is a string, unlike the int keys of the other entities; a fresh object
        /// holds null, so assigning null records nothing.
        /// </summary>
        [Key]
        [Editable(false)]
        public string Id { get { return _Id; } set { if (_Id != value) { _Id = value; ChangedAttributes.Add("Id"); } } }

        private string _Email;
        public string Email { get { return _Email; } set { if (_Email != value) { _Email = value; ChangedAttributes.Add("Email"); } } }

        private string _FirstName;
        public string FirstName { get { return _FirstName; } set { if (_FirstName != value) { _FirstName = value; ChangedAttributes.Add("FirstName"); } } }

        private string _LastName;
        public string LastName { get { return _LastName; } set { if (_LastName != value) { _LastName = value; ChangedAttributes.Add("LastName"); } } }

        private bool _IsActive;
        public bool IsActive { get { return _IsActive; } set { if (_IsActive != value) { _IsActive = value; ChangedAttributes.Add("IsActive"); } } }
    }
}
