using log4net;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using BririFen.Models;
using System;
using System.Configuration;
using System.Reflection;
using System.Web;
using DevExpress.Web;

namespace BririFen
{
    /// <summary>
    /// This class represents the two factor authentication sign in functionality for the webpage displayed on the site
    /// </summary>
    public partial class TwoFactorAuthenticationSignIn : System.Web.UI.Page
    {
        /// <summary>
        /// Both managers come from the OWIN context of the request that creates the page, so they
        /// are valid only for that request.
        /// </summary>
        private ApplicationSignInManager signinManager;
        private ApplicationUserManager manager;

        //-------------------INITIALIZING CONNECTION STRING-------------------
        private string constring = ConfigurationManager.ConnectionStrings["AS3"].ConnectionString;
        //-------------------INITIALIZING CONNECTION STRING-------------------

        //-------------------LOGGING-------------------
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        //-------------------LOGGING-------------------

        /// <summary>
        /// Constructor for the class, which initializes the managers required
        /// </summary>
        public TwoFactorAuthenticationSignIn()
        {
            //UserManger is responsible for handling operations related to User i.e. access user store, manage password, data claims etc.
            manager = Context.GetOwinContext().GetUserManager<ApplicationUserManager>();
            //UserSignInManager is responsible for handling sign in operations like sign in, sign out etc.
            signinManager = Context.GetOwinContext().GetUserManager<ApplicationSignInManager>();
        }
        /// <summary>
        /// Get and Set the Status Message label
        /// </summary>
        /// <returns>Return the Status Message</returns>
        protected string StatusMessage
        {
            get;
            private set;
        }

        /// <summary>
        /// Method to render the two factor authentication form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // The code is sent only on the first request, so postbacks from the verify and resend
            // buttons do not trigger another send here. "Email Code" must be the same provider
            // name in every call on this page. Otherwise the code that is sent and the code that
            // is checked belong to different providers.
            if (!IsPostBack)
            {
                //Fill fields with language data
                FillLabels();

                //Send the security code, otherwise go back to login
                if (!signinManager.SendTwoFactorCode("Email Code"))
                {
                    // Response.Redirect ends the request here, so nothing below runs when no code
                    // could be sent.
                    Response.Redirect("Login");
                }

                //Find user with user id that is to be used to verify
                var user = manager.FindById(signinManager.GetVerifiedUserId<ApplicationUser>());
                //If user found (not null),
                if (user != null)
                {
                    //Generate security token with given user id
                    var code = manager.GenerateTwoFactorToken(user.Id, "Email Code");
                }
            }
        }


        /// <summary>
        /// Method to fill the front-end with language parameters
        /// </summary>
        protected void FillLabels()
        {
            try
            {
                btnTFA.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "btn_tfa_text");
                btnResendCode.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "btn_tfa_resend_code");
                lblHeader.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "tfa_form");
                txtTFACode.ValidationSettings.RequiredField.ErrorText = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "required_text");
            }
            catch (Exception ex)
            {
                log.Error("Error occured in FillLabels : " + ex);
            }
        }
        /// <summary>
        /// Populates the TFA form layout on load for the page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void TFAFormLayout_Load(object sender, EventArgs e)
        {
            try
            {
                ASPxFormLayout layout = sender as ASPxFormLayout;
                layout.FindItemOrGroupByName("TFAData").Caption = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "tfa_subheader");
                layout.FindItemOrGroupByName("TFA").Caption = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "tfa_text_box");
            }
            catch (Exception ex)
            {
                log.Error("Error occured in LinkEmailFormLayout_Load : " + ex);
            }
        }

        /// <summary>
        /// Method to verify the two factor authentication code
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void VerifyTFA(object sender, EventArgs e)
        {
            var rememberBrowser = false;
            // A missing or unreadable RememberMe value leaves rememberBrowser false. It only
            // decides whether the sign-in cookie persists. The rememberBrowser argument is always
            // false, so this browser is not marked as verified for later sign-ins.
            Boolean.TryParse(Request.QueryString["RememberMe"], out rememberBrowser);
            //Perform two factor authentication sign in for the requested email code
            var result = signinManager.TwoFactorSignIn("Email Code", txtTFACode.Text, isPersistent: rememberBrowser, rememberBrowser: false);
            //Based on the result of two factor sign in,
            switch (result)
            {
                //If the two factor authentication is a success, redirect the page to requested url
                case SignInStatus.Success:
                    IdentityHelper.RedirectToReturnUrl(Request.QueryString["ReturnUrl"], Response);
                    break;
                //If the account is locked out based on too many failed two factor authentication attempt, redirect to account lockout page
                case SignInStatus.LockedOut:
                    // The relative path is resolved against this page's URL.
                    Response.Redirect("Account/Lockout");
                    break;
                //If the two factor authentication failed, show to the user that the sign in failed 
                case SignInStatus.Failure:
                // Any other status, including one that asks for further verification, shows the
                // same message and leaves the user on this page.
                default:
                    ErrorMessage.Text = "Invalid code";
                    ErrorMessage.Visible = true;
                    break;
            }
        }

        /// <summary>
        /// Method to resend the two factor authentication code requested
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ResendCode(object sender, EventArgs e)
        {
            //Send the security code, otherwise go back to login
            if (!signinManager.SendTwoFactorCode("Email Code"))
            {
                // As on first load, the redirect ends the request, so the resent message below is
                // not set.
                Response.Redirect("Login");
            }

            //Find user with user id that is to be used to verify
            var user = manager.FindById(signinManager.GetVerifiedUserId<ApplicationUser>());
            //If user found (not null),
            if (user != null)
            {
                //Generate security token with given user id
                var code = manager.GenerateTwoFactorToken(user.Id, "Email Code");
            }

            InfoMessage.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "tfa_code_resent_msg");
        }

        /// <summary>
        /// Each Identity error goes into ModelState under the empty key, as a page-level error
        /// rather than one tied to a field.
        /// </summary>
        private void AddErrors(IdentityResult result)
        {
            foreach (string error in result.Errors)
            {
                ModelState.AddModelError("", error);
            }
        }
    }
}
