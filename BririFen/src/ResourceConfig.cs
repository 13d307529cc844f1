/*
 * Chooses the culture used for resource lookups and keeps a per-session language token.
 * SetLanguageCulture lists the cultures that have resources, maps a name such as "german" to its
 * code through LanguageDictionary, and passes the resource manager and chosen culture to
 * GlobalResources, falling back to "en".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Web;

namespace BririFen
{
    public class ResourceConfig
    {
        /// <summary>
        /// Maps lowercase language names to culture codes and is filled on first use by
        /// AddAllLanguages.
        /// </summary>
        public static Dictionary<string, string> LanguageDictionary = new Dictionary<string, string>();
        /// <summary>
        /// The language of this visitor's session; "en" until one is set.
        /// </summary>
        public static string LanguageToken
        {
            // Also returns "en" when there is no current request or no session.
            get { return HttpContext.Current?.Session?["LanguageToken"] as string ?? "en"; }
        }

        public static void SetLanguageCulture(string languageId)
        {
            string culture = "english";
            List<string> resultsetLanguageFiles = new List<string>();
           
            ResourceManager resource = new ResourceManager("BririFen.Languages.Resource", Assembly.Load("BririFen"));
            CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.AllCultures);
            foreach (CultureInfo ci in cultures)
            {
                try
                {
                    // With tryParents false, a culture is listed only if it has its own resource
                    // set, not one inherited from a parent culture.
                    ResourceSet rs = resource.GetResourceSet(ci, true, false);
                    string isMappedCulture = (rs == null) ? "No" : "Yes";
                    if (isMappedCulture == "Yes")
                    {
                        // The invariant culture has an empty name and is skipped.
                        if (ci.Name != "")
                        {
                            resultsetLanguageFiles.Add(ci.Name);
                        }
                    }
                }
                catch(CultureNotFoundException ex)
                {

                }
            }

            // Dictionary.Add throws on duplicate keys, so the dictionary is filled only while it
            // is empty.
            if (LanguageDictionary.Keys.Count == 0) AddAllLanguages();

            string languageName = "";
            LanguageDictionary.TryGetValue(languageId, out languageName);

            if (languageId != "")
            {
                // For example, "french" maps to "fr", which is chosen if "fr" has resources.
                if ((from o in resultsetLanguageFiles where String.Equals(languageName, o, StringComparison.OrdinalIgnoreCase) select o).Any())
                {
                    culture = languageName;
                    GlobalResources.IsLanguageFilePresent = true;
                }

                else if ((from o in resultsetLanguageFiles where String.Equals(languageId, o, StringComparison.OrdinalIgnoreCase) select o).Any())
                {
                    // When the id is already a code such as "fr", the dictionary lookup leaves
                    // languageName null, so it matches here instead.
                    culture = languageId;
                    GlobalResources.IsLanguageFilePresent = true;
                }
                else
                {
                    culture = "en";
                }
            }
            else
            {
                culture = "en";
            }

            GlobalResources.resource = resource;
            GlobalResources.cultureInfo = new System.Globalization.CultureInfo(culture);
           
        }

        public static void SetLanguageToken(string languageToken)
        {
            // Needs a live request with session state, and writes the key that LanguageToken
            // reads.
            HttpContext.Current.Session["LanguageToken"] = languageToken;
        }

        static void AddAllLanguages()
        {
            LanguageDictionary.Add("german", "de");
            LanguageDictionary.Add("english", "en");
            LanguageDictionary.Add("french", "fr");
            LanguageDictionary.Add("spanish", "es");
            LanguageDictionary.Add("portuguese", "pt");
        }
    }
}
