// Written for this build from its callers (the first commit uses clLookup but does not hold it): the settings of
// the Lookup.aspx popup, kept in Session["LookupSettings"], and the result the popup writes back into them.
using System.Collections;
using System.Web.SessionState;
using MKWeb;

namespace MelriRa
{
    public class clLookup
    {
        public enum LookupType { KEY, LICENSE, CAR }

        /// <summary>
        /// What the lookup hands back as display text: the id or the company name of the address.
        /// </summary>
        public enum resultInfo { CustomerInfo_id = 1, CustomerInfo_companyname = 2 }

        public LookupType Type { get; set; } = LookupType.CAR;
        /// <summary>The page field (e.g. "Customer", "Reseller") the lookup fills.</summary>
        public string Field { get; set; }
        public string SQLStatement { get; set; }
        public string ConnectionStringName { get; set; } = "AS3";
        public string RequestedField { get; set; }
        public string DisplayField { get; set; }
        public string Result { get; set; }
        public string DisplayResult { get; set; }
        public ArrayList Columns { get; set; }
        public ArrayList Rows { get; set; }
        public DataFields SearchFields { get; set; } = new DataFields();
        public string DefaultSearch { get; set; }
        public string Projectname { get; set; }
        public string ModuleId { get; set; }
        public string AddText { get; set; }
        public string AddImageURL { get; set; }
        public string SearchInformation { get; set; }

        /// <summary>
        /// Sets up the lookup for a page field: "Key…" fields look up keys, "Licen…" fields licence files, all others
        /// addresses (resellers for "Reseller…" fields, customers otherwise).
        /// </summary>
        public static void PrepareLookup(string field, string defaultSearch, string projectname, string moduleId, HttpSessionState session, int result)
        {
            clLookup lookup = new clLookup
            {
                Field = field,
                DefaultSearch = defaultSearch,
                Projectname = projectname,
                ModuleId = moduleId
            };
            string f = (field ?? string.Empty).ToLower();
            if (f.StartsWith("key"))
            {
                lookup.Type = LookupType.KEY;
                lookup.RequestedField = "idWASActivation";
                lookup.DisplayField = "Entrykey";
                lookup.SQLStatement = "select A.idWASActivation, A.Entrykey, A.Projectname, A.ModuleID from tblWASActivation A where A.Entrykey like @Lookup and A.Projectname like @ProjectId and A.ModuleID like @ModuleId ORDER BY A.Entrykey";
            }
            else if (f.StartsWith("licen"))
            {
                lookup.Type = LookupType.LICENSE;
                lookup.RequestedField = "idLicValueSet";
                lookup.DisplayField = "LVSName";
                lookup.SQLStatement = "select L.idLicValueSet, L.LVSName, L.Code from tblLicValueSet L where L.LVSName like @Lookup ORDER BY L.LVSName";
            }
            else
            {
                lookup.RequestedField = "idCustomerInfo";
                lookup.DisplayField = result == (int)resultInfo.CustomerInfo_id ? "idCustomerInfo" : "CompanyName";
                // resellers are address type 2, customers 1
                lookup.SQLStatement = f.StartsWith("reseller")
                    ? "select idCustomerInfo, CompanyName, FirstName, LastName, City, eMail from tblCustomerInfo where AddressType = 2 and (CompanyName like @Lookup or LastName like @Lookup or eMail like @Lookup) ORDER BY CompanyName"
                    : "select idCustomerInfo, CompanyName, FirstName, LastName, City, eMail from tblCustomerInfo where AddressType = 1 and (CompanyName like @Lookup or LastName like @Lookup or eMail like @Lookup) ORDER BY CompanyName";
            }
            foreach (string column in lookup.SQLStatement.Substring(7, lookup.SQLStatement.IndexOf(" from ") - 7).Split(','))
            {
                string name = column.Trim().Substring(column.Trim().IndexOf('.') + 1);
                if (name != lookup.RequestedField)
                {
                    lookup.SearchFields.Add(new DataField(name, name, System.TypeCode.String, "TextBox", new MKDataManipulation.ManipulationField(name, name)));
                }
            }
            if (lookup.Type == LookupType.CAR)
            {
                // The popup's form of a new address: a caption and a text box per search field, in their order.
                lookup.AddText = SelvaLix.Impl.LanguageCollection.getTextForID(((LPWebFrontend)session["LPWebFrontend"]).Language, 3084);
                lookup.Columns = new ArrayList { new ddmbColumn("caption", "150px", ddmbColumn.Type_Label, string.Empty, string.Empty),
                    new ddmbColumn("value", "250px", ddmbColumn.Type_TextBox, string.Empty, string.Empty) };
                lookup.Rows = new ArrayList();
                foreach (DataField item in lookup.SearchFields)
                {
                    lookup.Rows.Add(new ddmbRow(new[] { item.Caption, string.Empty }));
                }
            }
            session["LookupSettings"] = lookup;
        }
    }
}
