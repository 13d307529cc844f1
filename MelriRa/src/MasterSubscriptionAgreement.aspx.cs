/*
 * Shows the master subscription agreement document in a rich-text viewer and records the user's
 * acceptance on the user record held by the session's LPWebFrontend. On the first request
 * Page_Load fills captions, clears both checkboxes, stamps MSADisplayDate if it is still unset and
 * then computes the days left in the 14-day window, so the stamp has to happen before the
 * countdown. Later postbacks are routed through the master page's BtnAction to Save, to cancel or
 * to a redirect to Start.aspx. Save persists the agreement through ASUserService on a fresh MySQL
 * connection and switches the form so that Next appears and Save and Cancel disappear.
 */
using SelvaLix.Domain.Services;
using SelvaLix.Impl;
using SelvaLix.service;
using log4net;
using MKWeb;
using MelriRa;
using PelteLin.NET.Dapper.Domain.Services;
using PelteLinMySQL.NET;
using System;
using System.Reflection;
using DevExpress.Web;
using DevExpress.Web.ASPxRichEdit;
using MySql.Data.MySqlClient;
using PelteLin.NET.Utils;
using ActivationServer.AppCode;

public partial class MasterSubscriptionAgreement : ActivationServerPage
{
    /// <summary>
    /// Reloaded from Session at the start of every Page_Load; every other method here reads the
    /// user record and language from it and assumes it is already set.
    /// </summary>
    private LPWebFrontend lpwebfrontend;
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Per-session database property object, created once with the configured connection string and
    /// reused from Session on later requests.
    /// </summary>
    private SJDBProperty dbp;

    private void Save()
    {
        try
        {
            // Both checkboxes must be ticked; otherwise nothing is written and text 4013 is shown
            // as the error.
            if (chkAgree.Checked && chkAuthorizeUser.Checked)
            {
                try
                {
                    // The agreement time is converted to the user's time zone, and MSADisplayDate
                    // is reset to MinValue so that the next visit to this page makes
                    // SaveMSADisplayDate stamp a new display date.
                    lpwebfrontend.User4Settings.User.AgreementDate = MelriRa.helper.UserTimeZoneHelper.GetUserTimeForNoticeGrid(Session, DateTime.Now);
                    lpwebfrontend.User4Settings.User.MSADisplayDate = DateTime.MinValue;

                    // A new connection is opened for each save and disposed by the using block; it
                    // is opened before the service is built on it.
                    using (MySqlConnection sqlConn = new MySqlConnection(ASConfiguration.ConnectionString))
                    {
                        sqlConn.Open();

                        ASUserService asUserService = new ASUserService(sqlConn);
                        // On success the frontend is flagged as agreed and the form switches to
                        // the acceptance view: confirmation text 4015, plus a link whose URL and
                        // text are both the language-specific agreement link. On failure only a
                        // log entry is written and no error is shown.
                        if (asUserService.Save(lpwebfrontend.User4Settings.User))
                        {
                            log.Info("Agreement date saved successfully");
                            lpwebfrontend.IsMasterSubscriptionAgreementAgreed = true;
                            btnNext.Visible = true;
                            btnCancel.Visible = false;
                            btnSave.Visible = false;
                            lblAccpetanceMsg.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4015);
                            hlMasterAgreement.NavigateUrl = LPWebFrontend.MasterSubscriptionAgreementLink(lpwebfrontend.Language);
                            hlMasterAgreement.Text = LPWebFrontend.MasterSubscriptionAgreementLink(lpwebfrontend.Language);
                            dvAccptnc.Visible = true;
                        }
                        else
                        {
                            log.Error("Secret Access key save failed");
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error("MasterSubscriptionAgreement.Save causes an exception: ", ex);
                    lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "save.failed");
                    lblError.Visible = true;
                }
            }
            else
            {
                lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4013);
                lblError.Visible = true;
            }
        }
        catch (Exception ex)
        {
            log.Error("MSP.Save causes an exception: ", ex);
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            lblError.Visible = true;
        }
    }

    //update msa display date once
    private void SaveMSADisplayDate()
    {
        try
        {
            // Runs only while the date is unset, so the first display is recorded once and kept
            // until Save resets it.
            if (lpwebfrontend.User4Settings.User.MSADisplayDate == DateTime.MinValue)
            {
                try
                {
                    // Set in memory before the database write, so CheckTimeFrameForAgreement sees
                    // the date in this request even if the save fails.
                    lpwebfrontend.User4Settings.User.MSADisplayDate = DateTime.Now;

                    using (MySqlConnection sqlConn = new MySqlConnection(ASConfiguration.ConnectionString))
                    {
                        sqlConn.Open();

                        ASUserService asUserService = new ASUserService(sqlConn);
                        if (asUserService.Save(lpwebfrontend.User4Settings.User))
                        {
                            log.Info("MSA Display Date date saved successfully");
                        }
                        else
                        {
                            log.Error("MSA Display Date save failed");
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error("MasterSubscriptionAgreement.Save causes an exception: ", ex);
                    lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "save.failed");
                    lblError.Visible = true;
                }
            }
        }
        catch (Exception ex)
        {
            log.Error("MSP.Save causes an exception: ", ex);
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            lblError.Visible = true;
        }
    }

    /// <summary>
    /// Captions are looked up by numeric text id in the session language; the Next caption is
    /// upper-cased.
    /// </summary>
    private void FillLabels()
    {
        try
        {
            log.Debug("MasterSubscriptionAgreement.FillLabels");
            lblHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 28);
            lblSave.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4007);
            lblCancel.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 34);
            lblInformation.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4008);
            lblNext.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 187).ToUpper();
            lblNextTop.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4020);
            chkAuthorizeUser.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4009);
            chkAgree.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4010);
        }
        catch (Exception ex)
        {
            log.Error("MSP.FillLabels causes an exception: ", ex);
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            lblError.Visible = true;
        }
    }

    /// <summary>
    /// Called on the initial request, so the form opens with both boxes cleared.
    /// </summary>
    private void UncheckTheBoxes()
    {
        log.Debug("MasterSubscriptionAgreement.UncheckTheBoxes");
        chkAuthorizeUser.Checked = false;
        chkAgree.Checked = false;
    }

    /// <summary>
    /// Method to check the number of days left to accpet the agreement
    /// </summary>
    private void CheckTimeFrameForAgreement()
    {
        try
        {
            // Three cases: with no display date the full 14 days are shown; with a display date
            // earlier than MasterSubscriptionAgreementStartDate 14 days are also shown; otherwise
            // the remaining days are counted from the display date.
            if (lpwebfrontend.User4Settings.User.MSADisplayDate != DateTime.MinValue)
            {
                DateTime msaDisplayDate = lpwebfrontend.User4Settings.User.MSADisplayDate;
                DateTime msaStrtDate = lpwebfrontend.MasterSubscriptionAgreementStartDate;
                // Compare is positive when the start date is later than the display date.
                int intDatecomparison = DateTime.Compare(msaStrtDate, msaDisplayDate);
                if (intDatecomparison > 0)
                {
                    // Text 4017 holds the placeholder "(1)", which is replaced by the day count.
                    lblDaysLeft.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4017).Replace("(1)", "14");
                    lblDaysLeft.Visible = true;
                }
                //calculate time left to accpt the agreement
                else
                {
                    // Convert.ToInt32 rounds TotalDays to the nearest integer, with halves going
                    // to the even value. For example, 3.6 days gives 4 and leaves 10 days, 12.5
                    // gives 12 and leaves 2, and 13.5 gives 14 and leaves 0, which already takes
                    // the expired branch.
                    var timeDifference = DateTime.Now - msaDisplayDate;
                    var daysLeft = 14 - Convert.ToInt32(timeDifference.TotalDays);
                    if (daysLeft > 0)
                    {
                        lblDaysLeft.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4017).Replace("(1)", daysLeft.ToString());
                        lblDaysLeft.Visible = true;
                    }
                    else
                    {
                        // Once the window is over, text 4016 is shown as an error, Cancel is
                        // hidden and Save is shown.
                        lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4016);
                        lblError.Visible = true;
                        btnCancel.Visible = false;
                        btnSave.Visible = true;
                        btnNext.Visible = true;
                    }
                }
            }
            else
            {
                lblDaysLeft.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4017).Replace("(1)", "14");
                lblDaysLeft.Visible = true;
            }
        }
        catch (Exception ex)
        {
            log.Error("MSP.CheckTimeFrameForAgreement causes an exception: ", ex);
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            lblError.Visible = true;
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];
            // The error and info labels are cleared on every request, so only messages raised in
            // this request are displayed.
            lblError.Visible = false;
            lblError.Text = "";
            lblInfo.Visible = false;
            lblInfo.Text = "";

            IsUserValid(lpwebfrontend, "no");
            log.Info("MasterAgreement.aspx");
            Master.Theme = 2;
            Session["ShowLPWASSidebar"] = "true";

            // The session copy is reused if present; otherwise one is created and stored for later
            // requests.
            dbp = Session["dbp"] as SJDBProperty;
            if (dbp == null)
            {
                dbp = new SJDBProperty("", ASConfiguration.ConnectionString);
                Session["dbp"] = dbp;
            }

            // The first-request order matters: SaveMSADisplayDate must run before
            // CheckTimeFrameForAgreement so that a first visit counts from now, giving 14 - 0 = 14
            // days.
            if (!IsPostBack)
            {
                FillLabels();
                UncheckTheBoxes();
                SaveMSADisplayDate();
                CheckTimeFrameForAgreement();
                // Next and the acceptance panel start hidden; a successful Save reveals them.
                btnNext.Visible = false;
                dvAccptnc.Visible = false;
                // The document path comes from the app config key MasterSubscriptionAgreement,
                // with the bundled docx as the default.
                ASPxRichEdit1.Open(SWUtil.getAppConfig("MasterSubscriptionAgreement", "pagecontent\\MasterSubscriptionAgreement.docx", true));
                // The default ribbon is built first so that tabs can be hidden by index; the
                // indices refer to the default tab order, so a change in that layout changes which
                // tabs disappear.
                ASPxRichEdit1.CreateDefaultRibbonTabs(true);
                ASPxRichEdit1.RibbonTabs[1].Visible = false;
                ASPxRichEdit1.RibbonTabs[2].Visible = false;
                ASPxRichEdit1.RibbonTabs[3].Visible = false;
                ASPxRichEdit1.RibbonTabs[4].Visible = false;
                ASPxRichEdit1.RibbonTabs[5].Groups[0].Visible = false;
            }
            else
            {
                // Buttons rendered by the master page report their action through BtnAction rather
                // than through their own click events.
                switch (Master.BtnAction)
                {
                    case "save":
                        lbSave_Click(sender, e);
                        break;
                    case "cancel":
                        lbCancel_Click(sender, e);
                        break;
                    case "next":
                        Response.Redirect("Start.aspx");
                        break;
                    default:
                        break;
                }
                // Cleared so that the next postback does not replay the same action.
                Master.BtnAction = string.Empty;
            }
        }
        catch (Exception ex)
        {
            log.Error("MasterSubscriptionAgreement.Page_Load causes an exception: ", ex);
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            lblError.Visible = true;
        }
    }

    protected void lbSave_Click(object sender, EventArgs e)
    {
        log.Debug("MasterSubscriptionAgreement.Save called");
        Save();
    }

    /// <summary>
    /// Sets IsMasterSubscriptionAgreementAgreed on the frontend, as Save does on success, then goes
    /// to Start.aspx without writing anything to the database.
    /// </summary>
    protected void lbCancel_Click(object sender, EventArgs e)
    {
        log.Debug("MasterSubscriptionAgreement.Cancel called");
        lpwebfrontend.IsMasterSubscriptionAgreementAgreed = true;
        Response.Redirect("Start.aspx");
    }

    /// <summary>
    /// Typed access to the master page's Theme and BtnAction.
    /// </summary>
    public new ASMaster Master { get { return (ASMaster)base.Master; } }
}
