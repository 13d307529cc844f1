/*
 * Holds the settings of one licence module of a project and moves them between XML, the debug log
 * and a JSON fragment. readFromNodeList fills the properties from a Module node and rejects a bad
 * ID, a missing name or an out-of-range type with code 3068. Each absent optional element gets its
 * own default, often -1 for not set. addModuleToXML writes the properties back as a Module element
 * and leaves out several not-set values (-1, or -2 for CheckModuleDays), so a later read restores
 * them as not set. logMe and logMeJson only read the properties, and before any read they show the
 * field initialisers.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;

/**
 * Represents an license property (LP) module. 
 */

namespace SelvaLix.service
{
    using PelteLinMySQL.NET;
    using log4net;
    using System.Reflection;


    public class LPModule
    {

        /// <summary>
        /// One logger for the class, named after LPModule through reflection and shared by all
        /// instances; read errors and parse warnings go here with the project name and module ID.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // the collection this module belongs to
        private ProjectXML collection = null;

        // The name of the profile of module
        private String sProfileName = "";
        public String ProfileName {
            get { return sProfileName; }
            set { this.sProfileName = value; }
        }

        // The ID of the module
        private String sModuleID = "";
        /// <summary>
        /// readFromNodeList stores this upper-cased and accepts one to six characters, but the
        /// setter does no check, so code that assigns it directly must keep that rule itself.
        /// </summary>
        public String ModuleID {
            get { return sModuleID; }
            set { this.sModuleID = value; }
        }

        // The name of the module
        private String sModuleName = "";
        public String ModuleName {
            get { return sModuleName; }
            set { this.sModuleName = value; }
        }

        // Modul Type U = User, S = Computer, C = Counter, Y = Yes/No, I = Item, R = Concurrent, A = Usage
        private int iModuleType = 1;
        /// <summary>
        /// readFromNodeList accepts 1 to 8, where 8 is the countdown type that the list above
        /// leaves out; the setter takes any int.
        /// </summary>
        public int ModuleType {
            get { return iModuleType; }
            set { this.iModuleType = value; }
        }
        /// <summary>
        /// Gives the lowercase letter for types 1 to 7 in the order of the list above, so
        /// ModuleType 2 (computer) yields "s", not "c"; any other value, including the countdown
        /// type 8, gives an empty string.
        /// </summary>
        public String ModuleTypeChar
        {
            get
            {
                String sc = "";
                switch (ModuleType)
                {
                    case 1:
                        sc = "u";
                        break;
                    case 2:
                        sc = "s";
                        break;
                    case 3:
                        sc = "c";
                        break;
                    case 4:
                        sc = "y";
                        break;
                    case 5:
                        sc = "i";
                        break;
                    case 6:
                        sc = "r";
                        break;
                    case 7:
                        sc = "a";
                        break;
                }
                return sc;
            }
        }


        // The value of the License Property (licensed users, max computers, max counter-steps, ...)
        private String sValue = "";
        /// <summary>
        /// Kept as raw text and interpreted by ValueAsInt; when the element is missing,
        /// readFromNodeList sets "no" for YesNo modules and "0" for all others.
        /// </summary>
        public String Value {
            get { return sValue; }
            set { this.sValue = value; }
        }

        // Whether the absolute number of licences is required
        private int iAbsoluteLics = -1;
        /// <summary>
        /// After a read: -1 when the XML has no AbsoluteLics element, otherwise 1 or 0 as isStrYes
        /// decides; addModuleToXML skips the element at -1.
        /// </summary>
        public int AbsoluteLics {
            get { return iAbsoluteLics; }
            set { this.iAbsoluteLics = value; }
        }

        // days in 37C3 format
        private int iDays = 0;
        /// <summary>
        /// The field starts at 0, but readFromNodeList sets -1 for a missing element and 0 for text
        /// that is no Int16 number, so after a read -1 and 0 mean different things.
        /// </summary>
        public int Days {
            get { return iDays; }
            set { this.iDays = value; }
        }

        /// <summary>
        /// relative multiplicator for the number of days valid
        /// </summary>
        private int iAbsoluteDays = -1;
        /// <summary>
        /// Same three states as AbsoluteLics: -1 when the element is missing, 1 when isStrYes
        /// accepts its text, else 0.
        /// </summary>
        public int AbsoluteDays {
            get { return iAbsoluteDays; }
            set { this.iAbsoluteDays = value; }
        }

        /// <summary>
        /// the module is valid until this day 
        /// </summary>
        private String sValidUntilDay = "";
        /// <summary>
        /// Plain text taken from the XML, empty when missing; no date parsing is done in this
        /// class.
        /// </summary>
        public String ValidUntilDay {
            get { return sValidUntilDay; }
            set { this.sValidUntilDay = value; }
        }

        // determines whether the main product is a demo version
        private bool bDemoversion = false;
        public bool Demoversion {
            get { return bDemoversion; }
            set { this.bDemoversion = value; }
        }

        /// <summary>
        /// the activation key needed for activation the module
        /// </summary>
        private String sActivationKey = "";
        public String ActivationKey {
            get { return sActivationKey; }
            set { this.sActivationKey = value; }
        }

        // Whether to activate immediately without user interaction
        private bool bLoadAsDefault = false;
        public bool LoadAsDefault {
            get { return bLoadAsDefault; }
            set { this.bLoadAsDefault = value; }
        }

        // Whether the license is deactivatable
        private bool bAllowDeactivate = true;
        /// <summary>
        /// True both as the field default and when the XML lacks the element.
        /// </summary>
        public bool AllowDeactivate {
            get { return bAllowDeactivate; }
            set { this.bAllowDeactivate = value; }
        }

        //returns the TagValue of the module
        private String sTagValueModule = "";
        public String TagValueModule {
            get { return sTagValueModule; }
            set { this.sTagValueModule = value; }
        }

        // -1 = not set (MasterSetting counts), 0 = web activation possible, 1 = web activation required, 2 = web activation done, 3 = web activation erronous
        private int iWebActivation = -1;
        /// <summary>
        /// After a read this is -1 only when the element is missing; any present element ends up as
        /// a value from 0 to 3.
        /// </summary>
        public int WebActivation {
            get { return iWebActivation; }
            set { this.iWebActivation = value; }
        }

        // -1 = not set (MasterSetting counts), 0 = no force online check, 1 = force online check always after activation
        private int iForceOnlineCheck = -1;
        /// <summary>
        /// Like LocalReuse and IsSerial, the reader sets -1 for a missing element and otherwise 1
        /// or 0 as isStrYes decides, so no other number is ever stored by a read.
        /// </summary>
        public int ForceOnlineCheck {
            get { return iForceOnlineCheck; }
            set { this.iForceOnlineCheck = value; }
        }

        // -1 = not set (default is 0), 0 = no local reuse, each activation requires online check, 1 = local reuse for module active
        private int iLocalReuse = -1;
        public int LocalReuse {
            get { return iLocalReuse; }
            set { this.iLocalReuse = value; }
        }

        // -1 = not set (default is 0), 0 = no serial module, 1 = serial module (only one application can use this license at a time)
        private int iIsSerial = -1;
        public int IsSerial {
            get { return iIsSerial; }
            set { this.iIsSerial = value; }
        }

        // 0 = no automatic working of the license, 1 = typical working of easygo
        private int iEasyGoWorkflow = 1;
        /// <summary>
        /// The reader falls back to 1, the same as the field default, both for a missing element
        /// and for text that is no Int16 number.
        /// </summary>
        public int EasyGoWorkflow {
            get { return iEasyGoWorkflow; }
            set { this.iEasyGoWorkflow = value; }
        }

        /// <summary>
        /// the copy protection switch on key needed for activation the module
        /// </summary>
        private String sCopyProtectionSwitchOnKey = "";
        /// <summary>
        /// Copied as raw text and empty when missing; it is passed to addSimpleXMLElement even when
        /// empty, as is the switch-off key.
        /// </summary>
        public String CopyProtectionSwitchOnKey {
            get { return sCopyProtectionSwitchOnKey; }
            set { this.sCopyProtectionSwitchOnKey = value; }
        }

        /// <summary>
        /// the copy protection switch on key needed for deactivation the module
        /// </summary>
        private String sCopyProtectionSwitchOffKey = "";
        public String CopyProtectionSwitchOffKey {
            get { return sCopyProtectionSwitchOffKey; }
            set { this.sCopyProtectionSwitchOffKey = value; }
        }

        //" -1 = not set, 0 = deactivated, 1 = activated, 2 = switched Off, 3 = update only
        private int iActivationStateAfterCPon = -1;
        /// <summary>
        /// The reader keeps any Int16 without a range check and gives -1 for a missing or
        /// unreadable element; addModuleToXML always writes it, -1 included.
        /// </summary>
        public int ActivationStateAfterCPon {
            get { return iActivationStateAfterCPon; }
            set { this.iActivationStateAfterCPon = value; }
        }

        //" 0 or undefined = no module verification, 1 = module verification ON, 2 = module verification frozen, 3 = module deactivated
        private int iModuleVerification = 0;
        /// <summary>
        /// The reader keeps this within 0 to 3 and maps any number outside that range to 0.
        /// </summary>
        public int ModuleVerification {
            get { return iModuleVerification; }
            set { this.iModuleVerification = value; }
        }

        /// <summary>
        /// Read with strToIntDef and default 0, so a missing element and a non-numeric one both
        /// give 0.
        /// </summary>
        private int iSubGraceDays = 0;
        public int SubGraceDays
        {
            get { return iSubGraceDays; }
            set { this.iSubGraceDays = value; }
        }

        // String of the EndModuleVerification
        private String sEndModuleVerificationString = "";
        /// <summary>
        /// Raw text of the EndModuleVerification element, empty when missing, and written back
        /// under that element name rather than the property name.
        /// </summary>
        public String EndModuleVerificationString {
            get { return sEndModuleVerificationString; }
            set { this.sEndModuleVerificationString = value; }
        }

        // true if the module is configured for an ALG
        private bool bIsConfiguredForALG = false;
        public bool IsConfiguredForALG {
            get { return bIsConfiguredForALG; }
            set { this.bIsConfiguredForALG = value; }
        }

        // -2 = not set from XML, -1 = from XML check for module only, 0 = do not check module
        private int iCheckModuleDays = -2;
        /// <summary>
        /// -2 marks a missing element and keeps it out of the written XML, while a present element
        /// that strToIntDef cannot parse becomes 0.
        /// </summary>
        public int CheckModuleDays {
            get { return iCheckModuleDays; }
            set { this.iCheckModuleDays = value; }
        }

        /// <summary>
        /// Turns Value into a number: null or empty gives 0, and any strToIntDef result other than
        /// the marker -999 is returned as is, so "25" gives 25. Otherwise the result is 1 when
        /// isStrYes accepts the text and 0 when it does not. Because -999 is the marker, a Value of
        /// "-999" also takes the text branch.
        /// </summary>
        public int ValueAsInt
        {
            get
            {
                int iResult = 0;
                if (!String.IsNullOrEmpty(Value))
                {
                    int iTest = SWUtil.strToIntDef(Value, -999);
                    if (iTest != -999)
                    {
                        iResult = iTest;
                    }
                    else
                    {
                        if (SWUtil.isStrYes(Value)) {
                            iResult = 1;
                        }
                    }
                }
                return iResult;
            }
        }

        #region only reading
        private int iidPModule = 0;
        public int idPModule {
            get { return iidPModule; }
            set { this.iidPModule = value; }
        }
        #endregion

        /// <summary>
        /// default constructor
        /// </summary>
        public LPModule() 
        {
        }
                
        //constructor for initializing with collection
        public LPModule(ProjectXML coll) {
            // The only place collection is assigned; with the parameterless constructor it stays
            // null.
            collection = coll;
        }

        // reading a Module from XML-Node
        public int readFromNodeList(XmlNode item, String projectname)
        {
            int result = 0;
            // Copy of the ID for log messages; it stays empty when the failure comes before the ID
            // is read.
            String smodid = "";
            try
            {
                XmlNode iitem = item.SelectSingleNode("ModuleNumber");
                // ModuleNumber wins when both elements exist; ModuleID is the name addModuleToXML
                // writes.
                if (iitem == null) iitem = item.SelectSingleNode("ModuleID");
                if (iitem != null)
                {
                    ModuleID = iitem.InnerText.ToUpper();
                    smodid = ModuleID;
                    // Accepts one to six characters after upper-casing, so "ab12" is stored as
                    // "AB12" and passes, while seven characters fail; the info message is filed
                    // under 3074 while the method returns 3068.
                    if ((ModuleID.Length == 0) || (ModuleID.Length > 6)) 
                    {
                        result = 3068;
                        // INFOMESSAGE : "Invalid ModuleID {0}: It should be exactly 6 chartacters"
                        ASConfiguration.addProjectInfoMessage(projectname, 3074, String.Format("Invalid ModuleID {0}: It should be exactly 6 chartacters", ModuleID), 4513, ModuleID, "", "");
                        throw new System.Exception("Error reading module of projectXML: ModuleID is not valid!");
                     }
                }
                else
                {
                    // A node with neither ID element fails the same way and is reported with an
                    // empty ID.
                    result = 3068;
                    // INFOMESSAGE : "Invalid ModuleID {0}: It should be exactly 6 chartacters"
                    ASConfiguration.addProjectInfoMessage(projectname, 3074, String.Format("Invalid ModuleID {0}: It should be exactly 6 chartacters", String.Empty), 4513, String.Empty, "", "");
                    throw new System.Exception("Error reading module of projectXML: no ModuleID");
                }
                
                iitem = item.SelectSingleNode("ModuleName");
                if (iitem != null)
                {
                    ModuleName = iitem.InnerText;
                }
                else
                {
                    // Only a missing ModuleName element fails; an empty one passes with an empty
                    // name.
                    result = 3068;
                    // INFOMESSAGE : "In Module {1} the field {0} is not set"
                    ASConfiguration.addProjectInfoMessage(projectname, 3068, String.Format("In Module {1} the field {0} is not set", "ModuleName", ModuleID), 4518, ModuleID, "ModuleName", "");
                    throw new System.Exception("Error reading module of projectXML: no ModuleName");
                }

                iitem = item.SelectSingleNode("ModuleType");
                if (iitem != null)
                {
                    // Numeric text goes through strToIntDef with 8 as fallback, and the range
                    // check below decides, so "9" or "0" fail with 3068.
                    if (SWUtil.isStringAnInteger(iitem.InnerText))
                    {
                        ModuleType = SWUtil.strToIntDef(iitem.InnerText, 8); //8 is countdown module
                    }
                    else
                    {
                        // Names are compared case-insensitively and letters upper-cased, so
                        // "usage", "USAGE", "a" and "A" all give 7; unknown text falls back to 1
                        // (user) instead of failing.
                        if (iitem.InnerText.ToLower() == "User".ToLower() || iitem.InnerText.ToUpper() == "U") ModuleType = 1;
                        else if (iitem.InnerText.ToLower() == "Computer".ToLower() || iitem.InnerText.ToUpper() == "S") ModuleType = 2;   //Computer has the code S because "s" and "c" are near to each other
                        else if (iitem.InnerText.ToLower() == "Counter".ToLower() || iitem.InnerText.ToUpper() == "C") ModuleType = 3;
                        else if (iitem.InnerText.ToLower() == "YesNo".ToLower() || iitem.InnerText.ToUpper() == "Y") ModuleType = 4;
                        else if (iitem.InnerText.ToLower() == "Item".ToLower() || iitem.InnerText.ToUpper() == "I") ModuleType = 5;
                        else if (iitem.InnerText.ToLower() == "Concurrent".ToLower() || iitem.InnerText.ToUpper() == "R") ModuleType = 6;
                        else if (iitem.InnerText.ToLower() == "Usage".ToLower() || iitem.InnerText.ToUpper() == "A") ModuleType = 7;
                        else if (iitem.InnerText.ToLower() == "Countdown".ToLower() || iitem.InnerText.ToUpper() == "D") ModuleType = 8;
                        else
                        {
                            ModuleType = 1;
                        }
                    }


                }
                else
                {
                    ModuleType = 1;
                }
                // Only numeric text can land outside 1 to 8 here, because the word mapping and
                // both defaults give values inside that range.
                if ((ModuleType < 1) || (ModuleType > 8))
                {
                    result = 3068;
                    // INFOMESSAGE : "In Module {0} the ModuleType is out of range"
                    ASConfiguration.addProjectInfoMessage(projectname, 3068, String.Format("In Module {0} the ModuleType is out of range", ModuleID), 4519, ModuleID, "", "");
                    throw new System.Exception("Error reading module of projectXML: ModuleType out of range");
                }

                iitem = item.SelectSingleNode("AllowDeactivate");
                if (iitem != null)
                {
                    // Any text that isStrNo does not accept leaves deactivation allowed; only a
                    // recognised no turns it off.
                    AllowDeactivate = !SWUtil.isStrNo(iitem.InnerText);
                }
                else
                {
                    AllowDeactivate = true;
                }


                iitem = item.SelectSingleNode("WebActivation");
                if (iitem != null)
                {
                    string s = iitem.InnerText;
                    // Numbers outside 0 to 3 become 0, so "7" gives 0 (web activation possible).
                    if (SWUtil.isStringAnInteger(s))
                    {
                        WebActivation = SWUtil.strToIntDef(s, 0);
                        if ((WebActivation < 0) || (WebActivation > 3))
                        {
                            WebActivation = 0;
                        }
                    }
                    else
                    {
                        // Words are matched lower-cased: "required", "done" and "erroneous" give 1
                        // to 3, and anything else, "possible" included, gives 0.
                        switch (s.ToLower())
                        {
                            case "required":
                                WebActivation = 1;
                                break;
                            case "done":
                                WebActivation = 2;
                                break;
                            case "erroneous":
                                WebActivation = 3;
                                break;
                            default:
                                WebActivation = 0;
                                break;
                        }
                    }
                }
                else
                {
                    // -1 only for a missing element, which addModuleToXML then leaves out again.
                    WebActivation = -1;
                }

                iitem = item.SelectSingleNode("TagValueModule");
                if (iitem != null)
                {
                    TagValueModule = iitem.InnerText;
                }
                else
                {
                    TagValueModule = "";
                }



                // Every earlier path that sets result also throws, so this block runs for each
                // node that got this far.
                if (result == 0)
                {
                    iitem = item.SelectSingleNode("Value");
                    if (iitem != null)
                    {
                        Value = iitem.InnerText;
                    }
                    else
                    {
                        // The default depends on the type read above, so ModuleType must be set
                        // before this point: YesNo modules get "no" and all others "0".
                        if (ModuleType == 4)
                        {
                            Value = "no";
                        }
                        else
                        {
                            Value = "0";
                        }
                    }

                    iitem = item.SelectSingleNode("AbsoluteLics");
                    if (iitem != null)
                    {
                        if (SWUtil.isStrYes(iitem.InnerText))
                        {
                            AbsoluteLics = 1;
                        }
                        else
                        {
                            AbsoluteLics = 0;
                        }
                    }
                    else
                    {
                        AbsoluteLics = -1;
                    }

                    iitem = item.SelectSingleNode("Days");
                    if (iitem != null)
                    {
                        try
                        {
                            // Convert.ToInt16 throws on empty text, non-digits and values outside
                            // -32768 to 32767, such as "40000", and each of these falls back to 0
                            // with a warning.
                            Days = Convert.ToInt16(iitem.InnerText);
                        }
                        catch
                        {
                            Days = 0;
                            log.Warn("Project " + projectname + " - Module " + smodid + ": Days '" + iitem.InnerText + "' is no number. Using 0...");
                        }
                    }
                    else
                    {
                        // A missing element gives -1, which stays distinct from the 0 given to an
                        // unreadable one.
                        Days = -1;
                    }

                    iitem = item.SelectSingleNode("AbsoluteDays");
                    if (iitem != null)
                    {
                        if (SWUtil.isStrYes(iitem.InnerText))
                        {
                            AbsoluteDays = 1;
                        }
                        else
                        {
                            AbsoluteDays = 0;
                        }
                    }
                    else
                    {
                        AbsoluteDays = -1;
                    }

                    iitem = item.SelectSingleNode("ValidUntilDay");
                    if (iitem != null)
                    {
                        ValidUntilDay = iitem.InnerText;
                    }
                    else
                    {
                        ValidUntilDay = "";
                    }

                    iitem = item.SelectSingleNode("Demoversion");
                    // Two spellings are accepted; the lower-case v is tried first and is also the
                    // one addModuleToXML writes.
                    if (iitem == null) iitem = item.SelectSingleNode("DemoVersion");
                    if (iitem != null)
                    {
                        Demoversion = SWUtil.isStrYes(iitem.InnerText);
                    }
                    else
                    {
                        Demoversion = false;
                    }

                    iitem = item.SelectSingleNode("LoadAsDefault");
                    if (iitem != null)
                    {
                        LoadAsDefault = SWUtil.isStrYes(iitem.InnerText);
                    }
                    else
                    {
                        LoadAsDefault = false;
                    }

                    iitem = item.SelectSingleNode("ForceOnlineCheck");
                    if (iitem != null)
                    {
                        if (SWUtil.isStrYes(iitem.InnerText))
                        {
                            ForceOnlineCheck = 1;
                        }
                        else
                        {
                            ForceOnlineCheck = 0;
                        }
                    }
                    else
                    {
                        ForceOnlineCheck = -1;
                    }

                    iitem = item.SelectSingleNode("LocalReuse");
                    if (iitem != null)
                    {
                        if (SWUtil.isStrYes(iitem.InnerText))
                        {
                            LocalReuse = 1;
                        }
                        else
                        {
                            LocalReuse = 0;
                        }
                    }
                    else
                    {
                        LocalReuse = -1;
                    }

                    iitem = item.SelectSingleNode("IsSerial");
                    if (iitem != null)
                    {
                        if (SWUtil.isStrYes(iitem.InnerText))
                        {
                            IsSerial = 1;
                        }
                        else
                        {
                            IsSerial = 0;
                        }
                    }
                    else
                    {
                        IsSerial = -1;
                    }

                    iitem = item.SelectSingleNode("EasyGoWorkflow");
                    if (iitem != null)
                    {
                        try
                        {
                            EasyGoWorkflow = Convert.ToInt16(iitem.InnerText);
                        }
                        catch
                        {
                            EasyGoWorkflow = 1;
                            log.Warn("Project " + projectname + " - Module " + smodid + ": EasyGoWorkflow '" + iitem.InnerText + "' is no number. Using 1...");
                        }
                    }
                    else
                    {
                        EasyGoWorkflow = 1;
                    }

                    iitem = item.SelectSingleNode("CopyProtectionSwitchOnKey");
                    if (iitem != null)
                    {
                         CopyProtectionSwitchOnKey = iitem.InnerText;
                    }
                    else
                    {
                        CopyProtectionSwitchOnKey = "";
                    }

                    iitem = item.SelectSingleNode("CopyProtectionSwitchOffKey");
                    if (iitem != null)
                    {
                        CopyProtectionSwitchOffKey = iitem.InnerText;
                    }
                    else
                    {
                        CopyProtectionSwitchOffKey = "";
                    }

                    iitem = item.SelectSingleNode("ActivationStateAfterCPon");
                    if (iitem != null)
                    {
                        try
                        {
                            // Unreadable text gives -1, the same as a missing element, and the
                            // warning reports that -1.
                            ActivationStateAfterCPon = Convert.ToInt16(iitem.InnerText);
                        }
                        catch
                        {
                            ActivationStateAfterCPon = -1;
                            log.Warn("Project " + projectname + " - Module " + smodid + ": ActivationStateAfterCPon '" + iitem.InnerText + "' is no number. Using " + ActivationStateAfterCPon.ToString() + "...");
                        }
                    }
                    else
                    {
                        ActivationStateAfterCPon = -1;
                    }

                    iitem = item.SelectSingleNode("ModuleVerification");
                    if (iitem != null)
                    {
                        try
                        {
                            // A number outside 0 to 3 becomes 0.
                            ModuleVerification = Convert.ToInt16(iitem.InnerText);
                            if (ModuleVerification < 0 || ModuleVerification > 3)
                            {
                                ModuleVerification = 0;
                            }
                        }
                        catch
                        {
                            // Non-numeric text is trimmed, lower-cased and matched against on,
                            // frozen and deactivated, giving 1, 2 or 3; any other word leaves 0.
                            ModuleVerification = 0;
                            if (iitem.InnerText.Trim().ToLower() == "on")
                            {
                                ModuleVerification = 1;
                            }
                            if (iitem.InnerText.Trim().ToLower() == "frozen")
                            {
                                ModuleVerification = 2;
                            }
                            if (iitem.InnerText.Trim().ToLower() == "deactivated")
                            {
                                ModuleVerification = 3;
                            }
                        }
                    }
                    else
                    {
                        ModuleVerification = 0;
                    }

                    iitem = item.SelectSingleNode("EndModuleVerification");
                    if (iitem != null)
                    {
                         EndModuleVerificationString = iitem.InnerText;
                    }
                    else
                    {
                         EndModuleVerificationString = "";
                    }

                    iitem = item.SelectSingleNode("CheckModuleDays");
                    if (iitem != null)
                    {
                        // strToIntDef falls back to 0, so unreadable text turns the module check
                        // off instead of leaving it at -2.
                        CheckModuleDays = SWUtil.strToIntDef(iitem.InnerText, 0);
                    }
                    else
                    {
                        CheckModuleDays = -2;
                    }

                    iitem = item.SelectSingleNode("SubGraceDays");
                    if (iitem != null)
                    {
                        SubGraceDays = SWUtil.strToIntDef(iitem.InnerText, 0);
                    }
                    else
                    {
                        SubGraceDays = 0;
                    }
                }
            }
            catch (System.Exception oexp) {
                // smodid is empty here when the ID itself was missing, and the exception goes to
                // the log, not to the caller.
                log.Error("Project " + projectname + ": Reading module " + smodid + " failed", oexp);
                // Keeps a validation code set before the throw, so only unexpected errors get
                // 3002.
                if (result == 0) result = 3002;
            }
            
            return result;
        }

        // - adding me as module to a parent module node
        public void addModuleToXML(XmlNode modulesnode, XmlDocument xmldoc)
        {
            try
            {
                // The element is created in xmldoc, which must own modulesnode for the final
                // AppendChild to succeed.
                XmlElement lpmodule = xmldoc.CreateElement("Module");

                LPUtils.addSimpleXMLElement("ModuleID", ModuleID, lpmodule, xmldoc);
                LPUtils.addSimpleXMLElement("ModuleName", ModuleName, lpmodule, xmldoc);
                LPUtils.addSimpleXMLElement("ModuleType", Convert.ToString(ModuleType), lpmodule, xmldoc);
                // Booleans are written via Convert.ToString, so they appear as "True" or "False".
                // Three-state ints are written as 0 or 1, and left out when -1 (not set), as the
                // reader takes only a missing element as not set. When reread, the booleans and
                // the three-state fields pass through isStrYes, and WebActivation is parsed as a
                // number again.
                LPUtils.addSimpleXMLElement("AllowDeactivate", Convert.ToString(AllowDeactivate), lpmodule, xmldoc);
                if (WebActivation != -1) LPUtils.addSimpleXMLElement("WebActivation", Convert.ToString(WebActivation), lpmodule, xmldoc);
                LPUtils.addSimpleXMLElement("TagValueModule", TagValueModule, lpmodule, xmldoc);

                LPUtils.addSimpleXMLElement("Value", Value, lpmodule, xmldoc);
                if (AbsoluteLics != -1) LPUtils.addSimpleXMLElement("AbsoluteLics", Convert.ToString(AbsoluteLics), lpmodule, xmldoc);
                // Days is always written, so a not-set -1 goes out as "-1" and Convert.ToInt16
                // reads it back as -1.
                LPUtils.addSimpleXMLElement("Days", Convert.ToString(Days), lpmodule, xmldoc);
                if (AbsoluteDays != -1) LPUtils.addSimpleXMLElement("AbsoluteDays", Convert.ToString(AbsoluteDays), lpmodule, xmldoc);
                LPUtils.addSimpleXMLElement("ValidUntilDay", ValidUntilDay, lpmodule, xmldoc);
                LPUtils.addSimpleXMLElement("Demoversion", Convert.ToString(Demoversion), lpmodule, xmldoc);
                LPUtils.addSimpleXMLElement("LoadAsDefault", Convert.ToString(LoadAsDefault), lpmodule, xmldoc);

                // master settings
                if (ForceOnlineCheck != -1) LPUtils.addSimpleXMLElement("ForceOnlineCheck", Convert.ToString(ForceOnlineCheck), lpmodule, xmldoc);
                if (LocalReuse != -1) LPUtils.addSimpleXMLElement("LocalReuse", Convert.ToString(LocalReuse), lpmodule, xmldoc);
                if (IsSerial != -1) LPUtils.addSimpleXMLElement("IsSerial", Convert.ToString(IsSerial), lpmodule, xmldoc);
                LPUtils.addSimpleXMLElement("EasyGoWorkflow", Convert.ToString(EasyGoWorkflow), lpmodule, xmldoc);

                LPUtils.addSimpleXMLElement("CopyProtectionSwitchOnKey", CopyProtectionSwitchOnKey, lpmodule, xmldoc);
                LPUtils.addSimpleXMLElement("CopyProtectionSwitchOffKey", CopyProtectionSwitchOffKey, lpmodule, xmldoc);

                LPUtils.addSimpleXMLElement("ActivationStateAfterCPon", Convert.ToString(ActivationStateAfterCPon), lpmodule, xmldoc);

                LPUtils.addSimpleXMLElement("ModuleVerification", Convert.ToString(ModuleVerification), lpmodule, xmldoc);
                LPUtils.addSimpleXMLElement("EndModuleVerification", EndModuleVerificationString, lpmodule, xmldoc);
                // -2 means not set and is left out, so a reread gives -2 again; 0 and -1 are
                // written.
                if (CheckModuleDays != -2) LPUtils.addSimpleXMLElement("CheckModuleDays", Convert.ToString(CheckModuleDays), lpmodule, xmldoc);
                LPUtils.addSimpleXMLElement("SubGraceDays", Convert.ToString(SubGraceDays), lpmodule, xmldoc);

                // Appended only after all children exist, so a failure part-way leaves modulesnode
                // unchanged.
                modulesnode.AppendChild(lpmodule);

            }
            catch (System.Exception oexp)
            {
                log.Error("Error building module as XML!", oexp);
            }
        }
        
        //checks all items' values
        private int checkData()
        {
            int result = 0;
            
            return result;
        }

        

        //logging
        //debug helper
        public void logMe(int idx)
        {
        }

        /// <summary>
        /// Writes the module's fields at Debug level, one per line with names padded to one column,
        /// under a header that names the module, the projectXML text and the project; the
        /// properties are only read.
        /// </summary>
        public void logMe(String projectXML, String projectname)
        {
            log.Debug(String.Format("****** ModuleID {0} in {1} of Project {2}:", ModuleID, projectXML, projectname));
            log.Debug(String.Format("ModuleName                  = {0}", ModuleName));
            log.Debug(String.Format("ModuleType                  = {0}", ModuleType));
            log.Debug(String.Format("Value                       = {0}", Value));
            log.Debug(String.Format("Days                        = {0}", Days));
            log.Debug(String.Format("ValidUntilDay               = {0}", ValidUntilDay));
            log.Debug(String.Format("LoadAsDefault               = {0}", LoadAsDefault));
            log.Debug(String.Format("WebActivation               = {0}", WebActivation));
            log.Debug(String.Format("TagValueModule              = {0}", TagValueModule));
            log.Debug(String.Format("IsSerial                    = {0}", IsSerial));
            log.Debug(String.Format("ActivationStateAfterCPon    = {0}", ActivationStateAfterCPon));
            log.Debug(String.Format("EasyGoWorkflow              = {0}", EasyGoWorkflow));
            log.Debug(String.Format("AllowDeactivate             = {0}", AllowDeactivate));
            log.Debug(String.Format("AbsoluteLics                = {0}", AbsoluteLics));
            log.Debug(String.Format("AbsoluteDays                = {0}", AbsoluteDays));
            log.Debug(String.Format("Demoversion                 = {0}", Demoversion));
            log.Debug(String.Format("ForceOnlineCheck            = {0}", ForceOnlineCheck));
            log.Debug(String.Format("ModuleVerification          = {0}", ModuleVerification));
            log.Debug(String.Format("EndModuleVerificationString = {0}", EndModuleVerificationString));
            log.Debug(String.Format("SubGraceDays                = {0}", SubGraceDays));
            log.Debug(String.Format("LocalReuse                  = {0}", LocalReuse));
            log.Debug(String.Format("CopyProtectionSwitchOnKey   = {0}", CopyProtectionSwitchOnKey));
            log.Debug(String.Format("CopyProtectionSwitchOffKey  = {0}", CopyProtectionSwitchOffKey));
        }
        /// <summary>
        /// Appends the fields as "name": "value" pairs joined by ", ", with no comma after the last
        /// pair and no braces, so the caller must wrap the output in an object. Every value is
        /// quoted, numbers and booleans too, giving for example "ModuleType": "3" and
        /// "LoadAsDefault": "False".
        /// </summary>
        public void logMeJson(StringBuilder json)
        {
            json.Append(String.Format("\"ModuleID\": \"{0}\", ", ModuleID));
            json.Append(String.Format("\"ModuleName\": \"{0}\", ", ModuleName));
            json.Append(String.Format("\"ModuleType\": \"{0}\", ", ModuleType));
            json.Append(String.Format("\"Value\": \"{0}\", ", Value));
            json.Append(String.Format("\"Days\": \"{0}\", ", Days));
            json.Append(String.Format("\"ValidUntilDay\": \"{0}\", ", ValidUntilDay));
            json.Append(String.Format("\"LoadAsDefault\": \"{0}\", ", LoadAsDefault));
            json.Append(String.Format("\"WebActivation\": \"{0}\", ", WebActivation));
            json.Append(String.Format("\"TagValueModule\": \"{0}\", ", TagValueModule));
            json.Append(String.Format("\"IsSerial\": \"{0}\", ", IsSerial));
            json.Append(String.Format("\"ActivationStateAfterCPon\": \"{0}\", ", ActivationStateAfterCPon));
            json.Append(String.Format("\"EasyGoWorkflow\": \"{0}\", ", EasyGoWorkflow));
            json.Append(String.Format("\"AllowDeactivate\": \"{0}\", ", AllowDeactivate));
            json.Append(String.Format("\"AbsoluteLics\": \"{0}\", ", AbsoluteLics));
            json.Append(String.Format("\"AbsoluteDays\": \"{0}\", ", AbsoluteDays));
            json.Append(String.Format("\"Demoversion\": \"{0}\", ", Demoversion));
            json.Append(String.Format("\"ForceOnlineCheck\": \"{0}\", ", ForceOnlineCheck));
            json.Append(String.Format("\"ModuleVerification\": \"{0}\", ", ModuleVerification));
            json.Append(String.Format("\"EndModuleVerificationString\": \"{0}\", ", EndModuleVerificationString));
            json.Append(String.Format("\"SubGraceDays\": \"{0}\", ", SubGraceDays));
            json.Append(String.Format("\"LocalReuse\": \"{0}\", ", LocalReuse));
            json.Append(String.Format("\"CopyProtectionSwitchOnKey\": \"{0}\", ", CopyProtectionSwitchOnKey));
            json.Append(String.Format("\"CopyProtectionSwitchOffKey\": \"{0}\" ", CopyProtectionSwitchOffKey));
        }

    }
}
