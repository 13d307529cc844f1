// Written for this build from its callers (the first commit uses it but does not hold it): the per-user
// session object kept in Session["LPWebFrontend"], with the members the pages call.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using log4net;
using SelvaLix.Domain.BObjects;
using SelvaLix.Impl;
using SelvaLix.service;

namespace MelriRa
{
    public partial class LPWebFrontend
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private UsersBO users;
        private readonly Hashtable lastSortExpressions = new Hashtable();
        private readonly Hashtable lastSortDirections = new Hashtable();

        public string Language { get; set; }
        private UserBO loggedIn;

        /// <summary>
        /// The logged-in user; the settings pages work on this user (User4Settings) until another is chosen.
        /// </summary>
        public UserBO userloggedin
        {
            get { return loggedIn; }
            set { loggedIn = value; if (User4Settings == null) User4Settings = value; }
        }
        public UserBO User4Settings { get; set; }
        public string ApplicationPath { get; set; }

        public bool IsPasswordRequired { get; set; }
        public bool IsTwoFactorAuthRequired { get; set; }
        public bool IsMasterSubscriptionAgreementAgreed { get; set; }
        public bool IsManageEmailRequired { get; set; }
        public DateTime MasterSubscriptionAgreementStartDate { get; set; }

        public string sStatus { get; set; }
        public string sOrgStatus { get; set; }
        public LPWASMenuItems ReportsMenu { get; set; }

        public LPWebFrontend()
        {
            Clear();
        }

        /// <summary>
        /// All users of tblUser with their access lists and projects, read on first use.
        /// </summary>
        public UsersBO Users
        {
            get
            {
                if (users == null)
                {
                    users = new UsersBO();
                    users.readAllData(ASConfiguration.ConnectionString, ASConfiguration.AllProjects);
                }
                return users;
            }
            set { users = value; }
        }

        public string VersionString
        {
            get { return "Version " + typeof(LPWebFrontend).Assembly.GetName().Version.ToString(); }
        }

        public void Clear()
        {
            Language = "english";
            users = null;
            userloggedin = null;
            User4Settings = null;
            ApplicationPath = "";
            IsPasswordRequired = false;
            IsTwoFactorAuthRequired = false;
            IsMasterSubscriptionAgreementAgreed = true;
            IsManageEmailRequired = false;
            MasterSubscriptionAgreementStartDate = DateTime.MinValue;
            sStatus = "";
            sOrgStatus = "";
            ReportsMenu = new LPWASMenuItems();
        }

        /// <summary>
        /// Rebuilds the reports menu (sidebar) from the menu entries under "Reports" that the user may see.
        /// </summary>
        public void ReloadMenues()
        {
            LPWASMenuItems items = new LPWASMenuItems();
            items.Header = LanguageCollection.getTextForID(Language, 33);
            items.Version = VersionString;
            if (userloggedin != null)
            {
                items.Username = string.IsNullOrEmpty((userloggedin.User.FirstName + " " + userloggedin.User.LastName).Trim())
                    ? userloggedin.User.Username : userloggedin.User.FirstName + " " + userloggedin.User.LastName;
                foreach (MenuItem item in new ASMenu(Language, userloggedin).menu)
                {
                    if (item.parentId == 3 && item.visible && item.url.StartsWith("Report.aspx"))
                    {
                        items.Add(new LPWASMenuItem(item.text, item.url, "SidebarLink", ""));
                    }
                }
            }
            ReportsMenu = items;
        }

        /// <summary>
        /// True when the password of the logged-in user is older than the given number of days (0: never expires).
        /// </summary>
        public bool IsPasswordExpired(int days)
        {
            if (days <= 0 || userloggedin == null)
            {
                return false;
            }
            return userloggedin.User.PasswordUpdatedDate.AddDays(days) < DateTime.Now;
        }

        /// <summary>
        /// Writes a script with the client ids of the page's server controls (clientIds["tbUsername"]).
        /// </summary>
        public void PrepareJSWithClientIds(Page page)
        {
            StringBuilder sb = new StringBuilder("var clientIds = {};");
            AddClientIds(page, sb);
            page.ClientScript.RegisterStartupScript(typeof(LPWebFrontend), "clientIds", sb.ToString(), true);
        }

        private static void AddClientIds(Control parent, StringBuilder sb)
        {
            foreach (Control c in parent.Controls)
            {
                if (!string.IsNullOrEmpty(c.ID))
                {
                    sb.Append("clientIds['").Append(c.ID).Append("']='").Append(c.ClientID).Append("';");
                }
                if (c.HasControls())
                {
                    AddClientIds(c, sb);
                }
            }
        }

        public DateTime GetDateFromFormated(string value, string format)
        {
            if (string.IsNullOrEmpty(format) && userloggedin != null)
            {
                format = userloggedin.DateFormatForConversion;
            }
            DateTime result;
            if (!string.IsNullOrEmpty(format) && DateTime.TryParseExact(value, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                return result;
            }
            if (DateTime.TryParse(value, out result))
            {
                return result;
            }
            return DateTime.MinValue;
        }

        public string GetFormatedDateString(DateTime value, bool withTime)
        {
            string format = userloggedin != null && !string.IsNullOrEmpty(userloggedin.User.DateFormat) ? userloggedin.DateFormatForConversion : "yyyy-MM-dd";
            return value.ToString(withTime ? format + " HH:mm:ss" : format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The grid takes the theme the user chose.
        /// </summary>
        public void SetGridTheme(DevExpress.Web.ASPxGridView grid)
        {
            if (userloggedin != null && !string.IsNullOrEmpty(userloggedin.User.UserTheme))
            {
                grid.Theme = userloggedin.User.UserTheme;
            }
        }

        public string getLastSortExpression(string key)
        {
            return lastSortExpressions[key] as string ?? "";
        }

        public void setLastSortExpression(string key, string expression)
        {
            lastSortExpressions[key] = expression;
        }

        public void setLastSortDirection(string key, System.Web.UI.WebControls.SortDirection direction)
        {
            lastSortDirections[key] = direction;
        }

        /// <summary>
        /// The grid's query with the search condition and the sort remembered for the grid: a new sort
        /// expression sorts ascending, the same one again turns the direction; a page change keeps the sort.
        /// The ORDER BY of the query is replaced; prefix names the table of the sort column.
        /// </summary>
        public string IntegrateSearchNSortInSQL(string sql, string where, string sortExpression, bool pageChanged, string gridKey, string prefix = "")
        {
            System.Web.UI.WebControls.SortDirection direction = lastSortDirections[gridKey] is System.Web.UI.WebControls.SortDirection d ? d : System.Web.UI.WebControls.SortDirection.Ascending;
            if (!pageChanged && !string.IsNullOrEmpty(sortExpression))
            {
                direction = getLastSortExpression(gridKey) == sortExpression && direction == System.Web.UI.WebControls.SortDirection.Ascending
                    ? System.Web.UI.WebControls.SortDirection.Descending : System.Web.UI.WebControls.SortDirection.Ascending;
                setLastSortExpression(gridKey, sortExpression);
                setLastSortDirection(gridKey, direction);
            }
            string sort = getLastSortExpression(gridKey);
            if (!string.IsNullOrEmpty(where))
            {
                // The condition (" and A.x = ...") continues the query's own WHERE, before its ORDER BY.
                int by = sql.LastIndexOf(" ORDER BY ", StringComparison.OrdinalIgnoreCase);
                sql = by >= 0 && sql.IndexOf(')', by) < 0 ? sql.Substring(0, by) + " " + where + sql.Substring(by) : sql + " " + where;
            }
            if (string.IsNullOrEmpty(sort))
            {
                return sql;
            }
            int order = sql.LastIndexOf(" ORDER BY ", StringComparison.OrdinalIgnoreCase);
            if (order >= 0 && sql.IndexOf(')', order) < 0)
            {
                sql = sql.Substring(0, order);
            }
            return sql + " ORDER BY " + (string.IsNullOrEmpty(prefix) ? "" : prefix + ".") + sort
                + (direction == System.Web.UI.WebControls.SortDirection.Descending ? " DESC" : " ASC");
        }

        #region static

        private static readonly char[] invalidChars = { '<', '>' };

        /// <summary>
        /// Checks the settings the application needs; every problem is logged.
        /// </summary>
        public static bool CheckAppSettings()
        {
            bool ok = true;
            if (System.Configuration.ConfigurationManager.ConnectionStrings["AS3"] == null)
            {
                log.Error("The connection string AS3 is missing.");
                ok = false;
            }
            string languagefile = PelteLinMySQL.NET.SWUtil.getAppConfig("languagefile", "languages\\langConfig.xml", true);
            if (!File.Exists(languagefile))
            {
                log.Error("The language file " + languagefile + " does not exist.");
                ok = false;
            }
            return ok;
        }

        /// <summary>
        /// True when the input holds no markup characters.
        /// </summary>
        public static bool IsValidString(string value)
        {
            return value == null || value.IndexOfAny(invalidChars) < 0;
        }

        /// <summary>
        /// The input without markup characters.
        /// </summary>
        public static string ValidateString(string value)
        {
            if (value == null)
            {
                return "";
            }
            foreach (char c in invalidChars)
            {
                value = value.Replace(c.ToString(), "");
            }
            return value.Trim();
        }

        public static bool IsEmail(string value)
        {
            return !string.IsNullOrEmpty(value) && Regex.IsMatch(value, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        public static string NormalizeString2URL(string value)
        {
            return WebFrontendHelper.NormalizeString2URL(value);
        }

        public static string AcquireModuleID(string module)
        {
            return WebFrontendHelper.AcquireModuleID(module);
        }

        /// <summary>
        /// Module lists show "Name (ID)"; the name before the last brackets is returned.
        /// </summary>
        public static string AcquireModuleName(string module)
        {
            if (string.IsNullOrEmpty(module))
            {
                return "";
            }
            string s = module.Trim();
            int open = s.LastIndexOf('(');
            return (s.EndsWith(")") && open > 0) ? s.Substring(0, open).Trim() : s;
        }

        public static string GetRequestResultString(string resultCode, int languageId)
        {
            return WebFrontendHelper.GetRequestResultString(resultCode, languageId);
        }

        public static string ArrayList2String(ArrayList list, string separator)
        {
            return string.Join(separator, list.ToArray());
        }

        public static ArrayList String2ArrayList(string value, string separator)
        {
            ArrayList list = new ArrayList();
            if (!string.IsNullOrEmpty(value))
            {
                list.AddRange(value.Split(new string[] { separator }, StringSplitOptions.RemoveEmptyEntries));
            }
            return list;
        }

        /// <summary>
        /// Sends the file as a download with the given name and ends the response.
        /// </summary>
        public static void ForceDownload(HttpResponse response, string path, string name)
        {
            response.Clear();
            response.ContentType = "application/octet-stream";
            response.AddHeader("Content-Disposition", "attachment; filename=\"" + name + "\"");
            response.WriteFile(path);
            response.Flush();
            response.SuppressContent = true;
            response.End();
        }

        /// <summary>
        /// The control with the id anywhere below the page, or null.
        /// </summary>
        public static Control FindControl(Control parent, string id)
        {
            if (parent.ID == id)
            {
                return parent;
            }
            foreach (Control c in parent.Controls)
            {
                Control found = FindControl(c, id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// True when the company information switches two-factor authentication on.
        /// </summary>
        public static bool IsTwoFactorAuthenticationEnabled()
        {
            using (MySql.Data.MySqlClient.MySqlConnection connection = new MySql.Data.MySqlClient.MySqlConnection(ASConfiguration.ConnectionString))
            {
                connection.Open();
                SelvaLix.Domain.Aggregates.CompanyInformationAggregate info = new SelvaLix.Domain.Services.CompanyInformationService(connection).LoadByQuery("select * from tblCompanyInformation");
                return info != null && info.Count == 1 && info[0].TwoFactorAuth;
            }
        }

        /// <summary>
        /// The agreement document of the application (appSetting MasterSubscriptionAgreement).
        /// </summary>
        public static string MasterSubscriptionAgreementLink(string language)
        {
            return "pagecontent/" + Path.GetFileName(PelteLinMySQL.NET.SWUtil.getAppConfig("MasterSubscriptionAgreement", "pagecontent\\MasterSubscriptionAgreement.docx"));
        }

        public static string AuthenticatorAppDownloadLink(string language)
        {
            Language lang = LanguageCollection.Languages[language];
            return "https://support.google.com/accounts/answer/1066447?hl=" + (lang != null ? lang.Code : "en");
        }

        public static string ChangeGravatarLink(string language)
        {
            return "https://gravatar.com/";
        }

        public static string HelpLink
        {
            get { return ASConfiguration.Help; }
        }

        #endregion
    }
}
