/*
 * Loads a list of manual-activation field definitions from an XML file. Each "Field" element
 * becomes one ManuallyActivationField with optional Name, DisplayName, LanguageID, DefaultValue
 * and IsRequired children. The collection's language is handed to every field so DisplayValue can
 * look up localized text. Callers can then fetch a field by position or by name.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using log4net;

public class ManuallyActivationField
{
    private string sName;
    private string sDisplayName;
    private string sDefaultValue;
    private int iLanguageID;
    private bool bIsRequired;

    string sLanguage;

    public ManuallyActivationField()
    {
        this.sName = "";
        this.sDisplayName = "";
        this.sDefaultValue = "";
        this.iLanguageID = 0;
        this.bIsRequired = false;

        if (sLanguage == null)
            sLanguage = "";
    }

    public ManuallyActivationField(string language)
    {
        this.sName = "";
        this.sDisplayName = "";
        this.sDefaultValue = "";
        this.iLanguageID = 0;
        this.bIsRequired = false;

        // A new instance's sLanguage is always null here, so the given language is always taken.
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
            // A non-empty DisplayName wins. Otherwise a positive LanguageID is looked up in
            // sLanguage. Otherwise the result is "".
            if (sDisplayName != "")
                return sDisplayName;
            else if (LanguageID > 0)
                return SelvaLix.Impl.LanguageCollection.getTextForID(sLanguage, LanguageID);
            else
                return "";
        }
    }
}

public class ManuallyActivationFields : System.Collections.CollectionBase
{
    private string sLanguage;

    public ManuallyActivationFields(string filename)
    {
        sLanguage = "";
        ReadFromFile(filename);
    }

    public ManuallyActivationFields(string filename, string language)
    {
        sLanguage = language;
        ReadFromFile(filename);
    }

    public string Language
    {
        set { sLanguage = value; }
        get { return sLanguage; }
    }

    public ManuallyActivationField Get(string name)
    {
        for (int i = 0; i < Count; i++)
        {
            // Linear scan in file order, so with duplicate names the first field is returned. An
            // unknown name gives null.
            if (Get(i).Name == name)
                return List[i] as ManuallyActivationField;
        }
        return null;
    }

    public ManuallyActivationField Get(int index)
    {
        // An index at or past Count gives null rather than an exception.
        if (index < Count)
            return List[index] as ManuallyActivationField;
        else
            return null;
    }

    /// <summary>
    /// Fields are appended, never cleared, so calling this again on the same collection adds a
    /// second copy of every field. A file without "Field" elements adds nothing.
    /// </summary>
    public void ReadFromFile(string filename)
    {
        System.Xml.XmlDocument xmlFields = new System.Xml.XmlDocument();

        if (System.IO.File.Exists(filename))
        {
            xmlFields.Load(filename);

            System.Xml.XmlNodeList fields = xmlFields.GetElementsByTagName("Field");

            if (fields.Count > 0)
            {
                ManuallyActivationField maf;

                for (int i = 0; i < fields.Count; i++)
                {
                    maf = new ManuallyActivationField(this.sLanguage);

                    if (fields.Item(i).SelectSingleNode("Name") != null)
                        maf.Name = fields.Item(i).SelectSingleNode("Name").InnerText;

                    if (fields.Item(i).SelectSingleNode("DisplayName") != null)
                        maf.DisplayName = fields.Item(i).SelectSingleNode("DisplayName").InnerText;

                    // A LanguageID that does not parse as a base-10 integer is skipped, leaving 0,
                    // and DisplayValue then falls back to "".
                    if (fields.Item(i).SelectSingleNode("LanguageID") != null)
                        try
                        {
                            maf.LanguageID = Convert.ToInt32(fields.Item(i).SelectSingleNode("LanguageID").InnerText, 10);
                        }
                        catch (Exception eConvert)
                        { }

                    if (fields.Item(i).SelectSingleNode("DefaultValue") != null)
                        maf.DefaultValue = fields.Item(i).SelectSingleNode("DefaultValue").InnerText;

                    // Only "yes" in any letter case marks the field required. Any other text
                    // leaves it false.
                    if (fields.Item(i).SelectSingleNode("IsRequired") != null)
                        maf.IsRequired = fields.Item(i).SelectSingleNode("IsRequired").InnerText.ToLower() == "yes";


                    List.Add(maf);
                }
            }
        }
        else
            throw new Exception("The file " + filename + " doesn't exist!");
    }
}
