/*
 * Holds the process-wide resource manager, culture, language-file flag and theme that
 * ResourceConfig and the login page set, and looks up texts with culture fallback.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Web;

namespace BririFen {
    public static class GlobalResources
    {
        public static ResourceManager resource;
        public static CultureInfo cultureInfo;
        public static bool IsLanguageFilePresent = false;
        public static string Theme { get; set; } = "Material";

        /// <summary>
        /// Requires resource to be set first. Tries the chosen culture, then the thread's current
        /// culture, then en-US, moving on whenever a result is null or empty.
        /// </summary>
        public static string GetResourceText(string key)
        {
            string message = System.String.Empty;
            message = resource.GetString(key, cultureInfo);
            if (string.IsNullOrEmpty(message))
            {
                message = resource.GetString(key, CultureInfo.CurrentCulture);
            }
            if (string.IsNullOrEmpty(message))
            {
                CultureInfo cult = new CultureInfo("en-US");
                message = resource.GetString(key, cult);
            }
            return message;
        }
    }
}
