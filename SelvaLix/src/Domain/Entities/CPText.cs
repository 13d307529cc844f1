/*
 * Holds one customer portal text row of tblCPText, with CPTextOrg and CPTextNew kept side by side
 * and UseNewText as a separate flag; each setter records its name in ChangedAttributes on a real
 * change.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// One customer portal text of a language.
    /// </summary>
    public class CPText : Entity
    {
        public CPText()
        {
            _tablename = "tblCPText";
        }

        private int _idCPText;
        [Key]
        [Editable(false)]
        public int idCPText { get { return _idCPText; } set { if (_idCPText != value) { _idCPText = value; ChangedAttributes.Add("idCPText"); } } }

        private int _idxCPLanguage;
        /// <summary>
        /// The row carries both idxCPLanguage and LangToken, and this class does not keep the two
        /// consistent, so each is set and tracked on its own.
        /// </summary>
        public int idxCPLanguage { get { return _idxCPLanguage; } set { if (_idxCPLanguage != value) { _idxCPLanguage = value; ChangedAttributes.Add("idxCPLanguage"); } } }

        private string _Token;
        public string Token { get { return _Token; } set { if (_Token != value) { _Token = value; ChangedAttributes.Add("Token"); } } }

        private string _LangToken;
        public string LangToken { get { return _LangToken; } set { if (_LangToken != value) { _LangToken = value; ChangedAttributes.Add("LangToken"); } } }

        private string _CPTextOrg;
        public string CPTextOrg { get { return _CPTextOrg; } set { if (_CPTextOrg != value) { _CPTextOrg = value; ChangedAttributes.Add("CPTextOrg"); } } }

        private string _CPTextNew;
        /// <summary>
        /// Writing CPTextNew does not flip UseNewText; a caller must set that flag itself for the
        /// row to record it.
        /// </summary>
        public string CPTextNew { get { return _CPTextNew; } set { if (_CPTextNew != value) { _CPTextNew = value; ChangedAttributes.Add("CPTextNew"); } } }

        private bool _UseNewText;
        public bool UseNewText { get { return _UseNewText; } set { if (_UseNewText != value) { _UseNewText = value; ChangedAttributes.Add("UseNewText"); } } }
    }
}
