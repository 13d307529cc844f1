/*
 * Creates a single set of eight recovery codes for the logged-in user and hands them over as a
 * text file. Page_Load keeps a SJDBProperty in the session and fills labels on the first request.
 * On postback it routes BtnAction "recoverycodes" to GenerateRecoveryCodes and "next" to
 * GoToHomeAfterGeneratingCodes. Both steps key off the user's RecoveryCodesOpen value: codes are
 * generated only while it is empty, and the user may move on only once it is set. So "next" works
 * only after a successful generation. Each step catches its own exceptions, logs them and shows a
 * generic error in lblError.
 */
using ActivationServer.AppCode.helper;
using SelvaLix.Domain.Services;
using SelvaLix.Impl;
using SelvaLix.service;
using MelriRa;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text;
using PelteLinMySQL.NET;

public partial class RecoveryCodes : ActivationServerPage
{
    private LPWebFrontend lpwebfrontend;
    private EmailSetting esObj = null;
    /// <summary>
    /// Per-session property object, reused across requests through Session["dbp"].
    /// </summary>
    private SJDBProperty dbp;
    static private log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

    private void FillLabels()
    {
        try
        {
            log.Debug("TwoFactorAuth.FillLabels called");
            lblInformation.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)CI.Enumerations.LTextPool.ltpSecurityCodesInfo);
            lblRecoveryCodes.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)CI.Enumerations.LTextPool.ltpGenerateSecurityCodes);
            lblNext.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)CI.Enumerations.LTextPool.ltpNext).ToUpper();

        }
        catch (Exception ex)
        {
            log.Error("RecoveryCodes.FillLabels causes an exception: ", ex);
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            lblError.Visible = true;
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];
            log.Info("RecoveryCodes.aspx");
            Master.Theme = 2;
            Session["ShowLPWASSidebar"] = "true";
            // The as cast yields null when the entry is missing or of another type; a new one is
            // then built from ASConfiguration.ConnectionString and stored.
            dbp = Session["dbp"] as SJDBProperty;
            if (dbp == null)
            {
                dbp = new SJDBProperty("", ASConfiguration.ConnectionString);
                Session["dbp"] = dbp;
            }

            if (!IsPostBack)
            {
                FillLabels();
            }
            else
            {
                switch (Master.BtnAction)
                {
                    case "recoverycodes":
                        GenerateRecoveryCodes();
                        break;
                    case "next":
                        GoToHomeAfterGeneratingCodes();
                        break;
                }
                Master.BtnAction = string.Empty;
            }
        }
        catch (Exception ex)
        {
            log.Error("RecoveryCodes.Page_Load causes an exception: ", ex);
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            lblError.Visible = true;
        }
    }

    private void GoToHomeAfterGeneratingCodes()
    {
        try
        {
            // A non-empty RecoveryCodesOpen shows codes were created, so the notification mail
            // goes out before the redirect to Start.aspx; otherwise the user stays and is told no
            // codes exist yet.
            if (!string.IsNullOrEmpty(lpwebfrontend.userloggedin.User.RecoveryCodesOpen))
            {
                SendTFAEmail();
                Response.Redirect("Start.aspx");
            }
            else
            {
                lblInfo.Visible = true;
                lblInfo.Text = lblInfo.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)CI.Enumerations.LTextPool.ltpEmptyRecoveryCodesInfo);
            }
        }
        catch (Exception ex)
        {
            log.Error("RecoveryCodes.GoToHomeAfterGeneratingCodes causes an exception: ", ex);
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            lblError.Visible = true;
        }
    }

    private void GenerateRecoveryCodes()
    {
        try
        {
            // This guard stops existing codes from being overwritten; when codes are already
            // present the user only sees the existing-codes notice.
            if (string.IsNullOrEmpty(lpwebfrontend.userloggedin.User.RecoveryCodesOpen))
            {
                List<string> recoveryCodesList = new List<string>();
                //create 8 recovery codes
                for (int run = 1; run <= 8; run++)
                {
                    // A GUID without hyphens is 32 hex digits, and the first 8 form one code, e.g.
                    // 3f2a9c1e...; the eight codes are not checked against each other for
                    // duplicates.
                    recoveryCodesList.Add(Guid.NewGuid().ToString().Replace("-", "").Substring(0, 8));
                }
                //generate textfile
                string userDirectory =  Session["UserDirectory"].ToString(); // Path to Directory
                string userName = lpwebfrontend.userloggedin.User.Username;
                string fileName = userName + "_ActivationServer_RecoveryCodes.txt";
                // fitPath's result is joined directly to the file name; user admin gives
                // admin_ActivationServer_RecoveryCodes.txt.
                string fileNamePath = SWUtil.fitPath(userDirectory) + fileName;
                // File.CreateText replaces an existing file of that name. The file is written
                // before the database save, so it stays on disk even if the save fails.
                using (StreamWriter ssWriter = File.CreateText(fileNamePath))
                {
                    foreach (string recoveryCode in recoveryCodesList)
                    {
                        ssWriter.WriteLine(recoveryCode);
                    }
                    ssWriter.Close();
                }
                //update recoverycodes field and save in db
                StringBuilder recoveryCodesStringBuilder = new StringBuilder();
                foreach (string recoveryCode in recoveryCodesList)
                {
                    // Every code is followed by a semicolon, so codes a1 and b2 are stored as
                    // "a1;b2;" with a trailing separator.
                    recoveryCodesStringBuilder.Append(recoveryCode + ";");
                }
                // Both in-session user copies get the same value; User4Settings.User is the one
                // saved, while userloggedin.User is what the guards above read.
                lpwebfrontend.User4Settings.User.RecoveryCodesOpen = recoveryCodesStringBuilder.ToString();
                lpwebfrontend.userloggedin.User.RecoveryCodesOpen = recoveryCodesStringBuilder.ToString();

                using (var conn = new MySqlConnection(ASConfiguration.ConnectionString))
                {
                    conn.Open();
                    var userService = new ASUserService(conn);
                    if (userService.Save(lpwebfrontend.User4Settings.User, null))
                    {
                        log.Info("Recovery Codes saved successfully");
                        // The file goes to the browser only after the save succeeded.
                        LPWebFrontend.ForceDownload(Response, fileNamePath, fileName);
                    }
                    else
                    {
                        log.Error("Recovery Codes save failed");
                        // Resetting both copies to null reopens the guard for another attempt and
                        // keeps "next" blocked.
                        lpwebfrontend.User4Settings.User.RecoveryCodesOpen = null;
                        lpwebfrontend.userloggedin.User.RecoveryCodesOpen = null;
                        lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
                        lblError.Visible = true;
                    }
                }
            }
            else
            {
                lblInfo.Visible = true;
                lblInfo.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)CI.Enumerations.LTextPool.ltpExistingRecoveryCodesInfo);
            }
        }
        catch (Exception ex)
        {
            log.Error("RecoverCodes.GenerateRecoveryCodes causes an exception: ", ex);
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            lblError.Visible = true;
        }
    }

    /// <summary>
    /// Sends the notification mail only when the user has an email address. Any failure is logged
    /// and swallowed, so the caller's redirect still happens.
    /// </summary>
    protected void SendTFAEmail()
    {
        try
        {
            string emailReceiver = lpwebfrontend.userloggedin.User.eMail;
            
            if (!string.IsNullOrEmpty(emailReceiver))
            {
                string language = lpwebfrontend.Language;
                string pathToTemplate = Server.MapPath("~/pagecontent/emailtemplates/" + language + "/tfa_enabled.html");
                // Falls back to the english template when no template exists for the session
                // language.
                if (!File.Exists(pathToTemplate)) pathToTemplate = Server.MapPath("~/pagecontent/emailtemplates/english/tfa_enabled.html");

                // The greeting name is LastName, or Username when LastName is empty.
                string receiver = string.IsNullOrEmpty(lpwebfrontend.userloggedin.User.LastName) ? lpwebfrontend.userloggedin.User.Username : lpwebfrontend.userloggedin.User.LastName;
                // The login link reuses the current request URL with the page name swapped, so
                // .../RecoveryCodes.aspx?x=1 becomes .../Login.aspx?x=1.
                string loginUrl = Request.Url.OriginalString.Replace("RecoveryCodes.aspx", "Login.aspx");
                string subject = LanguageCollection.getTextForID(lpwebfrontend.Language, (int) CI.Enumerations.LTextPool.ltpSecurityCodesGeneratedMailSubject); 
                string username = lpwebfrontend.userloggedin.User.Username;
                string htmlBody = SendHtmlEmailHelper.PopulateBody(username, emailReceiver, receiver, loginUrl, pathToTemplate, null, null);
                SendHtmlEmailHelper.SendHtmlFormattedEmail(Session, subject, htmlBody, emailReceiver);
            }
        }
        catch (Exception ex)
        {
            log.Error("error during mail handling SendTFAEmail: ", ex);
        }
    }
}

public partial class RecoveryCodes {
    /// <summary>
    /// Controls bound by name to the page markup; lblInfo and lblError carry the status messages
    /// set above.
    /// </summary>
    protected global::System.Web.UI.WebControls.Image imgHeader;
    
    protected global::System.Web.UI.WebControls.Label lblHeader;
    
    protected global::System.Web.UI.WebControls.Label lblError;
    
    protected global::System.Web.UI.WebControls.Label lblInfo;
    
    protected global::System.Web.UI.WebControls.Label lblInformation;
    
    protected global::System.Web.UI.WebControls.Label lblRecoveryCodes;
    
    protected global::System.Web.UI.WebControls.Label lblNext;
    
    /// <summary>
    /// Typed view of the master page so Theme and BtnAction can be used.
    /// </summary>
    public new ASMaster Master {
        get {
            return ((ASMaster)(base.Master));
        }
    }
}
