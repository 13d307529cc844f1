// Written for this build: the small web helpers that the pages and the ALG interface call as
// SelvaLix.Impl.WebFrontendHelper.
using System;
using System.Web;

namespace SelvaLix.Impl
{
    public static class WebFrontendHelper
    {
        /// <summary>
        /// The client's address: the first entry of X-Forwarded-For when a proxy set it, else the
        /// address of the connection.
        /// </summary>
        public static string GetUserIp(HttpRequest request)
        {
            string forwarded = request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            if (!string.IsNullOrEmpty(forwarded))
            {
                string first = forwarded.Split(',')[0].Trim();
                if (!string.IsNullOrEmpty(first))
                {
                    return first;
                }
            }
            return request.UserHostAddress ?? "";
        }

        /// <summary>
        /// Module lists show "Name (ID)"; the ID in the last brackets is returned. A bare ID is
        /// returned trimmed.
        /// </summary>
        public static string AcquireModuleID(string module)
        {
            if (string.IsNullOrEmpty(module))
            {
                return "";
            }
            string s = module.Trim();
            int open = s.LastIndexOf('(');
            if (s.EndsWith(")") && open >= 0)
            {
                return s.Substring(open + 1, s.Length - open - 2).Trim();
            }
            return s;
        }

        /// <summary>
        /// The installation code, or the given default when it is empty.
        /// </summary>
        public static string InstCodeString(string instcode, string defaultCode)
        {
            return string.IsNullOrEmpty(instcode) ? defaultCode : instcode;
        }

        /// <summary>
        /// Escapes a text for use inside a URL (e.g. a mailto body), line breaks included.
        /// </summary>
        public static string NormalizeString2URL(string value)
        {
            return string.IsNullOrEmpty(value) ? "" : Uri.EscapeDataString(value);
        }

        /// <summary>
        /// Result codes double as text ids of the language file: "3002 (text)", or the bare code
        /// when the file has no text for it. A non-zero languageId picks that language's text.
        /// </summary>
        public static string GetRequestResultString(string resultCode, int languageId)
        {
            int code;
            if (!int.TryParse(resultCode, out code))
            {
                return resultCode;
            }
            string language = "english";
            if (languageId > 0 && languageId <= LanguageCollection.Languages.Count)
            {
                language = LanguageCollection.Languages[languageId - 1].ShortName;
            }
            string text = LanguageCollection.getTextForID(language, code);
            return string.IsNullOrEmpty(text) ? resultCode : resultCode + " (" + text + ")";
        }
    }
}
