/*
 * Lets an admin view and edit the mail server settings held in a session-cached
 * MelriRa.EmailSetting object. Page_Load takes the frontend object from session, checks admin
 * rights, and reuses or creates the setting object. On the first request it fills the localized
 * labels and loads the stored configuration into the textboxes. On postback, the master page's
 * BtnAction chooses save or cancel. Save copies the textboxes into the setting object, validates
 * port and password, and writes the configuration only if every check passed.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using SelvaLix.Impl;

public class EmailSettings : ActivationServerPage
{
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Taken from session at the start of Page_Load. It supplies the language for every text
    /// lookup, so it must be set before FillLabels or either click handler runs.
    /// </summary>
    MelriRa.LPWebFrontend lpwebfrontend;

    /// <summary>
    /// Hides the base Master property to give typed access to ASMaster's Theme and BtnAction. The
    /// cast throws if the page runs under a master of another type.
    /// </summary>
    public new ASMaster Master
    {
        get { return (ASMaster)base.Master; }

    }

    protected System.Web.UI.WebControls.Image imgHeader;
    protected System.Web.UI.WebControls.Label lblHeader;
    protected System.Web.UI.WebControls.Label lblInformation;
    protected System.Web.UI.WebControls.Label lblError;
    protected System.Web.UI.WebControls.Label lblSubHeader;
    protected System.Web.UI.WebControls.TextBox tbServer;
    protected System.Web.UI.WebControls.Label lblServer;
    protected System.Web.UI.WebControls.TextBox tbPort;
    protected System.Web.UI.WebControls.Label lblPort;
    protected System.Web.UI.WebControls.TextBox tbAccount;
    protected System.Web.UI.WebControls.Label lblAccount;
    protected System.Web.UI.WebControls.TextBox tbPassword;
    protected System.Web.UI.WebControls.Label lblPassword;
    protected System.Web.UI.WebControls.TextBox tbRepetition;
    protected System.Web.UI.WebControls.Label lblRepetition;
    protected System.Web.UI.WebControls.TextBox tbSender;
    protected System.Web.UI.WebControls.Label lblSender;
    protected System.Web.UI.WebControls.Label lblSave;
    protected System.Web.UI.WebControls.Label lblCancel;
    protected System.Web.UI.WebControls.HiddenField hfTmp;

    /// <summary>
    /// Shared across requests through the "EmailSettings" session key. Values copied in by
    /// lbSave_Click therefore stay in session even when validation or writing fails.
    /// </summary>
    private MelriRa.EmailSetting esObj;


    /// <summary>
    /// Sets all Labels to the current language
    /// </summary>
    private void FillLabels()
    {
        log.Debug("UsrSets.FillLabels called");
        // Each label's text is looked up by a numeric ID in the frontend's current language.
        lblHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 28);
        lblSubHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 349);
        lblInformation.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 350);
        lblSave.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 72);
        lblCancel.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 34);
        lblServer.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 494);
        lblPort.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 358);
        lblAccount.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 359);
        lblPassword.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 2);
        lblRepetition.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 25);
        lblSender.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 360);
    }

    /// <summary>
    /// Fills the textboxes
    /// </summary>
    private void FillTextboxes()
    {
        tbServer.Text = esObj.Server;
        // Save stores -1 for an empty or invalid port. Any port of zero or less is shown as an
        // empty box rather than, for example, "-1".
        if (esObj.Port > 0)
        {
            tbPort.Text = esObj.Port.ToString();
        }
        else
        {
            tbPort.Text = "";
        }
        tbAccount.Text = esObj.Account;
        tbPassword.Text = esObj.Password;
        hfTmp.Value = esObj.Password;
        tbSender.Text = esObj.Sender;
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        lpwebfrontend = (MelriRa.LPWebFrontend)Session["LPWebFrontend"];
        // The error label keeps its text and visibility across postbacks through view state. It is
        // reset here so an earlier message does not linger.
        lblError.Visible = false;
        lblError.ForeColor = System.Drawing.Color.Red;
        lblError.Text = "";

        // Users who fail the "admin" check are redirected to Start.aspx with access=denied, and
        // the page does nothing else.
        bool isValid = IsUserValid(lpwebfrontend, "admin");

        log.Info("EmailSettings.aspx");
        if (isValid)
        {
            Master.Theme = 2;
            Session["ShowLPWASSidebar"] = "true";
            // The as cast yields null both when the key is missing and when it holds another type.
            // In either case a new setting object is stored under the key.
            if (Session["EmailSettings"] as MelriRa.EmailSetting == null)
            {
                esObj = new MelriRa.EmailSetting();
                Session.Add("EmailSettings", esObj);
            }
            else
            {
                esObj = Session["EmailSettings"] as MelriRa.EmailSetting;
            }

            if (!IsPostBack)
            {
                FillLabels();
                // The labels are filled either way. ReadConfiguration's result only decides
                // between filling the textboxes and showing an error.
                if (esObj.ReadConfiguration())
                {
                    FillTextboxes();
                }
                else
                {
                    lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 361);
                    lblError.Visible = true;
                }
            }
            else
            {
                // Save and cancel reach the page through the master's BtnAction string. An empty
                // or unknown value runs neither handler.
                switch (Master.BtnAction)
                {
                    case "save":
                        lbSave_Click(sender, e);
                        break;
                    case "cancel":
                        lbCancel_Click(sender, e);
                        break;
                }
                // Cleared after dispatch so that a later postback does not repeat the same action.
                Master.BtnAction = String.Empty;
            }
        }
        else
        {
            log.Debug("Access Denied!");
            Response.Redirect("Start.aspx?access=denied");
        }
    }

    protected void lbSave_Click(object sender, EventArgs e)
    {
        log.Debug("EmailSets.Cancel called");
        bool isvalid = true;
        esObj.Server = tbServer.Text;
        // Convert.ToInt32 throws on text such as "abc" or "99999999999". The port then becomes -1
        // and the write is blocked.
        if(tbPort.Text != "")
        {
            try
            {
                esObj.Port = Convert.ToInt32(tbPort.Text);
            }
            catch (Exception)
            {
                lblError.Text = SelvaLix.service.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", lblPort.Text.Replace(":", string.Empty), LanguageCollection.getTextForID(lpwebfrontend.Language, 61));
                lblError.Visible = true;
                esObj.Port = -1;
                isvalid = false;
            }
        }
        else
        {
            esObj.Port = -1;
        }

        esObj.Account = tbAccount.Text;
        // The repetition is checked only when the password box differs from the stored password.
        // For example, with "a" stored and "a" in the box, an empty repetition passes.
        if (esObj.Password != tbPassword.Text)
        {
            if (tbPassword.Text == tbRepetition.Text)
            {
                esObj.Password = tbPassword.Text;
            }
            else
            {
                lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 29);
                lblError.Visible = true;
                isvalid = false;
            }
        }
        esObj.Sender = tbSender.Text;

        // Invalid values have already been copied into esObj at this point. Only the write to the
        // configuration is skipped.
        if (isvalid)
        {
            if (esObj.WriteConfiguration())
            {
                lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,363);
                // The success message reuses the error label in green. Page_Load sets the label
                // back to red on the next request.
                lblError.ForeColor = System.Drawing.Color.ForestGreen;
                lblError.Visible = true;
            }
            else
            {
                lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 362);
                lblError.Visible = true;
            }
        }
        
    }

    protected void lbCancel_Click(object sender, EventArgs e)
    {
        log.Debug("EmailSets.Cancel called");
        // Leaves the page without writing anything. Values already copied into the session object
        // stay there.
        Response.Redirect("Start.aspx");
    }
}
