/*
 * Loads the field definitions for a manual activation request from an XML file into a typed
 * collection. ReadFromFile walks every Field element, builds one ManuallyRequestField per element
 * with the collection's current language, copies whichever child values are present and appends
 * it. Callers then look fields up by position or by case-insensitive name. DisplayValue turns each
 * field into its label text, either the literal display name or a language lookup.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.IO;

public class ManuallyRequestField
{
    private string sName;
    private string sDisplayName;
    private string sDefaultValue;
    private int iLanguageID;
    private bool bIsRequired;

    private string sLanguage;

    public ManuallyRequestField()
    {
        this.sName = "";
        this.sDisplayName  = "";
        this.sDefaultValue = "";
        this.iLanguageID = 0;
        this.bIsRequired = false;

        // sLanguage is still null at this point in construction, so this always sets it to an
        // empty string.
        if (sLanguage == null)
            sLanguage = "";
    }

    public ManuallyRequestField(string language)
    {
        this.sName = "";
        this.sDisplayName  = "";
        this.sDefaultValue = "";
        this.iLanguageID = 0;
        this.bIsRequired = false;

        // The field is still unset here, so the given language is always stored, even when it is
        // null.
        if (sLanguage == null || sLanguage == "")
            sLanguage = language;
    }

    public string Name
    {
        set { sName = value; }
        get { return sName; }
    }

    public string DisplayName
    {
        set { sDisplayName = value; }
        get { return sDisplayName; }
    }

    public string DefaultValue
    {
        set { sDefaultValue = value; }
        get { return sDefaultValue; }
    }

    public string Language
    {
        set { sLanguage = value; }
        get { return sLanguage; }
    }

    public int LanguageID
    {
        set { iLanguageID = value; }
        get { return iLanguageID; }
    }

    public bool IsRequired
    {
        set { bIsRequired = value; }
        get { return bIsRequired; }
    }

    public string DisplayValue
    {
        get
        {
            // Order of choice: a non-empty DisplayName wins, then a positive LanguageID looked up
            // in sLanguage, else an empty string; a DisplayName set to null also passes this test
            // and is returned as null.
            if (sDisplayName != "")
                return sDisplayName;
            else if (LanguageID > 0)
            {
                // Reading this property rewrites LanguageID 38 to 481 in the object itself, so
                // later reads of LanguageID return 481.
                if (LanguageID == 38)
                    LanguageID = 481;

                return SelvaLix.Impl.LanguageCollection.getTextForID(sLanguage, LanguageID);
            }
            else
                return "";
        }
    }
}


public class ManuallyRequestFields : System.Collections.CollectionBase
{
    private string sLanguage;

    public ManuallyRequestFields(string filename)
    {
        sLanguage = "";
        ReadFromFile(filename);
    }

    public ManuallyRequestFields(string filename, string language)
    {
        sLanguage = language;
        ReadFromFile(filename);
    }

    public string Language
    {
        set { sLanguage = value; }
        get { return sLanguage; }
    }

    public ManuallyRequestField GetByName(string name)
    {
        // Linear, case-insensitive scan that returns the first match, so an entry with a duplicate
        // name that comes later is never found; a null name throws.
        for (int i = 0; i < Count; i++)
        {
            if (Get(i).Name.ToLower() == name.ToLower())
                return List[i] as ManuallyRequestField;
        }
        return null;
    }

    public ManuallyRequestField Get(int         index)
    {
        // Any index at or past Count gives null; a negative index still reaches the List indexer,
        // which throws.
        if(index < Count) 
            return List[index] as ManuallyRequestField; 
        else
            return null;
    }

    /// <summary>
    /// Appends to the entries already held, so reading the same file twice doubles them; a missing
    /// file throws, and malformed XML throws from Load.
    /// </summary>
    public void ReadFromFile(string filename)
    {
        XmlDocument xmlFields = new XmlDocument();

        if (File.Exists(filename))
        {
            xmlFields.Load(filename);

            XmlNodeList fields = xmlFields.GetElementsByTagName("Field");

            if (fields.Count > 0)
            {
                ManuallyRequestField mrf;

                for (int i = 0; i < fields.Count; i++)
                {
                    // Each field captures the collection's language now; changing Language
                    // afterwards does not reach fields already read.
                    mrf = new ManuallyRequestField(this.sLanguage);

                    if (fields.Item(i).SelectSingleNode("Name") != null)
                        mrf.Name = fields.Item(i).SelectSingleNode("Name").InnerText;

                    if (fields.Item(i).SelectSingleNode("DisplayName") != null)
                        mrf.DisplayName = fields.Item(i).SelectSingleNode("DisplayName").InnerText;

                    if (fields.Item(i).SelectSingleNode("LanguageID") != null)
                        try
                        {
                            // Parsed as base 10; an empty or non-numeric value throws, the
                            // exception is swallowed below, and LanguageID stays 0, so the label
                            // falls back to empty text.
                            mrf.LanguageID  = Convert.ToInt32(fields.Item(i).SelectSingleNode("LanguageID").InnerText, 10);
                        }
                        catch (Exception eConvert)
                            {}

                    if (fields.Item(i).SelectSingleNode("DefaultValue") != null)
                    {
                        mrf.DefaultValue = fields.Item(i).SelectSingleNode("DefaultValue").InnerText;
                    }

                    // Only the text yes, in any case, marks a field as required; any other text,
                    // or a missing element, leaves it optional.
                    if (fields.Item(i).SelectSingleNode("IsRequired") != null)
                        mrf.IsRequired = fields.Item(i).SelectSingleNode("IsRequired").InnerText.ToLower() == "yes";


                    List.Add(mrf);
                }
            }
        }
        else
            throw new Exception("The file " + filename + " doesn't exist!");
    }
}
