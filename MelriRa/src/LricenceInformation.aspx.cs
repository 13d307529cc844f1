/*
 * Shows what a licence key contains, for admin users only. Page_Load takes the front-end object
 * from session, clears the error and result labels on every request, and sends anyone who is not
 * an admin to Start.aspx. Label texts are loaded in the current language only on the first
 * request; on postbacks they keep their values. The analyse button tries the trimmed key against
 * each configured project and shows either the first successful analysis or every project's error.
 */
using System;
using System.Collections.Generic;
using System.Web.Security;

using System.Data.SqlClient;
using System.Drawing;
using System.Web.UI.HtmlControls;

using SelvaLix.Impl;
using MelriRa;
using log4net;
using System.IO.Compression;
using System.Reflection;
using SelvaLix.service;

public class LicenceInformation : ActivationServerPage
{
    protected System.Web.UI.WebControls.Image imgHeader;
    protected System.Web.UI.WebControls.Label lblHeader;
    protected System.Web.UI.WebControls.Label lblError;
    protected System.Web.UI.WebControls.Label lblInformation;
    protected System.Web.UI.WebControls.Label lblSubHeader;
    protected System.Web.UI.WebControls.Label lblReqInfo;
    protected System.Web.UI.WebControls.Label lblKey;
    protected System.Web.UI.WebControls.TextBox tbKey;
    protected System.Web.UI.WebControls.RequiredFieldValidator rfvKey;
    protected System.Web.UI.WebControls.Button btnAnalyseKey;
    protected System.Web.UI.WebControls.Button btnCancel;
    protected System.Web.UI.WebControls.Label lblResult;

    private LPWebFrontend lpwebfrontend;

    private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Hides the base Master with a typed cast, so this page needs an ASMaster master page or the
    /// cast throws.
    /// </summary>
    new public ASMaster Master
    {
        get { return (ASMaster)base.Master; }
    }

    private void FillLabels()
    {
        log.Debug("Import.FillLabels called");

        lblHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 28);

        lblReqInfo.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 11);

        lblSubHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 317);
        lblInformation.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 318);

        // The spaces around the language text pad the button caption on both sides.
        btnAnalyseKey.Text = " " + LanguageCollection.getTextForID(lpwebfrontend.Language, 316) + " ";
        btnCancel.Text = " " + LanguageCollection.getTextForID(lpwebfrontend.Language, 34) + " ";

        lblKey.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 39) + ":";
        // The validator's message uses the same field-name text as lblKey, so both name the field
        // alike.
        rfvKey.ErrorMessage = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", LanguageCollection.getTextForID(lpwebfrontend.Language, 39));
    }

    private void AnalyseKey()
    {
        lblResult.Visible = true;
        // The key is read with the secure key of each configured project until one project reads it.
        List<string> errors = new List<string>();
        foreach (WebProject project in ASConfiguration.Projects)
        {
            Dictionary<string, string> analysis = KeyGeneration.analyzeKeyForProject(project.Projectname, tbKey.Text.Trim(), lpwebfrontend.Language);
            // An "**ERROR**" entry marks a project that could not read the key; its message is
            // kept and the next project is tried.
            if (analysis.ContainsKey("**ERROR**"))
            {
                errors.Add(analysis["**ERROR**"]);
                continue;
            }
            foreach (KeyValuePair<string, string> line in analysis)
            {
                // lblResult starts empty because Page_Load clears it before this click handler
                // runs, so only this project's lines appear.
                lblResult.Text += line.Key + ": " + line.Value + "<br />";
            }
            // Returning here leaves the result visible and skips the error display.
            return;
        }
        // Reached when no project read the key; with no projects configured, the error list is
        // empty and lblError shows empty text.
        lblResult.Visible = false;
        lblError.Text = string.Join("<br />", errors);
        lblError.Visible = true;
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {

            lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];

            lblError.Visible = false;
            lblError.Text = "";
            lblResult.Text = "";
            lblResult.Visible = false;

            // The initial true is always overwritten by the role check.
            bool valid = true;

            valid = IsUserValid(lpwebfrontend, "admin");
            log.Info("LPWASLicenceInformation.aspx");

            Master.Theme = 2;


            Session["ShowLPWASSidebar"] = "true";

            if (valid)
            {
                if (!IsPostBack)
                {
                    FillLabels();
                }
            }
            else
            {
                log.Debug("Access Denied!");
                // Response.Redirect ends the request with a ThreadAbortException, which the first
                // catch rethrows so the general handler does not log it as an error.
                Response.Redirect("Start.aspx?access=denied");
            }
        }
        catch (System.Threading.ThreadAbortException)
        {
            // the redirect to Login or Start ends the request
            throw;
        }
        catch (Exception ex)
        {
            log.Error("LicenseInformation.Page_Load causes an exception: ", ex);
            // The error text needs the session's language, so without a front-end object only the
            // log entry remains.
            if (lpwebfrontend != null)
            {
                lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
                lblError.Visible = true;
            }
        }
    }

    protected void btnAnalyseKey_Click(object sender, EventArgs e)
    {
        AnalyseKey();
    }

    protected void btnCancel_Click(object sender, EventArgs e)
    {
        log.Debug("Import.Cancel called");

        // This redirect has no try block, so its request-ending exception passes straight to
        // ASP.NET.
        Response.Redirect("Start.aspx");
    }
}
