/*
 * Loads translated UI texts from an XML file into a process-wide list of Language objects and
 * looks texts up by language short name and numeric ID. ReadLanguageFile builds one Language per
 * <language> element. Each one reads its <reference> entries from its own file when <path> names
 * an existing one, otherwise from the main file, taking each text from the child element named by
 * <tagname>. getTextForID loads on first use, falls back to English, and re-reads the remembered
 * file when a text is still missing.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Web;
using System.IO;
using System.Threading;
using System.Xml;

namespace MKLanguageCollection
{
    public class LanguageCollection
    {
        /// <summary>
        /// Volatile so other threads see the new list once ReadLanguageFile swaps the reference;
        /// readers copy it to a local first so one loop works on one list.
        /// </summary>
        private static volatile Languages languages = new Languages();

        /// <summary>
        /// Null until a ReadLanguageFile(path) call finds its file, so the parameterless overload
        /// and the reloads in getTextForID do nothing before then.
        /// </summary>
        private static string sPath;


        public static Languages Languages
        {
            get
            {
                return languages;
            }
        }

        public static bool Exists(string language)
        {
            Languages current = Languages;
            for (int i = 0; i < current.Count; i++)
            {
                if (current[i].ShortName.ToLower() == language.ToLower())
                {
                    return true;
                }
            }
            return false;
        }

        public static void ReadLanguageFile()
        {
            ReadLanguageFile(sPath);
        }
        public static void ReadLanguageFile(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                if (System.IO.File.Exists(path))
                {
                    // Stored before parsing, so later reloads retry this path even when this load
                    // throws.
                    sPath = path;
                    XmlDocument doc = new XmlDocument();
                    // Stops the XML parser from resolving external DTDs or entities.
                    doc.XmlResolver = null;
                    doc.Load(path);

                    XmlNodeList LanList = doc.GetElementsByTagName("language");
                    // Collected from the whole document; every Language gets this same list and
                    // uses it when it has no file of its own.
                    XmlNodeList RefList = doc.GetElementsByTagName("reference");

                    // Built in a new list and swapped in only once complete, so an exception in a
                    // Language constructor below leaves the old languages in place.
                    Languages loaded = new Languages();

                    if (LanList.Count > 0)
                    {
                        for (int i = 0; i < LanList.Count; i++)
                        {
                            loaded.Add(new Language(LanList.Item(i), RefList));
                        }
                    }
                    // Replaced even when no <language> element was found, leaving an empty list.
                    languages = loaded;
                }
            }
        }

        /// <summary>
        /// Example: 'german' with an ID it lacks: its lookup gives empty and the recursive
        /// 'english' call returns its text. If English lacks it too, that call re-reads the file
        /// and returns empty, then the outer call re-reads it again. The fallback test is
        /// case-sensitive, so 'English' also recurses once into 'english'.
        /// </summary>
        public static string getTextForID(string language, int id)
        {
            string sRes = "";
            if (Languages.Count == 0)
            {
                ReadLanguageFile();
            }
            Languages current = Languages;
            for (int i = 0; i < current.Count; i++)
            {
                if (current[i].ShortName.ToLower() == language.ToLower())
                {
                    // Tabs anywhere are removed and surrounding whitespace trimmed, so a
                    // whitespace-only text counts as missing and triggers the fallback.
                    sRes = current[i].getTextForID(id).Replace("\t", "").Trim();
                    break;
                }
            }
            if (string.IsNullOrEmpty(sRes) && language != "english")
            {
                sRes = getTextForID("english", id);
            }
            if (string.IsNullOrEmpty(sRes))
            {
                ReadLanguageFile();
            }

            return sRes;
        }

        /// <summary>
        /// Browser preference order is kept, and the first tag matching any loaded language wins.
        /// Region parts are cut off ('de-DE' becomes 'de'), and a language matches when its Code
        /// occurs anywhere in that tag, case-sensitively. Any exception, such as UserLanguages
        /// being null or a language without a code, yields defaultLanguage.
        /// </summary>
        public static string GetDefaultLanguageFromBrowser(HttpRequest Request, string defaultLanguage)
        {
            string sTmp;
            string sRes = "";
            try
            {
                for (int i = 0; i < Request.UserLanguages.Length; i++)
                {
                    sTmp = Request.UserLanguages[i];
                    if (sTmp.IndexOf("-") != -1)
                    {
                        sTmp = sTmp.Split(new char[1] { '-' })[0];
                    }
                    Languages current = Languages;
                    for (int j = 0; j < current.Count; j++)
                    {
                        if (sTmp.IndexOf(current[j].Code) != -1)
                        {
                            sRes = current[j].ShortName;
                            break;
                        }
                    }
                    if (sRes != "")
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
                sRes = "";
            }
            if (sRes == "")
            {
                sRes = defaultLanguage;
            }
            return sRes;
        }
    }

    /// <summary>
    /// Holds one language's settings and its LanguageReference texts in CollectionBase's List; the
    /// indexer is read-only.
    /// </summary>
    public class Language : CollectionBase
    {
        private string sName;
        public string Name
        {
            get
            {
                return sName;
            }
        }

        private string sShortName;
        public string ShortName
        {
            get
            {
                return sShortName;
            }
        }

        private string sTagName;
        public string TagName
        {
            get
            {
                return sTagName;
            }
        }

        private string sImagePath;
        public string Image
        {
            get
            {
                return sImagePath;
            }
        }

        private string sLanguageFilePath;

        private string sCode;
        public string Code
        {
            get
            {
                return sCode;
            }
        }

        public LanguageReference this[int index]
        {
            get
            {
                return (List[index] as LanguageReference);
            }
        }



        public Language()
        {
            sName = "";
        }
        /// <summary>
        /// Each child element is copied only when present, so absent ones leave the field null. A
        /// &lt;path&gt; without ':' is appended to the application domain's base directory with a
        /// backslash separator; one with ':' is used as written.
        /// </summary>
        public Language(XmlNode node, XmlNodeList list)
        {
            if(node.SelectSingleNode("name") != null && node.SelectSingleNode("name").InnerText != null)
            {
                sName = node.SelectSingleNode("name").InnerText;
            }
            if (node.SelectSingleNode("shortname") != null && node.SelectSingleNode("shortname").InnerText != null)
            {
                sShortName = node.SelectSingleNode("shortname").InnerText;
            }
            if (node.SelectSingleNode("tagname") != null && node.SelectSingleNode("tagname").InnerText != null)
            {
                sTagName = node.SelectSingleNode("tagname").InnerText;
            }
            if (node.SelectSingleNode("image") != null && node.SelectSingleNode("image").InnerText != null)
            {
                sImagePath = node.SelectSingleNode("image").InnerText;
            }
            if (node.SelectSingleNode("path") != null && node.SelectSingleNode("path").InnerText != null)
            {
                if (node.SelectSingleNode("path").InnerText.IndexOf(":") == -1)
                {
                    sLanguageFilePath = Thread.GetDomain().BaseDirectory;
                    if (!sLanguageFilePath.EndsWith(@"\"))
                    {
                        sLanguageFilePath += @"\";
                    }
                    sLanguageFilePath += node.SelectSingleNode("path").InnerText;
                }
                else
                {
                    sLanguageFilePath = node.SelectSingleNode("path").InnerText;
                }
            }
            if (node.SelectSingleNode("code") != null && node.SelectSingleNode("code").InnerText != null)
            {
                sCode = node.SelectSingleNode("code").InnerText;
            }

            // Reference 

            if (sLanguageFilePath == "" || !File.Exists(sLanguageFilePath))
            {
                // Reached when no own file exists (File.Exists is false for a null path), so the
                // main file's references are used; a null list leaves the language without texts.
                if (list != null)
                {
                    ReadReferences(list);
                }
            }
            else
            {
                // An existing own file takes precedence and the main file's references are
                // ignored.
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(sLanguageFilePath);
                XmlNodeList RefList = doc.GetElementsByTagName("reference");
                ReadReferences(RefList);
            }
        }

        /// <summary>
        /// Throws when the list is empty or the tag name is the empty string; the exception leaves
        /// the Language constructor and ReadLanguageFile, so the previous list stays current.
        /// </summary>
        private void ReadReferences(XmlNodeList list)
        {
            if (list.Count > 0 && sTagName != "")
            {
                for (int i = 0; i < list.Count; i++)
                {
                    this.List.Add(new LanguageReference(list[i], sTagName));
                }
            }
            else
            {
                throw new Exception("Couldn't read language data. The language file seems to be invalid!");
            }
        }

        /// <summary>
        /// Linear scan; with repeated IDs the first wins, and a missing ID gives empty.
        /// </summary>
        public string getTextForID(int id)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if ((this.List[i] as LanguageReference).ID == id)
                {
                    return (this.List[i] as LanguageReference).Value;
                }
            }
            return "";
        }
    }

    public class LanguageReference
    {
        private int iID;
        public int ID
        {
            get
            {
                return iID;
            }
            set
            {
                iID = value;
            }
        }

        private string sValue;
        public string Value
        {
            get
            {
                return sValue;
            }
            set
            {
                sValue = value;
            }
        }

        public LanguageReference()
        {
            iID = 0;

            sValue = "";
        }

        /// <summary>
        /// Requires an &lt;id&gt; child and a child named by tagname; if either is absent
        /// SelectSingleNode returns null and reading InnerText throws. The ID is parsed as base-10
        /// Int32, so non-numeric text throws FormatException.
        /// </summary>
        public LanguageReference(XmlNode node, string tagname)
        {
            if (node.SelectSingleNode("id").InnerText != null)
            {
                iID = Convert.ToInt32(node.SelectSingleNode("id").InnerText, 10);
            }
            if (node.SelectSingleNode(tagname).InnerText != null)
            {
                sValue = node.SelectSingleNode(tagname).InnerText;
            }
        }
    }
}
