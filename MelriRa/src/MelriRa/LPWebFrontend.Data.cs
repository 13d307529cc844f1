// Written for this build from its callers (the first commit uses these LPWebFrontend members but does not hold
// them): the value/display mappings of grid fields, the field lists and queries of the key grids, the image-column
// lists and the tab style.
using System;
using System.Collections.Generic;
using MKDataManipulation;
using MKWeb;
using MySql.Data.MySqlClient;
using SelvaLix.Impl;
using SelvaLix.service;

namespace MelriRa
{
    /// <summary>
    /// The value/display mapping of the grid fields the pages translate.
    /// </summary>
    public class DataManipulationFields
    {
        /// <summary>
        /// Each instance creates these fields once, and the constructor fills their value lists.
        /// DateTime, CreatedBy, ModifiedBy and CallerType get no entries.
        /// </summary>
        public ManipulationField DateTime { get; } = new ManipulationField("Created", "Date");
        public ManipulationField CreatedBy { get; } = new ManipulationField("CreatedBy", "Created by");
        public ManipulationField ModifiedBy { get; } = new ManipulationField("ModifiedBy", "Modified by");
        public ManipulationField IsLocked { get; } = new ManipulationField("IsLocked", "Locked");
        public ManipulationField KeyType { get; } = new ManipulationField("Keytype", "Key type");
        public ManipulationField ModuleType { get; } = new ManipulationField("ModuleType", "Module type");
        public ManipulationField RequestResult { get; } = new ManipulationField("Result", "Result");
        public ManipulationField RequestType { get; } = new ManipulationField("Requesttype", "Request type");
        public ManipulationField CallerType { get; } = new ManipulationField("CallerType", "Caller type");
        public ManipulationField Projectname { get; } = new ManipulationField("Projectname", "Project");

        public DataManipulationFields(string language)
        {
            // The alternate values "False" and "True" are the boolean spellings of 0 and 1, so
            // both forms reach the same display text.
            Add(IsLocked, "0", LanguageCollection.getTextForID(language, 534), "False");
            Add(IsLocked, "1", LanguageCollection.getTextForID(language, 533), "True");
            Add(KeyType, "1", LanguageCollection.getTextForID(language, 7403));
            Add(KeyType, "2", LanguageCollection.getTextForID(language, 7404));
            // tblPModule.ModuleType and the character a licence file stores for it (LPModule.ModuleTypeChar, upper case).
            string[] moduleTypes = { "User", "Computer", "Counter", "Yes/No", "Item", "Concurrent", "Usage", "Countdown" };
            // Module type values start at 1, so index i becomes value i+1: "Counter" at index 2
            // becomes "3". The alternate value is the upper-cased ModuleTypeChar of an LPModule
            // with that type. These display texts are fixed English, not looked up.
            for (int i = 0; i < moduleTypes.Length; i++)
            {
                Add(ModuleType, (i + 1).ToString(), moduleTypes[i], new LPModule { ModuleType = i + 1 }.ModuleTypeChar.ToUpper());
            }
            // tblWASRequest.Result: the licence result codes with the texts CompanyInformationView shows for them.
            for (int i = 0; i < ResultTexts.GetLength(0); i++)
            {
                // Each row of ResultTexts is a pair: column 0 is the stored Result value and
                // column 1 the text id. For example, the first row maps "3002" to the text of id
                // 2018.
                Add(RequestResult, ResultTexts[i, 0].ToString(), LanguageCollection.getTextForID(language, ResultTexts[i, 1]));
            }
            // Only these two request types get a display text; other Requesttype values have no
            // entry.
            Add(RequestType, ((int)LPAdvRequest.EnumRequesttype.art_DeactivateModule).ToString(), LanguageCollection.getTextForID(language, 684));
            Add(RequestType, ((int)LPAdvRequest.EnumRequesttype.art_InitLicence).ToString(), LanguageCollection.getTextForID(language, 345));
            // Each configured project gets one entry showing its description. The list is read
            // once, so projects added later do not reach an existing instance.
            foreach (WebProject prj in ASConfiguration.AllProjects)
            {
                Add(Projectname, prj.Projectname, prj.ProjectDescription);
            }
        }

        /// <summary>
        /// Static initializers run before any instance constructor, so this table is filled before
        /// the constructor's loop reads it.
        /// </summary>
        private static readonly int[,] ResultTexts =
        {
            { 3002, 2018 }, { 3003, 2019 }, { 3004, 2020 }, { 3005, 2021 }, { 3006, 2022 }, { 3007, 2023 }, { 3008, 2024 },
            { 3009, 2025 }, { 3010, 2026 }, { 3011, 2027 }, { 3012, 2028 }, { 3013, 2029 }, { 3014, 2030 }, { 3015, 2031 },
            { 3016, 2032 }, { 3017, 2033 }, { 3018, 2013 }, { 3020, 2035 }, { 3021, 2053 }, { 3030, 2036 }, { 3040, 2045 },
            { 3997, 2058 }, { 3998, 2038 }, { 3999, 2037 }
        };

        /// <summary>
        /// An empty or null display text falls back to the database value. So if text 7403 is
        /// empty, key type 1 shows as "1".
        /// </summary>
        private static void Add(ManipulationField field, string db, string display, string alternateDb = "")
        {
            field.Add(new ManipulationItem { DatabaseValue = db, AlternateDatabaseValue = alternateDb, DisplayValue = string.IsNullOrEmpty(display) ? db : display });
        }
    }

    public partial class LPWebFrontend
    {
        private DataManipulationFields dataManipulation;

        public DataManipulationFields DataManipulation
        {
            // Built on first access and cached for this LPWebFrontend. Language is read only then,
            // so a later language change does not reach the cached mappings.
            get { return dataManipulation ?? (dataManipulation = new DataManipulationFields(Language)); }
        }

        private DataField Field(string field, int textId, TypeCode type, ManipulationField manipulation = null)
        {
            // A textId of 0 or less skips the lookup. An empty caption falls back to the column
            // name.
            string caption = textId > 0 ? LanguageCollection.getTextForID(Language, textId) : null;
            // Without a manipulation, the field gets a new ManipulationField with no value entries
            // and the column name for both arguments.
            return new DataField(field, string.IsNullOrEmpty(caption) ? field : caption, type, "TextBox", manipulation ?? new ManipulationField(field, field));
        }

        /// <summary>The fields of the activation (key) grids.</summary>
        public DataFields ActivationFields
        {
            get
            {
                // Each access builds a new DataFields. The manipulations passed in come from the
                // cached DataManipulation, so all grids share those instances.
                return new DataFields
                {
                    Field("Projectname", 85, TypeCode.String, DataManipulation.Projectname), Field("ModuleID", 46, TypeCode.String),
                    Field("Entrykey", 0, TypeCode.String), Field("Keytype", 0, TypeCode.Int32, DataManipulation.KeyType),
                    Field("IsLocked", 35, TypeCode.Boolean, DataManipulation.IsLocked), Field("Tries", 0, TypeCode.Int32), Field("MaxTries", 36, TypeCode.Int32),
                    Field("ExternalGroup", 87, TypeCode.String), Field("ExternalId", 88, TypeCode.String), Field("Customername", 481, TypeCode.String),
                    Field("ExpiresAt", 325, TypeCode.DateTime), Field("Created", 0, TypeCode.DateTime), Field("CreatedBy", 0, TypeCode.String, DataManipulation.CreatedBy)
                };
            }
        }

        /// <summary>The transactions of one key.</summary>
        public DataFields RequestFieldsDetail
        {
            get
            {
                return new DataFields
                {
                    Field("RequestTime", 59, TypeCode.DateTime), Field("Requesttype", 0, TypeCode.Int32, DataManipulation.RequestType),
                    Field("Result", 0, TypeCode.Int32), Field("Projectname", 85, TypeCode.String, DataManipulation.Projectname),
                    Field("ModuleID", 46, TypeCode.String), Field("LicenceID", 0, TypeCode.String), Field("Hostname", 0, TypeCode.String),
                    Field("IPAddress", 0, TypeCode.String), Field("eMail", 0, TypeCode.String), Field("Customername", 481, TypeCode.String),
                    Field("AppVersion", 0, TypeCode.String), Field("FileVersion", 0, TypeCode.Int32), Field("RunNo", 0, TypeCode.Int32)
                };
            }
        }

        /// <summary>The licence files (value sets) of keys.</summary>
        public DataFields LicenseFileFields
        {
            get
            {
                // The lower-case names match the aliases that LicenseFilesMySQL_KeyDetails gives
                // its key and date columns.
                return new DataFields
                {
                    Field("LVSName", 0, TypeCode.String), Field("Code", 0, TypeCode.String), Field("projectname", 85, TypeCode.String, DataManipulation.Projectname),
                    Field("moduleid", 46, TypeCode.String), Field("entrykey", 0, TypeCode.String), Field("islocked", 35, TypeCode.Boolean, DataManipulation.IsLocked),
                    Field("maxtries", 36, TypeCode.Int32), Field("LastDownloaded", 0, TypeCode.DateTime), Field("LastUploaded", 0, TypeCode.DateTime),
                    Field("created", 0, TypeCode.DateTime), Field("modified", 0, TypeCode.DateTime)
                };
            }
        }

        /// <summary>The installations (active slots) of one key that can be deactivated.</summary>
        public DataFields RequestFieldsDeactivate
        {
            get
            {
                // These names match the output columns of LicenseUsageMySQL_KeyDetails.
                return new DataFields
                {
                    Field("RequestTime", 59, TypeCode.DateTime), Field("Hostname", 0, TypeCode.String), Field("Hosttype", 0, TypeCode.Int32),
                    Field("IPAddress", 0, TypeCode.String), Field("Username", 0, TypeCode.String), Field("OS", 0, TypeCode.String),
                    Field("AppVersion", 0, TypeCode.String), Field("NoOfActivations", 0, TypeCode.Int32), Field("NoOfReactivations", 0, TypeCode.Int32)
                };
            }
        }

        /// <summary>The fields of the address list (tblCustomerInfo).</summary>
        public DataFields AddressListFields
        {
            get
            {
                return new DataFields
                {
                    Field("CompanyName", 192, TypeCode.String), Field("FirstName", 193, TypeCode.String), Field("LastName", 194, TypeCode.String),
                    Field("Salutation", 0, TypeCode.String), Field("AcademicTitle", 0, TypeCode.String), Field("JobTitle", 0, TypeCode.String),
                    Field("StreetAddress1", 0, TypeCode.String), Field("StreetAddress2", 0, TypeCode.String), Field("ZIP", 0, TypeCode.String),
                    Field("City", 0, TypeCode.String), Field("State", 0, TypeCode.String), Field("Country", 203, TypeCode.String),
                    Field("Phone1", 0, TypeCode.String), Field("Phone2", 0, TypeCode.String), Field("Language", 206, TypeCode.String),
                    Field("WebAddress", 0, TypeCode.String), Field("Newsletter1", 0, TypeCode.Boolean), Field("Newsletter2", 0, TypeCode.Boolean),
                    Field("Newsletter3", 0, TypeCode.Boolean), Field("Newsletter4", 0, TypeCode.Boolean), Field("Customer1", 0, TypeCode.String),
                    Field("Customer2", 0, TypeCode.String), Field("Projectname", 85, TypeCode.String, DataManipulation.Projectname),
                    Field("eMail", 45, TypeCode.String), Field("EntryKey", 39, TypeCode.String), Field("CustomerNumber", 0, TypeCode.String),
                    Field("Created", 89, TypeCode.DateTime), Field("CreatedBy", 90, TypeCode.String), Field("Modified", 91, TypeCode.DateTime),
                    Field("ModifiedBy", 92, TypeCode.String)
                };
            }
        }

        /// <summary>
        /// The requests linked to the activation or made with its key (alias R); the page's data source passes the
        /// activation's id as the parameter idWASActivation.
        /// </summary>
        public string RequestsMySQL_KeyDetailsTransaction(string idWASActivation, string key)
        {
            // A request matches if it is linked to the activation or if its TheKey equals the
            // activation's Entrykey. It is a filter over tblWASRequest, not a join, so a request
            // matching both ways still appears once.
            return "SELECT R.idWASRequest, R.RequestTime, R.Requesttype, R.Result, R.Projectname, R.ModuleID, R.TheKey, R.LicenceID, R.Hostname,"
                + " R.IPAddress, R.eMail, R.Customername, R.AppVersion, R.FileVersion, R.RunNo, R.NextCheckLicence FROM tblWASRequest R"
                + " WHERE R.idWASRequest IN (SELECT idxWASRequest FROM tblWASRequestActivationLink WHERE idxWASActivation = @idWASActivation)"
                + " OR R.TheKey = (SELECT Entrykey FROM tblWASActivation WHERE idWASActivation = @idWASActivation)";
        }

        /// <summary>
        /// Keys with their licence files (alias A for the key); callers append " and A.…" conditions.
        /// </summary>
        public string LicenseFilesMySQL_KeyDetails
        {
            get
            {
                // "WHERE 1 = 1" lets callers append " and ..." conditions without checking for an
                // existing WHERE. The inner joins drop keys without a licence file and give one
                // row per file for keys with several.
                return "SELECT A.idWASActivation AS idwasactivation, A.Projectname AS projectname, A.ModuleID AS moduleid, A.Entrykey AS entrykey,"
                    + " A.Keytype AS keytype, A.IsLocked AS islocked, A.MaxTries AS maxtries, L.idLicValueSet, L.LVSName, L.Code, L.LastDownloaded,"
                    + " L.LastUploaded, L.Created AS created, L.Modified AS modified FROM tblWASActivation A"
                    + " JOIN tblLVSActivation LA ON LA.idxWASActivation = A.idWASActivation JOIN tblLicValueSet L ON L.idLicValueSet = LA.idxLicValueSet WHERE 1 = 1";
            }
        }

        /// <summary>
        /// The active installations (slots) of one key with the request of their last activation (alias vR); the page's
        /// data source passes the activation's id as the parameter idWASActivation.
        /// </summary>
        public string LicenseUsageMySQL_KeyDetails(string idWASActivation)
        {
            // The LEFT JOIN keeps slots without a last-activation request, with null request
            // columns. Only slots with Active = 1 appear, and Deactivate is a constant empty
            // column.
            return "SELECT * FROM (SELECT S.idWASActivationSlot, S.idxWASActivation AS idWASActivation, R.idWASRequest, R.RequestTime, S.Hostname,"
                + " S.Hosttype, R.IPAddress, R.Username, R.OS, R.AppVersion, S.NoOfActivations, S.NoOfReactivations, '' AS Deactivate"
                + " FROM tblWASActivationSlot S LEFT JOIN tblWASRequest R ON R.idWASRequest = S.idxRequestOfLastActivation"
                + " WHERE S.idxWASActivation = @idWASActivation AND S.Active = 1) vR";
        }

        /// <summary>
        /// The activation ids to mark in a grid's image column: keys with abusive usage, locked keys or keys with notices.
        /// </summary>
        public List<int> GetImageColumnValues(string column)
        {
            string sql;
            switch (column)
            {
                // Column names are case-sensitive. Any other name returns an empty list without
                // opening a connection.
                case "abusiveusage": sql = "SELECT idWASActivation FROM tblWASActivation WHERE IsAbused > 0"; break;
                case "lockedlicense": sql = "SELECT idWASActivation FROM tblWASActivation WHERE IsLocked = 1"; break;
                // DISTINCT lists each activation with notices once. The other two queries select
                // the primary key, so their ids are already unique.
                case "notice": sql = "SELECT DISTINCT idxWASActivation FROM tblNotice"; break;
                default: return new List<int>();
            }
            List<int> ids = new List<int>();
            using (MySqlConnection conn = new MySqlConnection(ASConfiguration.ConnectionString))
            {
                conn.Open();
                using (MySqlDataReader r = new MySqlCommand(sql, conn).ExecuteReader())
                {
                    while (r.Read())
                    {
                        // NULL ids are skipped rather than read, since GetInt32 cannot read a
                        // NULL.
                        if (!r.IsDBNull(0))
                        {
                            ids.Add(r.GetInt32(0));
                        }
                    }
                }
            }
            return ids;
        }

        /// <summary>
        /// The tab control takes the theme the user chose.
        /// </summary>
        public void SetTabControlStyle(DevExpress.Web.ASPxPageControl tabs)
        {
            // The theme is left unchanged when no user is logged in or the user has no theme.
            if (userloggedin != null && !string.IsNullOrEmpty(userloggedin.User.UserTheme))
            {
                tabs.Theme = userloggedin.User.UserTheme;
            }
        }
    }
}
