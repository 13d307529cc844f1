/*
 * Master page shared by the portal's pages. It issues and checks an anti-XSRF token, sends
 * anonymous users and unlicensed or disabled portals to the login page, localizes and configures
 * the menu, and shows the version line. Page_Init reuses or creates the token, stores it as
 * ViewStateUserKey and hooks master_Page_PreLoad. That handler writes the token and user name into
 * view state on first load and compares them on postback. Page_Load runs the access and license
 * checks and, on first load, fills the menu labels; CpMenu_Load then sets menu visibility and
 * links from the first configuration row, cached per session.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.Security;
using Microsoft.AspNet.Identity;
using Microsoft.Owin.Security;
using DevExpress.Web;
using log4net;
using System.Reflection;
using SelvaLix.service;
using SelvaLix.Domain.Aggregates;
using Gravatar.NET;
using System.Linq;
using System.Configuration;
using System.Diagnostics;
using MySql.Data.MySqlClient;
using MySql.Data.Types;
using System.Data;
using System.Web.UI.WebControls;
using System.Threading;
using service = SelvaLix.service;

namespace BririFen
{
    public class SiteMaster : MasterPage
    {

        /// <summary>
        /// Read each time a page instance is built; the same "AS3" entry also feeds
        /// ApplicationDbContext. It is used only for the cached menu query.
        /// </summary>
        private string constring = ConfigurationManager.ConnectionStrings["AS3"].ConnectionString;
        private const string AntiXsrfTokenKey = "__AntiXsrfToken";
        private const string AntiXsrfUserNameKey = "__AntiXsrfUserName";
        private string _antiXsrfTokenValue;
        protected System.Web.UI.WebControls.Image portalLogoImage;
        protected ASPxMenu CpMenu;
        protected ContentPlaceHolder MainContent;
        protected ASPxLabel version;
        public string VersionString
        {
            get
            {
                return DateTime.Now.Year + " " + service.CPConfiguration.getText(ResourceConfig.LanguageToken, "home_header") + " " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        protected void Page_Init(object sender, EventArgs e)
        {
            try {
                // The code below helps to protect against XSRF attacks
                var requestCookie = Request.Cookies[AntiXsrfTokenKey];
                Guid requestCookieGuidValue;
                // The cookie is reused only if it parses as a GUID. A missing or malformed cookie
                // gets a fresh value of 32 hex digits (format "N").
                if (requestCookie != null && Guid.TryParse(requestCookie.Value, out requestCookieGuidValue))
                {
                    // Use the Anti-XSRF token from the cookie
                    _antiXsrfTokenValue = requestCookie.Value;
                    // Binding view state to the token means view state posted under a different
                    // token fails the page's view state MAC check.
                    Page.ViewStateUserKey = _antiXsrfTokenValue;
                }
                else
                {
                    // Generate a new Anti-XSRF token and save to the cookie
                    _antiXsrfTokenValue = Guid.NewGuid().ToString("N");
                    Page.ViewStateUserKey = _antiXsrfTokenValue;

                    var responseCookie = new HttpCookie(AntiXsrfTokenKey)
                    {
                        HttpOnly = true,
                        Value = _antiXsrfTokenValue
                    };
                    // The cookie is marked Secure only when forms authentication requires SSL and
                    // this request arrived over HTTPS.
                    if (FormsAuthentication.RequireSSL && Request.IsSecureConnection)
                    {
                        responseCookie.Secure = true;
                    }
                    Response.Cookies.Set(responseCookie);
                }

                // PreLoad is hooked here so that validation runs after view state is restored. If
                // anything above throws, the catch logs it and this hook is not attached.
                Page.PreLoad += master_Page_PreLoad;
            }
            catch (Exception ex) {
                log.Error("Error occured in master page pre init : " + ex);
            }
        }

        protected void master_Page_PreLoad(object sender, EventArgs e)
        {
            // Starts true on a first load and false on a postback, so a postback whose comparison
            // throws is logged and then rejected below.
            bool tokenValid = !IsPostBack;
            try {
                if (!IsPostBack)
                {
                    // Set Anti-XSRF token
                    ViewState[AntiXsrfTokenKey] = Page.ViewStateUserKey;
                    ViewState[AntiXsrfUserNameKey] = Context.User.Identity.Name ?? String.Empty;
                }
                else
                {
                    // Validate the Anti-XSRF token
                    tokenValid = (string)ViewState[AntiXsrfTokenKey] == _antiXsrfTokenValue
                        && (string)ViewState[AntiXsrfUserNameKey] == (Context.User.Identity.Name ?? String.Empty);
                }
            }
            catch (Exception ex) {
                log.Error("Error occured in master page pre load : " + ex);
            }
            if (!tokenValid)
            {
                // Thrown outside the try, so the logging catch above cannot swallow it.
                throw new InvalidOperationException("Validation of Anti-XSRF token failed.");
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            try {
                // Anonymous users may see only pages whose path contains "default", "resetpassword"
                // or "twofactorauthenticationsignin"; matching is a substring test on the
                // lower-cased file path, query string excluded.
                if ((string.IsNullOrEmpty(Context.User.Identity.Name) && !Request.FilePath.ToLower().Contains("default")) &&
                     (!Request.FilePath.ToLower().Contains("resetpassword")) && (!Request.FilePath.ToLower().Contains("twofactorauthenticationsignin")))
                {
                    // Redirect ends the response with a ThreadAbortException, which the catch
                    // below lets through.
                    Response.Redirect("~/Login.aspx");
                }
                // Both checks hit configuration on every load, postbacks included, even for
                // anonymous pages.
                if (!ValidCPLicense() || !IsCPEnabled())
                    Response.Redirect("~/Login.aspx");
                // Labels, menu state and version text are set only on first load, not on
                // postbacks.
                if (!IsPostBack)
                {
                    FillLabels();
                    //Disable menu in reset password screen
                    if (Request.Url.AbsoluteUri.ToLower().Contains("resetpassword") || Request.Url.AbsoluteUri.ToLower().Contains("twofactorauthenticationsignin"))
                        CpMenu.Enabled = false;
                    else if (Request.Url.AbsoluteUri.ToLower().Contains("default") && string.IsNullOrEmpty(Context.User.Identity.Name))
                    {
                        // Anonymous users on a default page get neither menu nor logo. Every other
                        // page not matched above gets an enabled menu and a visible logo.
                        CpMenu.Visible = false;
                        portalLogoImage.Visible = false;
                    }
                    else
                    {
                        CpMenu.Enabled = true;
                        portalLogoImage.Visible = true;
                    }

                    string xt = Request.QueryString["pwd"];

                    // A "pwd=exp" query value disables the menu after the branches above,
                    // overriding their result.
                    if (xt == "exp")
                    {
                        CpMenu.Enabled = false;
                       
                    }
                    version.Text = VersionString;
                }
            }
            catch (ThreadAbortException) {
                throw;
            }
            catch (Exception ex) {
                log.Error("Error occured in master page page load : " + ex);
            }

        }

        protected void FillLabels()
        {
            try {
                // Labels are set by position, so the menu's item order must match these indexes:
                // top-level items 1 to 5 and sub-items under items 4, 5 and 6.
                CpMenu.Items[0].Text = service.CPConfiguration.getText(ResourceConfig.LanguageToken, "menu_home");
                CpMenu.Items[1].Text = service.CPConfiguration.getText(ResourceConfig.LanguageToken, "menu_licensemanagement");
                CpMenu.Items[2].Text = service.CPConfiguration.getText(ResourceConfig.LanguageToken, "menu_addserialnumber");
                CpMenu.Items[3].Text = service.CPConfiguration.getText(ResourceConfig.LanguageToken, "menu_managelinkedemails");
                CpMenu.Items[4].Text = service.CPConfiguration.getText(ResourceConfig.LanguageToken, "menu_support");
                CpMenu.Items[4].Items[0].Text = service.CPConfiguration.getText(ResourceConfig.LanguageToken, "menu_open_tkt");
                CpMenu.Items[4].Items[1].Text = service.CPConfiguration.getText(ResourceConfig.LanguageToken, "menu_online_help");
                CpMenu.Items[4].Items[2].Text = service.CPConfiguration.getText(ResourceConfig.LanguageToken, "menu_contact_us");
                CpMenu.Items[5].Text = service.CPConfiguration.getText(ResourceConfig.LanguageToken, "menu_user_settings");
                CpMenu.Items[5].Items[0].Text = service.CPConfiguration.getText(ResourceConfig.LanguageToken, "menu_change_password");
                CpMenu.Items[5].Items[1].Text = service.CPConfiguration.getText(ResourceConfig.LanguageToken, "menu_update_profile");
                CpMenu.Items[6].Items[0].Text = service.CPConfiguration.getText(ResourceConfig.LanguageToken, "menu_logout");
            }
            catch (Exception ex) {
                log.Error("Error occured in master page fill labels : " + ex);
            }
        }

        /// <summary>
        /// Signs the user out of the application cookie when the logout control raises its
        /// LoggingOut event.
        /// </summary>
        protected void Unnamed_LoggingOut(object sender, LoginCancelEventArgs e)
        {
            Context.GetOwinContext().Authentication.SignOut(DefaultAuthenticationTypes.ApplicationCookie);
        }

        protected void CpMenu_ItemClick(object source, MenuItemEventArgs e)
        {
            // Only the item named "LogOut" is handled here.
            if (e.Item.Name == "LogOut")
            {
                // Clears and abandons the session and drops the cached menu configuration, so the
                // next sign-in reloads it. Response.Cookies.Clear only empties the cookies queued
                // on this response.
                Session.Clear();
                Response.Cookies.Clear();
                Session.Abandon();
                Session["MenuItemsVisibility"] = null;
                Context.GetOwinContext().Authentication.SignOut(DefaultAuthenticationTypes.ApplicationCookie);
                Response.Redirect("Default.aspx");
            }
        }

        protected void CpMenu_Load(object sender, EventArgs e)
        {
            try {
                CPConfigAggregate configurations = null;
                // The tblCPConfig rows are queried once per session and reused from then on;
                // logout resets this entry.
                if (Session["MenuItemsVisibility"] == null)
                {

                    configurations = SelvaLix.Domain.Services.CPConfigService.getByQuery(constring, "select * from tblCPConfig");

                    Session["MenuItemsVisibility"] = configurations;
                }
                else
                {
                    configurations = (CPConfigAggregate)Session["MenuItemsVisibility"];
                }
                CpMenu.Items[2].Visible = configurations[0].AllowAddKeysInCP;
                CpMenu.Items[3].Visible = configurations[0].AllowLinkEMailFeature;
                CpMenu.Items[4].Items[0].Visible = !string.IsNullOrEmpty(configurations[0].OpenTicket);
                CpMenu.Items[4].Items[1].Visible = !string.IsNullOrEmpty(configurations[0].OnlineHelp);
                CpMenu.Items[4].Items[2].Visible = !string.IsNullOrEmpty(configurations[0].ContactUs);
                // The support item shows when at least one of its three links is configured. Each
                // of its sub-items shows only when its own link is set.
                CpMenu.Items[4].Visible = (!string.IsNullOrEmpty(configurations[0].OpenTicket) || !string.IsNullOrEmpty(configurations[0].OnlineHelp)) || !string.IsNullOrEmpty(configurations[0].ContactUs);
                CpMenu.Items[4].Items[0].NavigateUrl = configurations[0].OpenTicket;
                CpMenu.Items[4].Items[1].NavigateUrl = configurations[0].OnlineHelp;
                CpMenu.Items[4].Items[2].NavigateUrl = configurations[0].ContactUs;
                var hostingIdFromSso = ConfigurationManager.AppSettings["HostingIdSSO"];
                // Change password is hidden when the HostingIdSSO setting is non-empty and appears
                // in the request URL. When the setting is empty, the item always shows.
                CpMenu.Items[5].Items[0].Visible = string.IsNullOrEmpty(hostingIdFromSso) || !Request.Url.OriginalString.Contains(hostingIdFromSso);

                if (!String.IsNullOrEmpty(configurations[0].CustomerPortalLogoEmail))
                {
                    string strPortalLogo = GravatarService.GetGravatarUrlForAddress(configurations[0].CustomerPortalLogoEmail) + "?d=mm&size=" + configurations[0].LogoSizeInPixel;
                    // Both Gravatar URLs are switched to https by text replacement. "d=mm" asks
                    // Gravatar for a default image when the address has no avatar.
                    strPortalLogo = string.IsNullOrEmpty(strPortalLogo) ? strPortalLogo : strPortalLogo.Replace("http://", "https://");
                    portalLogoImage.ImageUrl = strPortalLogo;
                }

                // Sort sub items alphabetically
                string strAvatar = GravatarService.GetGravatarUrlForAddress(Context.User.Identity.GetUserName() ?? string.Empty) + "?d=mm";
                strAvatar = string.IsNullOrEmpty(strAvatar) ? strAvatar : strAvatar.Replace("http://", "https://");
                foreach (DevExpress.Web.MenuItem item in CpMenu.Items)
                {
                    // Each top-level item's children are replaced by a sorted copy of themselves.
                    if (item.Depth == 0)
                    {
                        // ToList takes a copy before Clear; without it, Clear would empty the
                        // sequence being read. The sort uses each sub-item's current Text.
                        var sortedItems = item.Items.OrderBy(o => o.Text).ToList();
                        item.Items.Clear();
                        item.Items.AddRange(sortedItems);
                    }
                }

                // The last top-level item shows the signed-in user's avatar and name.
                CpMenu.Items[CpMenu.Items.Count - 1].Image.Url = strAvatar;
                CpMenu.Items[CpMenu.Items.Count - 1].Image.AlternateText = Context.User.Identity.GetUserName();
                CpMenu.Items[CpMenu.Items.Count - 1].Image.ToolTip = Context.User.Identity.GetUserName();
                CpMenu.Items[CpMenu.Items.Count - 1].Text = Context.User.Identity.GetUserName();

            }
            catch (Exception ex) {
                log.Error("Error occured in master page cp menu load : " + ex);
            }
        }

        protected bool ValidCPLicense()
        {
            bool returnval = false;
            // The license holds only when the result code is 0 and the licensed user count is
            // positive. For example, code 0 with 5 users passes, but code 0 with 0 users fails.
            int resultcode = Convert.ToInt32(service.CPConfiguration.getCPResultcode());
            int numberoflicences = Convert.ToInt32(service.CPConfiguration.getCPLicensedNoOfUsers());
            log.Debug("Check CP license  - Code : " + resultcode + " No of Users : " + numberoflicences);
            if ((resultcode == 0) && (numberoflicences > 0))
            {
                returnval = true;
            }
            else
            {
                log.Error("Not a valid CP license");
            }
            return returnval;
        }

        protected bool IsCPEnabled()
        {
            bool isEnabled = false;
            // Queried on every call through the configuration service's connection string, not
            // through the session cache. Only the first row's EnableCP flag counts.
            CPConfigAggregate _cfg = SelvaLix.Domain.Services.CPConfigService.getByQuery(service.ASConfiguration.ConnectionString, "Select * from tblCPConfig");
            if (_cfg[0].EnableCP)
                isEnabled = true;
            return isEnabled;
        }

        /// <summary>
        /// One logger for the class, named after SiteMaster.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
