/*
 * Runs the two-factor sign-in step for the user held in the session's "LPWebFrontend" object,
 * using the Google.Authenticator library. On the first GET, a user with no stored secret gets a
 * new secret, shown as a QR code and a manual key, and the secret is kept in ViewState. On
 * postback the master page's "validate" action runs the check. The code is first tried as an
 * authenticator PIN against the stored secret or the ViewState one. Failing that, it is tried as a
 * one-time recovery code. Both the first save of the secret and the use of a recovery code write
 * the user record back through ASUserService.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using log4net;
using System.Web.Services;
using System.Web.UI.WebControls.WebParts;
using MySql.Data.MySqlClient;
using SelvaLix.service;
using Google.Authenticator;

public partial class TwoFactorAuth : ActivationServerPage
{

    #region Logging

    // This is the logger for this page
    private static readonly ILog log =
       LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    #endregion


    /// <summary>
    /// Re-read from the session on every Page_Load, so the handlers further down depend on
    /// Page_Load having run first in the same request.
    /// </summary>
    private MelriRa.LPWebFrontend lpwebfrontend;
    /// <summary>
    /// Kept in the session under "dbp" so later requests reuse the same instance instead of
    /// building a new one.
    /// </summary>
    private PelteLinMySQL.NET.SJDBProperty dbp;

    /// <summary>
    /// Fill the labels
    /// </summary>
    private void FillLabels()
    {
        try
        {
            log.Debug("TwoFactorAuth.FillLabels called");
            // Each label's text is looked up by a numeric text ID in the language of the logged-in
            // front end.
            this.lblManualCode.Text = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 3186);
            this.lblSetupQRCode.Text = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 3187);
            this.lblValidateButton.Text = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 3184);
            this.lblValidateCode.Text = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 3185);
            this.lblInformation.Text = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 3189);
            this.lblValidateInformation.Text = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 3191);
            this.lblDwonloadlnk.Text = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 4001);
            this.hlGoogleAuthDwnld.Text = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 4002);
            // The download link's target is chosen per language, like the label texts.
            this.hlGoogleAuthDwnld.NavigateUrl = MelriRa.LPWebFrontend.AuthenticatorAppDownloadLink(this.lpwebfrontend.Language);

        }
        catch (Exception ex)
        {
            // Labels filled before a failing lookup keep their text, and the rest keep their
            // markup defaults.
            log.Error("TFA.FillLabels causes an exception: ", ex);
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            lblError.Visible = true;
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {

            // Every later step dereferences this object, so a missing session entry ends up in the
            // catch block below.
            lpwebfrontend = (MelriRa.LPWebFrontend)Session["LPWebFrontend"];
            log.Info("TwoFactorAuth.aspx");
            this.Master.Theme = (int)ASMaster.Themes.Black;
            Session["ShowLPWASSidebar"] = "true";
            dbp = Session["dbp"] as PelteLinMySQL.NET.SJDBProperty;
            // Created only once per session from the configured connection string, then cached.
            if (dbp == null)
            {
                dbp = new PelteLinMySQL.NET.SJDBProperty("",
                    SelvaLix.service.ASConfiguration.ConnectionString);
                Session["dbp"] = dbp;
            }

            // Secret generation and QR setup happen only on the initial GET, so a postback never
            // replaces a secret the user has already scanned.
            if (!IsPostBack)
            {
                FillLabels();
                
                string Username = lpwebfrontend.userloggedin.User.Username;
                string SecretAccessKeyOpen = lpwebfrontend.userloggedin.User.SecretAccessKeyOpen;
                // The hidden field is always emptied. The new secret travels between requests only
                // through ViewState.
                hfSecretAccessKey.Value = string.Empty;

                // Users who already have a stored secret skip setup and see only the code entry.
                if (string.IsNullOrEmpty(SecretAccessKeyOpen))
                {
                    // A GUID without dashes is 32 hex digits. Keeping the first 10 gives a
                    // 10-character hex secret.
                    SecretAccessKeyOpen = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 10); // not more than 16 letters 

                    TwoFactorAuthenticator tfa = new TwoFactorAuthenticator();

                    // Outside the supervisor account, the account label becomes "Username -
                    // HostingId", so the same user name on different hostings shows as separate
                    // entries in the authenticator app.
                    if (ASConfiguration.HostingData != null && Username != "supervisor")
                    {
                        Username = Username + " - " + ASConfiguration.HostingData.HostingId;
                    }

                    // The issuer shown in the app is "Activation Server", and the QR image is
                    // requested at 300 by 300 pixels.
                    var setupInfo = tfa.GenerateSetupCode("Activation Server", Username, SecretAccessKeyOpen, 300, 300);

                    string qrCodeImageUrl = setupInfo.QrCodeSetupImageUrl;
                    string manualEntryKey = setupInfo.ManualEntryKey;

                    imgQrCode.ImageUrl = qrCodeImageUrl;
                    lblManualSetupCode.Text = manualEntryKey;

                    // Set the viewstate after posting 
                    ViewState["SecretAccessKeyOpen"] = SecretAccessKeyOpen;
                }

            }
            else
            {
                // Master page button clicked event 
                switch (Master.BtnAction)
                {
                    // The validate button sits on the master page, so its click arrives as a
                    // postback carrying Master.BtnAction instead of a direct event.
                    case "validate":
                        btnValidate_Click(sender, e);
                        break;
                }
                // Cleared after handling, so a later postback with no button press does not run
                // the validation again.
                Master.BtnAction = string.Empty;
            } // else if (!IsPostBack)

        }
        catch (Exception ex)
        {
            log.Error("TwoFctorAuthentication.Page_Load causes an exception: ", ex);
            // If the session object was missing, this line dereferences null again inside the
            // handler.
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            lblError.Visible = true;
        }
    } // Page Load Ends

    /// <summary>
    /// Entering into the Oboard when correct code is entered
    /// And storing the secretAccessKey
    /// </summary>
    protected void btnValidate_Click(object sender, EventArgs e)
    {
        try
        {
            TwoFactorAuthenticator tfa = new TwoFactorAuthenticator();
            // The stored secret takes priority. The ViewState secret from the first GET applies
            // only while the user has none stored yet.
            string SecretAccessKeyOpen = string.IsNullOrEmpty(lpwebfrontend.userloggedin.User.SecretAccessKeyOpen)
                ? Convert.ToString(ViewState["SecretAccessKeyOpen"])
                : lpwebfrontend.userloggedin.User.SecretAccessKeyOpen;

            // The library compares the entered text with the codes derived from this secret for
            // the current time.
            bool validPin = tfa.ValidateTwoFactorPIN(SecretAccessKeyOpen, txtCode.Text);

            // The default target applies to every success path except a first enrollment whose
            // save succeeds.
            string RecoverCodesResult = "Start.aspx";

            if (validPin)
            {
                // First enrollment: the secret is persisted only once a PIN made from it has
                // proven correct.
                if (string.IsNullOrEmpty(lpwebfrontend.userloggedin.User.SecretAccessKeyOpen))
                {
                    // Store the secret access key on the first login with that user
                    lpwebfrontend.User4Settings.User.SecretAccessKeyOpen = SecretAccessKeyOpen;

                    using (MySqlConnection conn = new MySqlConnection(ASConfiguration.ConnectionString))
                    {
                        conn.Open();
                        SelvaLix.Domain.Services.ASUserService service = new SelvaLix.Domain.Services.ASUserService(
                            conn);
                        // The recovery-codes page is reached only when the save succeeds. A failed
                        // save still lets the user in through Start.aspx.
                        if (service.Save(lpwebfrontend.User4Settings.User))
                        {
                            log.Info("Secret Access key saved successfully");
                            RecoverCodesResult = "RecoveryCodes.aspx";
                        }
                        else
                        {
                            log.Error("Secret Access key save failed");
                        }
                    }
                }

                lblValidationResult.Text = txtCode.Text + " is a valid PIN at UTC time " + DateTime.UtcNow.ToString();
                lblValidationResult.ForeColor = Color.Green;
                // Cleared before the redirect, so later pages treat the second factor as satisfied
                // for this session.
                lpwebfrontend.IsTwoFactorAuthRequired = false;
                Response.Redirect(RecoverCodesResult);

            } // if (validPin)
            else
            {
                // Validate the recovery codes if google auth pin is not matches
                bool ValidPincode = ValidateCodeUsingRecoveryCodes(txtCode.Text);

                // On the recovery-code path RecoverCodesResult is still "Start.aspx", because it
                // is only changed inside the PIN branch.
                if (ValidPincode)
                {
                    lpwebfrontend.IsTwoFactorAuthRequired = false;
                    Response.Redirect(RecoverCodesResult);
                }
                else
                {
                    // A failed attempt shows the entered text with the current UTC time, and the
                    // user stays on the page.
                    lblValidationResult.Text = txtCode.Text + " is not a valid PIN at UTC time " + DateTime.UtcNow.ToString();
                    lblValidationResult.ForeColor = Color.Red;
                }
            }

        }
        catch (Exception ex)
        {

            log.Error("BtnValidateTFA_Click.Page_Load causes an exception: ", ex);
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            lblError.Visible = true;
        }
    }

    /// <summary>
    /// Validating with the recovery codes
    /// </summary>
    /// <param name="inputCode"></param>
    /// <returns></returns>
    private bool ValidateCodeUsingRecoveryCodes(string inputCode)
    {
        // Starts false. Any exception while matching or updating also leaves the result false.
        bool isValid = false;

        try
        {
            string[] RecoveryCodes = null;
            // Recovery codes are stored as one semicolon-separated string on the logged-in user.
            string CurrentCodes = lpwebfrontend.userloggedin.User.RecoveryCodesOpen;

            if (!string.IsNullOrEmpty(CurrentCodes))
            {
                // A string like "A1;B2;C3;" splits into "A1", "B2", "C3" and a trailing empty
                // entry.
                RecoveryCodes = CurrentCodes.Split(';');
                bool matchedCode = false;

                foreach (var code in RecoveryCodes)
                {

                    // The match is exact and case-sensitive. The IsNullOrEmpty check stops empty
                    // input from matching the trailing empty entry.
                    if (inputCode == code && !string.IsNullOrEmpty(inputCode))
                    {
                        matchedCode = true;
                        // The code is consumed before true is returned, so each recovery code
                        // works only once.
                        UpdateRecoveryCodes(code, RecoveryCodes);
                        break;
                    }
                }

                if (matchedCode == true)
                    isValid = true;
            }

        }
        catch (Exception ex)
        {
            log.Error("TFA.ValidateCodeUsingRecoveryCodes causes an exception: ", ex);
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            lblError.Visible = true;
        }
        return isValid;
    }

    /// <summary>
    /// Change the recovery codes after using the recovery code 
    /// </summary>
    /// <param name="CodeToDelete"></param>
    /// <param name="CurrentCodes"></param>
    private void UpdateRecoveryCodes(string CodeToDelete, string[] CurrentCodes)
    {
        try
        {
            // Rebuilds the list without the used code. Using "B2" from "A1;B2;C3;" yields
            // "A1;C3;".
            StringBuilder codes = new StringBuilder();

            foreach (var code in CurrentCodes)
            {
                // Every entry equal to the used code is dropped, and so are empty entries.
                // Duplicates of the same code are therefore all removed together.
                if (CodeToDelete != code && !string.IsNullOrEmpty(code))
                {
                    codes.Append(code + ";");
                }
            }

            lpwebfrontend.User4Settings.User.RecoveryCodesOpen = codes.ToString();
            // Both in-memory user copies are updated, so a failed save below still blocks the code
            // for the rest of this session.
            lpwebfrontend.userloggedin.User.RecoveryCodesOpen = codes.ToString();

            using (MySqlConnection conn = new MySqlConnection(ASConfiguration.ConnectionString))
            {
                conn.Open();
                SelvaLix.Domain.Services.ASUserService service = new SelvaLix.Domain.Services.ASUserService(conn);
                // A failed save is only logged and does not change the result that
                // ValidateCodeUsingRecoveryCodes returns.
                if (service.Save(lpwebfrontend.User4Settings.User))
                {
                    log.Info("Recovery Codes updated successfully");
                }
                else
                {
                    log.Error("Recovery Codes Update failed");
                }
            }

        }
        catch (Exception ex)
        {
            log.Error("TFA.UpdateRecoveryCodes causes an exception: ", ex);
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            lblError.Visible = true;
        }
    }

    /// <summary>
    /// Typed access to the master page
    /// </summary>
    public new ASMaster Master
    {
        // The cast gives typed access to ASMaster members such as Theme and BtnAction. It fails if
        // the page runs under a different master.
        get { return (ASMaster)base.Master; }
    }

} // TwoFctorAuthentication Class Ends
