/*
 * Holds one row of tblCPLanguage with LangToken, LanguageName and LanguageIsAllowed, each change
 * recorded in ChangedAttributes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// A language of the customer portal.
    /// </summary>
    public class CPLanguage : Entity
    {
        public CPLanguage()
        {
            _tablename = "tblCPLanguage";
        }

        private int _idCPLanguage;
        [Key]
        [Editable(false)]
        public int idCPLanguage { get { return _idCPLanguage; } set { if (_idCPLanguage != value) { _idCPLanguage = value; ChangedAttributes.Add("idCPLanguage"); } } }

        private string _LangToken;
        /// <summary>
        /// LangToken is compared as text, so "ab" and "AB" count as different values and a switch
        /// between them is recorded; no uniqueness check is made here.
        /// </summary>
        public string LangToken { get { return _LangToken; } set { if (_LangToken != value) { _LangToken = value; ChangedAttributes.Add("LangToken"); } } }

        private string _LanguageName;
        public string LanguageName { get { return _LanguageName; } set { if (_LanguageName != value) { _LanguageName = value; ChangedAttributes.Add("LanguageName"); } } }

        private bool _LanguageIsAllowed;
        /// <summary>
        /// LanguageIsAllowed starts false, so a fresh object reads false until it is set to true.
        /// </summary>
        public bool LanguageIsAllowed { get { return _LanguageIsAllowed; } set { if (_LanguageIsAllowed != value) { _LanguageIsAllowed = value; ChangedAttributes.Add("LanguageIsAllowed"); } } }
    }
}
