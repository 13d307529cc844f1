/*
 * Lets a user who passes the access check signal a restart by toggling a marker file in the CP
 * folder's bin directory. Page_Load reads the session's LPWebFrontend and validates it. It fills
 * the labels on the first request. On a postback it routes the master page's BtnAction to
 * lbRestart_Click. Failures are only logged, so the page gives no error text on screen.
 */
using ActivationServer.AppCode.helper;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using SelvaLix.Impl;
using SelvaLix.service;
using MelriRa;
using MKWeb;
using System;
using System.Configuration;
using System.IO;
using System.Reflection;

public partial class CPRestartService : ActivationServerPage
{
    /// <summary>
    /// Session object for the current user, taken from Session["LPWebFrontend"] on every load;
    /// FillLabels and lbRestart_Click read its Language.
    /// </summary>
    private LPWebFrontend lpwebfrontend;

    static private log4net.ILog log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
    private void FillLabels()
    {
        log.Debug("RestartService.FillLabels called");
        lblHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)CI.Enumerations.LTextPool.ltpCPRestart);
        lblInformation.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)CI.Enumerations.LTextPool.ltpCPRestartInfo);
        lblRestart.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)CI.Enumerations.LTextPool.ltpRestart);
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            lpwebfrontend = (LPWebFrontend) Session["LPWebFrontend"];
            bool intAccessOK = true;
            // The initial true is replaced by IsUserValid's answer; a false result sends the user
            // to Start.aspx with access=denied.
            intAccessOK = IsUserValid(lpwebfrontend, "tls");
            log.Info("CPRestartService.aspx");
            if (intAccessOK)
            {
                // Theme and the sidebar flag are set on every permitted request, postbacks
                // included, before any action runs.
                this.Master.Theme = 2;
                Session["ShowLPWASSidebar"] = "true";
                if (!IsPostBack)
                {
                    this.FillLabels();
                }
                else
                {
                    // Only "restart" does anything; any other BtnAction value is ignored.
                    switch (this.Master.BtnAction)
                    {
                        case "restart":
                            this.lbRestart_Click(sender, e);
                            break;
                    }
                    // The action is cleared after dispatch so a later postback does not run it
                    // again.
                    Master.BtnAction = string.Empty;
                }
            }
            else
            {
                log.Debug("Access Denied!");
                Response.Redirect("Start.aspx?access=denied");
            }
        }
        catch (Exception ex)
        {
            log.Error("CPRestartService.Page_Load causes an exception: ", ex);
        }

    }
    protected void lbRestart_Click(object sender, EventArgs e)
    {

        log.Debug("CPRestartService.Restart called");
        try
        {
            // Outside hosting the id is empty, so the default folder has an empty segment between
            // cpwwwroot and CP; with hosting id h1 the marker becomes
            // E:\cpwwwroot\h1\CP\bin\restartme.txt.
            string hid = ASConfiguration.IsHosting ? ASConfiguration.HostingData.HostingId : "";
            // A non-empty CPFolder app setting replaces the built default entirely.
            string cpFolder = string.IsNullOrEmpty(ConfigurationManager.AppSettings["CPFolder"]) ? $@"E:\cpwwwroot\{hid}\CP" : ConfigurationManager.AppSettings["CPFolder"];
            string signalTextPath = Path.Combine(cpFolder, "bin", "restartme.txt");

            // Each click flips whether the file exists: an existing marker is deleted, a missing
            // one is created empty, so two clicks restore the starting state.
            if (System.IO.File.Exists(signalTextPath))
            {
                System.IO.File.Delete(signalTextPath);
            }
            else
            {
                // Dispose closes the stream File.Create returns, so the empty file is not left
                // open.
                System.IO.File.Create(signalTextPath).Dispose();
            }

            // The confirmation appears only if the file step did not throw; otherwise the
            // exception is logged and lblInfo keeps its text.
            lblInfo.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)CI.Enumerations.LTextPool.ltpCPRestartSaved);
        }
        catch (Exception ex)
        {
            log.Error("Error CP Restart : " + ex);
        }

    }
    /// <summary>
    /// Ends the whole session, not only this page, before sending the user to Login.aspx.
    /// </summary>
    protected void lbLogout_Click(object sender, EventArgs e)
    {
        log.Debug("CP RestartService.Logout called");
        Session.Abandon();
        Response.Redirect("Login.aspx");
    }
    /// <summary>
    /// Typed view of the master page so Theme and BtnAction can be used; a master page of another
    /// type makes the cast throw.
    /// </summary>
    public new ASMaster Master
    {
        get { return (ASMaster)base.Master; }
    }
}

public partial class CPRestartService {
    /// <summary>
    /// Controls bound by name to the page markup; lblInfo carries the restart confirmation.
    /// </summary>
    protected global::System.Web.UI.WebControls.Image imgHeader;
    
    protected global::System.Web.UI.WebControls.Label lblHeader;
    
    protected global::System.Web.UI.WebControls.Label lblInformation;
    
    protected global::System.Web.UI.WebControls.Label lblError;
    
    protected global::System.Web.UI.WebControls.Label lblInfo;
    
    protected global::System.Web.UI.WebControls.Label lblRestart;
}
