/*
 * Loads UI texts from an XML language file and looks them up by language and numeric text id.
 * ReadLanguageFile turns each language element of the main file into a Language. Each Language
 * takes its reference elements from its own file, named by path, or else from the main file, and
 * reads each text from the child element named by its tagname. The shared list is rebuilt and
 * swapped in whole. getTextForID loads it on first use, falls back to english and rereads the file
 * when a text stays empty. GetDefaultLanguageFromBrowser maps browser languages onto a ShortName.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml;
using System.Web;

namespace SelvaLix.Impl
{
    /// <summary>
    /// Summary description for LanguageCollection.
    /// </summary>
    public class LanguageCollection
    {
        /// <summary>
        /// Text ids of the language file for the search form's messages.
        /// </summary>
        public enum LI
        {
            From = 7001,
            To = 7002,
            Date = 7003,
            Bool = 7004,
            Value = 7005,
            ExpectedType = 7006,
            PrecedesOrInvalid = 7007
        }

        /// <summary>
        /// Text ids of the language file by area, for the password and settings pages.
        /// </summary>
        public class appl
        {
            public enum Buttontext { Cancel = 34, Save = 256 }
            public enum Klammer { mandatoryInput = 7201 }
            public enum MasterPage { MyLoginSettings = 7211, CustomizeViewAndModifyscreen = 7212, UsernameCapture = 7213 }
            public enum Tooltip_help { desription_line_directory_service = 7221 }
            public enum Password
            {
                ChangePasswordHeader = 7231, ChangePasswordText = 7232, CurrentPassword = 7233, NewPassword = 7234, Repetition = 7235,
                pwd_not_the_same = 7236, enter_valid_new_pwd = 7237, incorrect_current_pwd = 7238, expired = 7239,
                pwd_length_too_short = 7240, pwd_contains_username = 7241
            }
            public enum Message
            {
                min_two_loweror_upper_letters = 7251, Please_include_atleast_one_uppecase_character_in_password = 7252,
                Please_include_atleast_two_numerical_character_in_password = 7253, one_special_symbols_in_passwords = 7254,
                new_password_shouldnot_be_old_old = 7255
            }
        }

        /// <summary>
        /// Shared by every caller in the process; ReadLanguageFile builds a new instance and
        /// replaces this one with it once complete.
        /// </summary>
        private static volatile Languages languages = new Languages();
        /// <summary>
        /// Last path passed to ReadLanguageFile that existed. The parameterless overload rereads
        /// it, and while it is null that overload does nothing.
        /// </summary>
        private static string sPath;

        public static Languages Languages
        {
            get
            {
                return languages;
            }
        }

        /// <summary>
        /// Compares ShortName case-insensitively; a null language throws.
        /// </summary>
        public static bool Exists(string language)
        {
            // Local copy, so a concurrent swap of the shared list cannot change it mid-loop.
            Languages current = Languages;
            for (int i = 0; i < current.Count; i++)
                if (current[i].ShortName.ToLower() == language.ToLower())
                    return true;
            return false;
        }

        public static void ReadLanguageFile()
        {
            ReadLanguageFile(sPath);
        }

        public static void ReadLanguageFile(string path)
        {
            // An empty path or a missing file leaves both sPath and the current languages
            // untouched.
            if (!String.IsNullOrEmpty(path))
            {
                if (File.Exists(path))
                {
                    // Set before parsing, so a file that then fails to parse is still the one the
                    // parameterless overload retries.
                    sPath = path;
                    XmlDocument myDoc = new XmlDocument();
                    // With no resolver, external DTDs and entities referenced by the file are not
                    // fetched.
                    myDoc.XmlResolver = null;
                    // Exceptions from Load or from a Language constructor are not caught here and
                    // reach the caller, including callers of getTextForID.
                    myDoc.Load(path);
                    XmlNodeList myLanguages = myDoc.GetElementsByTagName("language");
                    // All reference elements of the main file, handed to every Language as the
                    // fallback for languages without their own file.
                    XmlNodeList myReferences = myDoc.GetElementsByTagName("reference");
                    // Built in a new list and swapped in only once complete, so a malformed file
                    // or a throw while building a Language leaves the old languages in place.
                    Languages loaded = new Languages();

                    if (myLanguages.Count > 0)
                    {
                        for (int i = 0; i < myLanguages.Count; i++)
                        {
                            loaded.Add(new Language(myLanguages.Item(i), myReferences));
                        }
                    }
                    // A file with no language elements still replaces the list and leaves it
                    // empty.
                    languages = loaded;
                }
            }
        }

        /// <summary>
        /// Looks up id in the language whose ShortName matches case-insensitively, then strips tabs
        /// and surrounding whitespace. An empty result is retried with the language whose ShortName
        /// is english. That nested call does not fall back again, so the recursion ends.
        /// </summary>
        public static string getTextForID(string language, int id)
        {
            string value = "";
            // First load happens lazily from sPath. With no earlier path the list stays empty and
            // every lookup returns empty.
            if (Languages.Count == 0)
                ReadLanguageFile();
            Languages current = Languages;
            for (int i = 0; i < current.Count; i++ )
            {
                if (current[i].ShortName.ToLower() == language.ToLower())
                {
                    value = current[i].getTextForID(id).Replace("\t","").Trim();
                    break;
                }
            }
            if (String.IsNullOrEmpty(value) && language != "english")
                value = getTextForID("english", id);
            // The reread only serves later calls; this call still returns empty. When the english
            // fallback also fails, the file is read once in the nested call and again here.
            if (String.IsNullOrEmpty(value))
                ReadLanguageFile();
            return value;
        }

        /// <summary>
        /// Replaces each literal (1) in the text; an empty text is returned unchanged.
        /// </summary>
        public static string getTextForID(string language, int id, string inBracket1)
        {
            string value = getTextForID(language, id);
            if (!String.IsNullOrEmpty(value))
            {
                return value.Replace("(1)", inBracket1);
            } 
            else
            {
                return value;
            }            
        }

        /// <summary>
        /// Each overload builds on the previous one, so (1) is replaced before (2). Example: "from
        /// (1) to (2)" with a and b gives "from a to b". An inBracket1 that contains (2) is also
        /// replaced in this step.
        /// </summary>
        public static string getTextForID(string language, int id, string inBracket1, string inBracket2)
        {
            string value = getTextForID(language, id, inBracket1);
            if (!String.IsNullOrEmpty(value))
            {
                return value.Replace("(2)", inBracket2);
            }
            else
            {
                return value;
            }
        }

        public static string getTextForID(string language, int id, string inBracket1, string inBracket2, string inBracket3)
        {
            string value = getTextForID(language, id, inBracket1, inBracket2);
            if (!String.IsNullOrEmpty(value))
            {
                return value.Replace("(3)", inBracket3);
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// Walks Request.UserLanguages in the browser's order and returns the ShortName of the
        /// first language whose Code occurs in an entry; otherwise it returns defaultLanguage.
        /// </summary>
        public static string GetDefaultLanguageFromBrowser(HttpRequest Request, string defaultLanguage)
        {
            string value;
            string language = "";

            try
            {
                for (int i = 0; i < Request.UserLanguages.Length; i++)
                {
                    value = (string)Request.UserLanguages[i];
                    // Drops a region suffix, so de-DE becomes de. An entry such as de;q=0.8 has no
                    // hyphen and is kept whole, and the IndexOf test below still finds de in it.
                    if (value.IndexOf("-") != -1)
                        value = value.Split(new char[] { '-' })[0];

                    Languages current = LanguageCollection.Languages;
                    for (int n = 0; n < current.Count; n++)
                    {
                        // A substring test, not equality: for one browser entry, the first
                        // collection entry whose Code occurs in it wins.
                        if (value.IndexOf(current[n].Code) != -1)
                        {
                            language = current[n].ShortName;
                            break;
                        }
                    }

                    if (language != "")
                        break;
                }
            }
            catch (Exception)
            {
                // Any exception, such as a null UserLanguages or a language with a null Code, ends
                // the search and falls back to defaultLanguage.
                language = "";
            }

            if (language == "")
                language = defaultLanguage;

            return language;
        }
    }

    /// <summary>
    /// Enthält eine Collection mit allen implementierten Sprachen.
    /// </summary>
    public class Languages : System.Collections.CollectionBase
    {
        public void Add(Language obj)
        {
            this.List.Add(obj);
        }

        /// <summary>
        /// Über index-Parameter gibt die Funktion das entsprechende LanguageObj zurück.
        /// </summary>
        public Language this[int index]
        {
            // An out-of-range index throws from the underlying list.
            get
            {
                return this.List[index] as Language;
            }
        }
        
        /// <summary>
        /// Liefert das Sprachen-Element der Sprache mit dem Kurznamen shortname.
        /// </summary>
        public Language this[string shortname]
        {
            get 
            {
                // Exact, case-sensitive ShortName match, the same test as GetLanguageByShortName;
                // returns null when absent. LanguageCollection compares case-insensitively
                // instead.
                for (int i = 0; i < Count; i++)
                {
                    if( this[i].ShortName == shortname ) return this[i];
                }
                return null;
            }
        }
        /// <summary>
        /// Liefert das Sprachen-Element der Sprache mit dem Namen name z.B.: english,deutsch
        /// </summary>
        public Language GetLanguageByName(string name)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Name == name) return this[i];
            }
            return null;
        }
        /// <summary>
        /// Liefert das Sprachen-Element der Sprache mit dem Kurznamen shortname z.B.: eng,de.
        /// </summary>
        public Language GetLanguageByShortName(string shortname)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].ShortName == shortname) return this[i];
            }
            return null;
        }

        /// <summary>
        /// Liefert das Sprachen-Element der Sprache mit dem Sprach-Code code z.B.: en,de.
        /// </summary>
        public Language GetLanguageByCode(string code)
        {
            // Exact Code match that returns null when absent, unlike the substring test in
            // GetDefaultLanguageFromBrowser.
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Code == code) return this[i];
            }
            return null;
        }
    }

    /// <summary>
    /// Implementiert alle Daten zu einer Sprache, um sie nutzen zu können.
    /// </summary>
    public class Language : System.Collections.CollectionBase
    {
        private string sName;
        private string sShortName;
        private string sTagName;
        private string sImagePath;
        private string sLanguageFilePath;
        private string sCode;

        public string Name { get { return sName; } }
        public string ShortName { get { return sShortName; } }
        public string TagName { get { return sTagName; } }
        public string Image { get { return sImagePath; } }
        public string Code { get { return sCode; } }
        public LanguageReference this[int index]
        {
            get
            {
                return this.List[index] as LanguageReference;
            }
        }

        /// <summary>
        /// Only sName is set. ShortName, Code and the other fields stay null, and the language has
        /// no texts.
        /// </summary>
        public Language()
        {
            sName = "";
        }
        /// <summary>
        /// Copies each child element that is present (name, shortname, tagname, image, path, code).
        /// It then loads texts from the language's own file or, when that file is absent, from
        /// list.
        /// </summary>
        public Language(XmlNode node, XmlNodeList list)
        {
            if (node.SelectSingleNode("name") != null && node.SelectSingleNode("name").InnerText != null)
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
                // A path without a colon is taken as relative to the application domain's base
                // directory and joined with a backslash. A path with a colon, such as a
                // drive-qualified one, is used as given.
                if (node.SelectSingleNode("path").InnerText.IndexOf(":") == -1)
                {
                    sLanguageFilePath = Thread.GetDomain().BaseDirectory;
                    if (!sLanguageFilePath.EndsWith("\\")) sLanguageFilePath += "\\";
                    sLanguageFilePath += node.SelectSingleNode("path").InnerText;
                }
                else
                    sLanguageFilePath = node.SelectSingleNode("path").InnerText;
            }
            if (node.SelectSingleNode("code") != null && node.SelectSingleNode("code").InnerText != null)
            {
                sCode = node.SelectSingleNode("code").InnerText;
            }

            // Reads the language's own file when a path was set and the file exists. With no path
            // element, sLanguageFilePath is null, File.Exists returns false, and the main file's
            // references are used.
            if (!(sLanguageFilePath == "" || !File.Exists(sLanguageFilePath)))
            {
                XmlDocument myDoc = new XmlDocument();
                myDoc.XmlResolver = null;
                myDoc.Load(sLanguageFilePath);

                XmlNodeList myReferences = myDoc.GetElementsByTagName("reference");

                ReadReferences(myReferences);
            } 
            else
            {
                // A null list leaves the language without texts and throws nothing.
                if (list != null)
                {
                    ReadReferences(list);
                }

            }
        }

        private void ReadReferences(XmlNodeList list)
        {
            // Throws on an empty list or an empty tagname. The exception leaves the constructor
            // and ReadLanguageFile, which then keeps the previous languages.
            if (list.Count > 0 && sTagName != "")
            {
                for (int i = 0; i < list.Count; i++)
                {
                    // Each reference reads its id and the child named by this language's tagname,
                    // so one reference list can serve several languages, each reading its own
                    // child.
                    List.Add(new LanguageReference(list[i], sTagName));
                }
            }
            else
                throw new Exception("Couldn't read language data. The language file seems to be invalid!");
        }

        /// <summary>
        /// Linear scan in which the first of any duplicate ids wins. A missing id gives empty text,
        /// which triggers the english fallback in LanguageCollection.getTextForID.
        /// </summary>
        public string getTextForID(int id)
        {
            for (int i = 0; i < Count; i++) 
            {
                if ((List[i] as LanguageReference).ID == id)
                    return (List[i] as LanguageReference).Value;
            }
            return "";
        }
    }

    /// <summary>
    /// Enthält alle Daten für ein Sprach-Element.
    /// </summary>
    public class LanguageReference
    {
        private int iID;
        private string sValue;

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

        /// <summary>
        /// Defaults to id 0 and empty text.
        /// </summary>
        public LanguageReference()
        {
            iID = 0;
            sValue = "";
        }

        /// <summary>
        /// Both children are required. When id or the tag element is missing, SelectSingleNode
        /// returns null and reading InnerText throws. A non-numeric id makes Convert.ToInt32 throw.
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
