/*
 * Maps one row of tblLinkedEMailAddress, pairing a primary and a linked e-mail address with
 * confirmation and activity flags and two optional timestamps. Each setter stores into its private
 * field and adds the property name to ChangedAttributes only when the value differs, so
 * reassigning an equal value records nothing.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// An e-mail address linked to a portal user's primary address.
    /// </summary>
    public class LinkedEMailAddress : Entity
    {
        public LinkedEMailAddress()
        {
            _tablename = "tblLinkedEMailAddress";
        }

        private int _idLinkedEMailAddress;
        [Key]
        [Editable(false)]
        public int idLinkedEMailAddress { get { return _idLinkedEMailAddress; } set { if (_idLinkedEMailAddress != value) { _idLinkedEMailAddress = value; ChangedAttributes.Add("idLinkedEMailAddress"); } } }

        private string _PrimaryEmail;
        public string PrimaryEmail { get { return _PrimaryEmail; } set { if (_PrimaryEmail != value) { _PrimaryEmail = value; ChangedAttributes.Add("PrimaryEmail"); } } }

        /// <summary>
        /// Addresses compare with string equality, which is ordinal and case-sensitive, so changing
        /// only the letter case counts as a change and is recorded.
        /// </summary>
        private string _LinkedEmail;
        public string LinkedEmail { get { return _LinkedEmail; } set { if (_LinkedEmail != value) { _LinkedEmail = value; ChangedAttributes.Add("LinkedEmail"); } } }

        private bool _EmailConfirmed;
        public bool EmailConfirmed { get { return _EmailConfirmed; } set { if (_EmailConfirmed != value) { _EmailConfirmed = value; ChangedAttributes.Add("EmailConfirmed"); } } }

        private bool _IsActiveLinkedEmail;
        public bool IsActiveLinkedEmail { get { return _IsActiveLinkedEmail; } set { if (_IsActiveLinkedEmail != value) { _IsActiveLinkedEmail = value; ChangedAttributes.Add("IsActiveLinkedEmail"); } } }

        /// <summary>
        /// Unlike the MinValue-mapped dates of other entities, null is exposed directly here, and
        /// DateTime.MinValue would be stored as a real value.
        /// </summary>
        private DateTime? _InvitationTime;
        public DateTime? InvitationTime { get { return _InvitationTime; } set { if (_InvitationTime != value) { _InvitationTime = value; ChangedAttributes.Add("InvitationTime"); } } }

        private DateTime? _ConfirmationTime;
        public DateTime? ConfirmationTime { get { return _ConfirmationTime; } set { if (_ConfirmationTime != value) { _ConfirmationTime = value; ChangedAttributes.Add("ConfirmationTime"); } } }
    }
}
