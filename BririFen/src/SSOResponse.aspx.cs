/*
 * Completes a SAML single sign-on. A posted SAMLResponse is accepted only when the hosting ID
 * setting appears in the request URL, and ConsumeResponse then parses and checks it. An
 * authenticated assertion, keyed by its email, signs in the matching active user or creates and
 * signs in a new one, provided CheckUniqueEmailLinkedToZeroAccount passes. Other outcomes redirect
 * or show a localized error. Certificate loads an X.509 file from the application root.
 */
using BririFen;
using BririFen.Models;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using System.IO;
using log4net;
using System.Reflection;
using System.Configuration;
using System.Web;
using Microsoft.AspNet.Identity.Owin;
using DevExpress.Web;
using BririFen.Helpers;
using System.Web.Script.Serialization;
using SelvaLix.service;
using System.Security.Claims;
using Microsoft.AspNet.Identity;

public partial class SSOResponse : System.Web.UI.Page
{
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// This is read when the page object is constructed; if no AS3 connection string exists, the
    /// indexer returns null and construction fails.
    /// </summary>
    string constring = ConfigurationManager.ConnectionStrings["AS3"].ConnectionString;
    protected void Page_Load(object sender, EventArgs e)
    {
        string hostingId = ConfigurationManager.AppSettings["HostingIdSSO"];
        string samlRes = Convert.ToString(Request.Form["SAMLResponse"]);

        // A missing hosting ID setting, a missing form field, or a URL without the ID sends the
        // user to Default.aspx.
        if (string.IsNullOrEmpty(hostingId) || string.IsNullOrEmpty(samlRes) || !Request.Url.OriginalString.Contains(hostingId))
        {
            log.Error("Not Mirage hosting customer of 00000000 or SAMLResponse is empty");
            // By default Response.Redirect ends the response, so no later code runs.
            Response.Redirect("Default.aspx");
        }
        else
        {
            ConsumeResponse consumeCheckResponse = new ConsumeResponse();
            consumeCheckResponse.LoadXmlFromBase64(Request.Form["SAMLResponse"]);
            if (consumeCheckResponse.isAuthenticated())
            {
                string sub = consumeCheckResponse.getSubject();
                string username = consumeCheckResponse.getUsername();
                string email = consumeCheckResponse.getEmail();
                string userFirstName = consumeCheckResponse.getFirstName();
                string userlastName = consumeCheckResponse.getLastName();
                string userCompanyName = consumeCheckResponse.getCompanyName();
                string userPortalUser = consumeCheckResponse.getPortalUser();
                string userLanguage = consumeCheckResponse.getLanguage();

                ApplicationUserManager manager = Context.GetOwinContext().GetUserManager<ApplicationUserManager>();
                // The new-user branch stores the email as the user name, so this finds the account
                // for the asserted email.
                var user = manager.FindByName(email);

                // UC1-5 Single Dataset Authorization Validation BEGIN
                if (CommonFunctions.CheckUniqueEmailLinkedToZeroAccount(constring, email))
                {
                    // Single Dataset Authorization Validation (CASE 1: User is registered)
                    if (user != null)
                    {
                        // An inactive account is not signed in, and the page renders the blocked
                        // message instead.
                        if (user.IsActive)
                        {
                            log.Debug("SSO User Already Exists : " + email);
                            // The authentication cookie is issued through the OWIN authentication
                            // manager before the redirect, so the following request arrives signed
                            // in.
                            var userIdentity = manager.CreateIdentity(user, DefaultAuthenticationTypes.ApplicationCookie);
                            var ctx = Request.GetOwinContext();
                            var authenticationManag = ctx.Authentication;
                            authenticationManag.SignIn(userIdentity);
                            // LanguageToken and Theme are static, so this user's language (default
                            // en) and theme (default Material) apply to everything that reads them
                            // afterwards.
                            userLanguage = (string.IsNullOrEmpty(user.Language) ? "en" : user.Language);
                            ResourceConfig.SetLanguageToken(userLanguage);
                            string selectedTheme = (string.IsNullOrEmpty(user.Theme) ? "Material" : user.Theme);
                            GlobalResources.Theme = selectedTheme;
                            user.LastLogin = DateTime.Now;
                            // SSO logins count as email-confirmed and skip two-factor.
                            // PasswordUpdatedDate is seeded when it still holds the DateTime
                            // default.
                            user.EmailConfirmed = true;
                            user.TwoFactorEnabled = false;
                            var id = user.PasswordUpdatedDate;
                            if (user.PasswordUpdatedDate == DateTime.MinValue)
                            {
                                user.PasswordUpdatedDate = DateTime.Now;
                            }
                            // Persists LastLogin and the flags before leaving for Default.aspx.
                            var res = manager.Update(user);
                            Response.Redirect("Default.aspx");
                        }
                        else
                        {
                            ErrorMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "login_blocked_msg");
                        }
                    }
                    // Single Dataset Authorization Validation (CASE 2: User is NOT registered)
                    else
                    {
                        log.Debug("SSO New User Created : " + email);
                        // The profile comes from the assertion. The time zone is the server's
                        // local zone and the date format is fixed.
                        user = new ApplicationUser()
                        {
                            UserName = email,
                            Email = email,
                            FirstName = userFirstName,
                            LastName = userlastName,
                            CompanyName = userCompanyName,
                            Language = userLanguage,
                            Timezone = TimeZoneInfo.Local.Id,
                            DateFormat = "dd.MM.yyyy HH:mm:ss",
                            CreatedDate = DateTime.Now,
                            LastLogin = DateTime.Now,
                            PasswordUpdatedDate = DateTime.Now,
                            TwoFactorEnabled = false,
                            IsActive = true,
                            EmailConfirmed = true,
                        };
                        // Create needs a password that passes the validator. The fixed prefix
                        // supplies uppercase, lowercase, digit and symbol, and eight GUID
                        // characters bring the length to twelve.
                        var password = "M@s1" + Guid.NewGuid().ToString().Substring(0, 8);
                        var res = manager.Create(user, password);
                        // If creation fails, no one is signed in and the page renders without a
                        // message.
                        if (res.Succeeded)
                        {
                            log.Debug("SSO USer created successfully");

                            var userIdentity = manager.CreateIdentity(user, DefaultAuthenticationTypes.ApplicationCookie);
                            var ctx = Request.GetOwinContext();
                            var authenticationManag = ctx.Authentication;
                            authenticationManag.SignIn(userIdentity);
                            userLanguage = (string.IsNullOrEmpty(user.Language) ? "en" : user.Language);
                            ResourceConfig.SetLanguageToken(userLanguage);
                            string selectedTheme = (string.IsNullOrEmpty(user.Theme) ? "Material" : user.Theme);
                            GlobalResources.Theme = selectedTheme;
                            user.LastLogin = DateTime.Now;
                            var id = user.PasswordUpdatedDate;
                            if (user.PasswordUpdatedDate == DateTime.MinValue)
                            {
                                user.PasswordUpdatedDate = DateTime.Now;
                            }
                            var res1 = manager.Update(user);
                            // New users go to UserProfile.aspx rather than Default.aspx.
                            Response.Redirect("UserProfile.aspx");
                        }
                    }
                    // UC1-5 Single Dataset Authorization Validation END - Do not remove
                }
                else {
                    // Reached when CheckUniqueEmailLinkedToZeroAccount returns false; the
                    // localized error is shown and no one is signed in.
                    ErrorMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "account_already_linked_error");
                }
            }
            else
            {
                log.Error("Certification validation failed");
                // An assertion that fails isAuthenticated is logged and sent back to Login.aspx.
                Response.Redirect("Login.aspx");
            }
        }
    }
}
/// <summary>
/// Wraps the certificate that loadCert reads from the application root; if loading throws
/// CryptographicException, cert stays null.
/// </summary>
public class Certificate
{
    public X509Certificate2 cert;
    public void loadCert()
    {
        try
        {
            String webRootPath = HttpRuntime.AppDomainAppPath;
            // AppDomainAppPath ends with a path separator, so plain concatenation yields the full
            // file path.
            cert = new X509Certificate2(webRootPath + LoadProperties.certificateFileName);
        }
        catch (CryptographicException e)
        {

        }
    }
}
