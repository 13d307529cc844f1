/*
 * Two portal pages share this file: EditKey lists the computers that hold one licence activation
 * and lets the signed-in user release them, and DownloadLinks lists a project's download URLs. In
 * EditKey the activation id arrives in the MKWebRF_idWASActivation request parameter,
 * gvDeactivate_BeforePerformDataSelect turns it into a MySQL query for the SqlDataSource, and the
 * formatting handlers shape each row. Removing a row, singly or as a selection, goes through
 * Deactivate, which checks ownership, asks the application-wide WSWorker to free the slot and then
 * records an automated notice. DownloadLinks resolves the pname query string to a project and
 * binds that project's download aggregate to its grid.
 */
using Project = SelvaLix.service.WebProject;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.BObjects;
using SelvaLix.Domain.Services;
using SelvaLix.service;
using SelvaLix.Impl;
using BririFen.Helpers;
using BririFen.Models;
using DevExpress.Web;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Reflection;
using System.Web.UI.HtmlControls;
using log4net;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using System.Web;

namespace BririFen
{
    /// <summary>
    /// Page that shows the active slots of one activation and deactivates them; every grid callback
    /// rebuilds its query from the request, so no list is kept between requests.
    /// </summary>
    public class EditKey : System.Web.UI.Page
    {
        protected ASPxLabel lblHeader;
        protected ASPxHyperLink back;
        protected ASPxButton btnSelectionDel;
        protected ASPxGridView gvDeactivate;
        protected System.Web.UI.WebControls.SqlDataSource SqlDataSourceForDeactivate;
        protected System.Web.UI.WebControls.Literal ErrorMessage;
        protected System.Web.UI.WebControls.Literal InfoMessage;
        /// <summary>
        /// Carries the localized confirmation question to client script, the same text the grid
        /// uses for its delete confirmation.
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField hfDeactivateLicenseQuestion;

        /// <summary>
        /// The "AS3" connection string serves the grid query, the request lookup, the ownership
        /// check and the notice insert alike.
        /// </summary>
        private string constring = ConfigurationManager.ConnectionStrings["AS3"].ConnectionString;
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        protected string StatusMessage { get; private set; }

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Labels and grid are prepared only on first load; postbacks and callbacks rely on
                // the grid's own state and the data-select handler.
                if (!IsPostBack)
                {
                    FillLabels();
                    FillGrid();
                }

            }
            catch (Exception excP)
            {
                log.Error("Error occured in edit key page load : " + excP);
                ErrorMessage.Visible = true;
                ErrorMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "general_error_msg");
            }
        }

        protected void FillLabels()
        {
            try
            {
                //Fill Labels
                lblHeader.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "edit_keys_form");
                back.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "back_link");
                gvDeactivate.SettingsText.Title = CPConfiguration.getText(ResourceConfig.LanguageToken, "deactivate_grid_title");
            }
            catch (Exception excP)
            {
                log.Error("Error occured in FillLabels : " + excP);
            }
        }

        protected void FillGrid()
        {
            try
            {
                log.Info(" Manage Keys FillGrid Called");
                gvDeactivate.DataBind();

                // Under 10 rows the search panel, pager and filter row are hidden; from 10 rows on
                // they are shown.
                if (gvDeactivate.VisibleRowCount < 10)
                {
                    gvDeactivate.SettingsSearchPanel.Visible = false;
                    gvDeactivate.SettingsPager.Visible = false;
                    gvDeactivate.Settings.ShowFilterRow = false;

                }
                else
                {
                    gvDeactivate.SettingsSearchPanel.Visible = true;
                    gvDeactivate.SettingsPager.Visible = true;
                    gvDeactivate.Settings.ShowFilterRow = true;

                }
                gvDeactivate.SettingsText.ConfirmDelete = CPConfiguration.getText(ResourceConfig.LanguageToken, "deactivate_confirm");
                hfDeactivateLicenseQuestion.Value = CPConfiguration.getText(ResourceConfig.LanguageToken, "deactivate_confirm");
                // Column captions are looked up by field name, so these names must match the
                // columns of the query built in LicenseUsageMySQL_KeyDetails.
                gvDeactivate.Columns["eMail"].Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "user_email");
                gvDeactivate.Columns["Customername"].Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "customer_name");

                gvDeactivate.Columns["IPAddress"].Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "ipaddress");

                gvDeactivate.Columns["AppVersion"].Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "version");
                gvDeactivate.Columns["RequestTime"].Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "installation_date");


                gvDeactivate.Columns["Hostname"].Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "host_name");
                gvDeactivate.Columns["Hosttype"].Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "os_label");

                gvDeactivate.SettingsCommandButton.DeleteButton.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "remove");
            }
            catch (Exception ex)
            {

                log.Error("Error occured in FillGrid : " + ex);
            }
        }

        /// <summary>
        /// Builds the grid query: one row per active slot of the activation, plus one placeholder
        /// row when the activation's tries exceed its active slots. With tries 3 and 2 active slots
        /// the grid shows 2 real rows and one "unknown host" row with slot id 0 and request id 0;
        /// with tries null or equal to the slot count no placeholder appears.
        /// </summary>
        public string LicenseUsageMySQL_KeyDetails(string idWasActivation)
        {
            int activationId;
            // A value that is not a number leaves activationId at 0, so the query filters on id 0
            // instead of failing.
            int.TryParse(idWasActivation, out activationId);
            String qs =
string.Format(@"
SELECT /*+ MAX_EXECUTION_TIME(30000) */ *
FROM
(
	SELECT
		r.idWASRequest,
		ifnull(r2.eMail, r.eMail) as eMail,
		r.Customername,
		r.IPAddress,
		r.AppVersion,
		ifnull(r2.RequestTime, r.RequestTime) as RequestTime,
		s.Hostname,
		s.Hosttype,
		1 as Deactivate,
		s.idWASActivationSlot,
        s.idxWASActivation as idWASActivation
	FROM tblWASActivationSlot s
	INNER JOIN tblWASRequest r ON s.idxRequestForInstcodes = r.idWASRequest
	LEFT JOIN tblWASRequest r2 ON s.idxRequestOfLastActivation = r2.idWASRequest
	WHERE s.idxWASActivation = {0}
	AND ifnull(s.Active, 0) <> 0
	UNION
	SELECT
	0 as idWASRequest,
    '' as eMail,
    'unknown Customer' as Customername,
    '' as IPAddress,
    '' as AppVersion,
	null as RequestTime,
    'unknown host' as Hostname,
    0 as Hosttype,
    1 as Deactivate,
    0 as idWASActivationSlot,
    tr.idWASActivation
	FROM (
		SELECT idWASActivation, ifnull(tries, 0) as tries
        FROM tblWASActivation
        WHERE idWASActivation = {0}) tr
	LEFT JOIN (
		SELECT idxWASActivation, count(*) as cnt
        FROM tblWASActivationSlot
        WHERE idxWASActivation = {0} AND ifnull(Active, 0) <> 0
        GROUP BY idxWASActivation) cn ON cn.idxWASActivation = tr.idWASActivation
	WHERE tr.tries > ifnull(cn.cnt, 0)
) x
ORDER BY RequestTime DESC;", activationId);
            return qs;
        }

        /// <summary>
        /// Adds each identity error to ModelState under an empty key, so it counts as a page-level
        /// error rather than a field error.
        /// </summary>
        private void AddErrors(IdentityResult result)
        {
            foreach (var error in result.Errors)
            {
                ModelState.AddModelError("", error);
            }
        }

        protected void gvDeactivate_BeforePerformDataSelect(object sender, EventArgs e)
        {
            try
            {
                // A missing parameter throws here; the catch logs it and the data source keeps no
                // select command for this request.
                string idWasActivation = Request.Params["MKWebRF_idWASActivation"].ToString();
                // Another customer's activation lists nothing (id 0).
                string selectCmd = LicenseUsageMySQL_KeyDetails(IsOwnActivation(idWasActivation) ? idWasActivation : "0");
                SqlDataSourceForDeactivate.SelectCommand = selectCmd;
                SqlDataSourceForDeactivate.ConnectionString = constring;
                SqlDataSourceForDeactivate.ProviderName = "MySql.Data.MySqlClient";
                ASPxGridView dxGrid = (ASPxGridView)sender;
            }
            catch (Exception ssx)
            {
                log.Error("gvDeactivate_BeforePerformDataSelect caused exception: " + ssx);
            }
        }

        /// <summary>
        /// Makes the Deactivate cell clickable: the client function deactivateOk receives the row's
        /// request id, IP address and host name, each JavaScript-string-encoded so a quote in a
        /// value does not end the string literal early.
        /// </summary>
        protected void gvDeactivate_HtmlDataCellPrepared(object sender, ASPxGridViewTableDataCellEventArgs e)
        {
            try
            {
                if (e.DataColumn.FieldName == "Deactivate")
                {
                    string IdWASRequest = Convert.ToString(gvDeactivate.GetRowValues(e.VisibleIndex, "idWASRequest"));
                    string IPAddress = Convert.ToString(gvDeactivate.GetRowValues(e.VisibleIndex, "IPAddress"));
                    string Hostname = Convert.ToString(gvDeactivate.GetRowValues(e.VisibleIndex, "Hostname"));
                    e.Cell.Attributes.Add("onclick", "deactivateOk('" + HttpUtility.JavaScriptStringEncode(IdWASRequest) + "', '" + HttpUtility.JavaScriptStringEncode(IPAddress) + "', '" + HttpUtility.JavaScriptStringEncode(Hostname) + "')");
                    e.Cell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
                }
            }
            catch (Exception excP)
            {
                log.Error("Error occured in edit key gvdeactivate html data cell prepared : " + excP);
            }
        }

        /// <summary>
        /// The signed-in user is looked up on every call, that is once per formatted cell, to get
        /// that user's time zone and date format.
        /// </summary>
        protected void gvDeactivate_CustomColumnDisplayText(object sender, ASPxGridViewColumnDisplayTextEventArgs e)
        {
            try
            {
                var manager = Context.GetOwinContext().GetUserManager<ApplicationUserManager>();
                var userData = manager.FindById(User.Identity.GetUserId());
                if (e.Column.FieldName == "RequestTime")
                {
                    // The placeholder row has a null RequestTime, which fails this test and keeps
                    // the grid's default empty text.
                    if (!string.IsNullOrEmpty(Convert.ToString(e.Value)))
                    {
                        e.DisplayText = UserTimeZoneHelper.GetUserTime((Convert.ToDateTime(e.Value)), userData.Timezone, userData.DateFormat);
                    }
                }
                else if (e.Column.FieldName == "Hosttype")
                {
                    if (!string.IsNullOrEmpty(Convert.ToString(e.Value)))
                    {
                        // 0 maps to Windows, 1 to Mac, anything else to none; the placeholder row
                        // carries Hosttype 0 and so shows the Windows caption.
                        if (Convert.ToInt32(e.Value) == 0)
                            e.DisplayText = CPConfiguration.getText(ResourceConfig.LanguageToken, "os_windows");
                        else if (Convert.ToInt32(e.Value) == 1)
                            e.DisplayText = CPConfiguration.getText(ResourceConfig.LanguageToken, "os_mac");
                        else
                            e.DisplayText = CPConfiguration.getText(ResourceConfig.LanguageToken, "os_none");
                    }
                }

            }
            catch (Exception ssx)
            {
                log.Error("gvDeactivate_CustomColumnDisplayText caused exception: " + ssx);
            }
        }

        /// <summary>
        /// Returns false without contacting the worker when the activation is not the user's;
        /// otherwise success is a return code of 0 from WSWorker, and any exception also yields
        /// false.
        /// </summary>
        private Boolean Deactivate(int idWASRequest, int idWASActivation, int idWASActivationSlot)
        {
            bool retVal = true;
            if (!IsOwnActivation(idWASActivation.ToString()))
                return false;
            try
            {
                // The WSWorker instance is the one Global.Application_Start stores in application
                // state.
                WSWorker wsWorker = (WSWorker)Application["wsworker"];
                string IPAddress = WebFrontendHelper.GetUserIp(Context.Request).ToString();
                var manager = Context.GetOwinContext().GetUserManager<ApplicationUserManager>();
                var userData = manager.FindById(User.Identity.GetUserId());
                string deactivatedBy = userData.Email;
                log.Debug("DeactivateSlotByGUI called with input parameters idWASRequest :  " + idWASRequest + " ,idWASActivation : " + idWASActivation + " ,idWASActivationSlot : " + idWASActivationSlot);
                int retCode = wsWorker.deactivateSlotByGUI(IPAddress, idWASActivation, idWASActivationSlot, deactivatedBy, "CP" ); 
                if (retCode == 0)
                {
                    // This text stays when the request lookup returns no row, as for the
                    // placeholder row whose request id is 0.
                    string noticeText = "Deactivation of unknown computer";
                    // The notice is filed under the activation id from the request parameter,
                    // parsed as base 10, or 0 when the parameter is absent.
                    int idWasActivationForNotice = Request.Params["MKWebRF_idWASActivation"] != null ? Convert.ToInt32(Request.Params["MKWebRF_idWASActivation"], 10) : 0;

                    ASRequestAggregate reqAggregate = SelvaLix.Domain.Services.ASRequestService.getByQuery(constring, "SELECT * FROM tblWASRequest WHERE idWASRequest = " + idWASRequest.ToString());
                    if (reqAggregate != null && reqAggregate.Count > 0)
                    {
                        ASRequestBO requestBO = new ASRequestBO();
                        requestBO.request = reqAggregate[0];
                        LPAdvRequest request = requestBO.buildLPAdvResult((int)RequestType.deactivate, constring);

                        // Day-month-year with a 24-hour clock, used only inside the notice text.
                        string CreatedDateTime = requestBO.request.Created.ToString("dd-MM-yyyy HH:mm:ss");

                        noticeText = "Deactivate license:" + request.EMailAdr + ", " + request.Customername + ", " + request.AppVersion + ", " + CreatedDateTime + ", " + request.Hostname;
                    }

                    // The notice is written only after a successful deactivation; a failure while
                    // saving it is logged inside SaveAutomateNotices and does not change the
                    // result returned here.
                    SaveAutomateNotices(noticeText, idWasActivationForNotice, "Customer Portal (" + deactivatedBy + ")");
                }
                else
                {
                    log.Error("EditKey.Deactivate: DeactivateSlotByGUI returns " + retCode);
                    retVal = false;
                }
            }
            catch (Exception deac)
            {
                log.Error("Error in Deactivate: ", deac);
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Whether the activation is one of the signed-in user's, as ManageKeys lists them.
        /// </summary>
        private bool IsOwnActivation(string idWASActivation)
        {
            // Ownership means the id appears among the activations found for the user's e-mail;
            // ids are compared as strings, so "0" or any id outside that list returns false.
            var userData = Context.GetOwinContext().GetUserManager<ApplicationUserManager>().FindById(User.Identity.GetUserId());
            ASActivationAggregate own = SelvaLix.Domain.Services.ASActivationService.getForCPEMail(constring, userData.Email, "");
            return own != null && own.Exists(a => a.idWASActivation.ToString() == idWASActivation);
        }

        //Only automate notices
        public void SaveAutomateNotices(String noticeText, int idWASActivation, string createdBy)
        {
            // The connection is opened after the service is built on it and closed in finally,
            // whether or not the save throws.
            MySqlConnection conn = null;
            try
            {
                conn = new MySqlConnection(constring);
                NoticeService service = new NoticeService(conn);
                conn.Open();

                Notice notice = new Notice();
                notice.idxWASActivation = idWASActivation;
                notice.Text = noticeText;
                // Automated notices are marked as such; the creating party is stored as CreatedBy
                // or ModifiedBy depending on whether the notice already has an id.
                notice.IsAutomatedNotice = true;
                if (notice.idNotice > 0)
                {
                    notice.ModifiedBy = createdBy;
                }
                else
                {
                    notice.CreatedBy = createdBy;
                }
                service.SaveAutoNotice(notice);
            }
            catch (Exception nx)
            {
                log.Error("Notice.Save caused an exception: ", nx);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        protected void btnSelectionDel_Load(object sender, EventArgs e)
        {
            // Sets the localized caption each time the button loads.
            ASPxButton btnMain = (ASPxButton)sender;
            if (btnMain != null)
                btnMain.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "remove");
        }

        /// <summary>
        /// Single-row removal: the row's key values go through Deactivate, and the result reaches
        /// client script through the cpMessage property.
        /// </summary>
        protected void gvDeactivate_RowDeleting(object sender, DevExpress.Web.Data.ASPxDataDeletingEventArgs e)
        {
            try
            {
                // A key that is absent converts to 0.
                int idWasActivation = Convert.ToInt32(e.Keys["idWASActivation"]);
                int idWasActivationSlot = Convert.ToInt32(e.Keys["idWASActivationSlot"]);
                int idWasRequest = Convert.ToInt32(e.Keys["idWASRequest"]);
                Boolean canSave = Deactivate(idWasRequest, idWasActivation, idWasActivationSlot);
                if (canSave)
                {
                    log.Debug("Deactivate license Successful");
                    gvDeactivate.JSProperties["cpMessage"] = CPConfiguration.getText(ResourceConfig.LanguageToken, "deactivate_success");
                }
                else
                {
                    log.Error("Deactivate license Failed");
                    gvDeactivate.JSProperties["cpMessage"] = CPConfiguration.getText(ResourceConfig.LanguageToken, "deactivate_false");
                }
                // Cancelling stops the grid from carrying on with its own delete against the data
                // source; the slot has already been released through Deactivate.
                e.Cancel = true;
                gvDeactivate.CancelEdit();
            }
            catch (Exception excP)
            {
                log.Error("Deactivate license failed: " + excP);
            }
        }

        /// <summary>
        /// Bulk removal, triggered by a callback with the parameter "Delete"; any other parameter
        /// does nothing.
        /// </summary>
        protected void gvDeactivate_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            try
            {
                if (e.Parameters == "Delete")
                {
                    // Each selected row yields an object array in the order request id, activation
                    // id, slot id, which the casts below rely on.
                    List<object> selectedValues = gvDeactivate.GetSelectedFieldValues(new string[] { "idWASRequest", "idWASActivation", "idWASActivationSlot" });
                    bool canSave = true;
                    if (selectedValues.Count > 0)
                    {
                        foreach (Object values in selectedValues)
                        {
                            bool canFetch = Deactivate(Convert.ToInt32(((Object[])values)[0]), Convert.ToInt32(((Object[])values)[1]), Convert.ToInt32(((Object[])values)[2]));
                            if (canFetch)
                            {
                                log.Debug("Deactivate License Successful");

                            }
                            else
                            {
                                log.Error("Deactivate License Failed");
                                // Once a row fails, canSave stays false for the rest of the loop,
                                // so the final message reports failure if any selected row failed,
                                // even when later rows succeed.
                                canSave = false;
                            }
                            if (canSave)
                            {
                                gvDeactivate.JSProperties["cpMessage"] = CPConfiguration.getText(ResourceConfig.LanguageToken, "deactivate_success");
                            }
                            else
                            {
                                gvDeactivate.JSProperties["cpMessage"] = CPConfiguration.getText(ResourceConfig.LanguageToken, "deactivate_false");
                            }

                        }
                    }
                    else
                        gvDeactivate.JSProperties["cpMessage"] = CPConfiguration.getText(ResourceConfig.LanguageToken, "select_first");

                    // The list is rebound after the deactivations so released slots disappear, and
                    // the selection is cleared so they are not sent again.
                    gvDeactivate.DataBind();
                    if (gvDeactivate.VisibleRowCount < 10)
                    {
                        gvDeactivate.SettingsSearchPanel.Visible = false;
                        gvDeactivate.Settings.ShowGroupPanel = false;
                        // With fewer than 10 rows the pager is hidden only when one page can hold
                        // them all.
                        if (gvDeactivate.SettingsPager.PageSize >= gvDeactivate.VisibleRowCount)
                            gvDeactivate.SettingsPager.Visible = false;
                    }
                    else
                    {
                        gvDeactivate.SettingsSearchPanel.Visible = true;
                        gvDeactivate.Settings.ShowGroupPanel = true;
                        gvDeactivate.SettingsPager.Visible = true;
                        gvDeactivate.Settings.ShowFilterRow = true;
                    }
                    gvDeactivate.Selection.UnselectAll();
                }
            }
            catch (Exception excP)
            {
                log.Error("Error occured in edit key gvdeactivate custom call back : " + excP);
            }
        }
    }
    /// <summary>
    /// Page that shows the download links of the project named by the pname query string, which may
    /// hold either a project id or a description.
    /// </summary>
    public class DownloadLinks : System.Web.UI.Page
    {
        protected ASPxLabel lblHeader;
        protected ASPxHyperLink back;
        protected ASPxGridView dxDownloadLinks;
        protected System.Web.UI.WebControls.Literal ErrorMessage;
        protected System.Web.UI.WebControls.Literal InfoMessage;

        private string constring = ConfigurationManager.ConnectionStrings["AS3"].ConnectionString;
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        protected string StatusMessage { get; private set; }

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    FillLabels();
                    FillGrid();
                }

            }
            catch (Exception excP)
            {
                log.Error("Error occured in download links page load : " + excP);
                ErrorMessage.Visible = true;
                ErrorMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "general_error_msg");
            }
        }

        protected void FillLabels()
        {
            try
            {
                //Get Project description
                string projectInput = Convert.ToString(Request.QueryString["pname"]);
                // An unknown project leaves proj null; the NullReferenceException on the next line
                // is caught and logged, and the header stays unset.
                Project proj = SelvaLix.service.ASConfiguration.Projects.getProjectByIdOrDesc(projectInput);
                string projDesc = proj.ProjectDescription;

                //Fill Labels
                lblHeader.Text = projDesc + " - " + CPConfiguration.getText(ResourceConfig.LanguageToken, "download_links_form");
                back.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "back_link");
                dxDownloadLinks.SettingsText.Title = CPConfiguration.getText(ResourceConfig.LanguageToken, "download_links_grid_title");
            }
            catch (Exception excP)
            {
                log.Error("Error occured in FillLabels : " + excP);
            }
        }

        protected void FillGrid()
        {
            try
            {
                log.Info(" Manage Keys FillGrid Called");
                dxDownloadLinks.DataBind();
                dxDownloadLinks.Columns["DownloadURL"].Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "download_url");
                dxDownloadLinks.Columns["DownloadDesc"].Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "download_desc");

                // Same threshold as EditKey.FillGrid: under 10 links the search panel, filter row
                // and pager are hidden.
                if (dxDownloadLinks.VisibleRowCount < 10)
                {
                    dxDownloadLinks.SettingsSearchPanel.Visible = false;
                    dxDownloadLinks.Settings.ShowFilterRow = false;
                    dxDownloadLinks.SettingsPager.Visible = false;

                }
                else
                {
                    dxDownloadLinks.SettingsSearchPanel.Visible = true;
                    dxDownloadLinks.SettingsPager.Visible = true;
                    dxDownloadLinks.Settings.ShowFilterRow = true;

                }
            }
            catch (Exception ex)
            {

                log.Error("Error occured in FillGrid : " + ex);
            }
        }

        protected void dxDownloadLinks_BeforePerformDataSelect(object sender, EventArgs e)
        {
            try
            {
                string projectInput = Convert.ToString(Request.QueryString["pname"]);
                Project proj = SelvaLix.service.ASConfiguration.Projects.getProjectByIdOrDesc(projectInput);
                int projId = proj.idProject;
                ProjectDownloadAggregate projectDownload = SelvaLix.Domain.Services.ProjectDownloadService.getForProject(constring, projId);
                // The grid binds directly to the project's download aggregate, so its column field
                // names must exist on those entries.
                dxDownloadLinks.DataSource = projectDownload;
                ASPxGridView dxGrid = (ASPxGridView)sender;
            }
            catch (Exception excP)
            {
                log.Error("Error occured in dxDownloadLinks_BeforePerformDataSelect : " + excP);
            }
        }

        /// <summary>
        /// Runs for each anchor in the link column's template; the naming container supplies the
        /// grid and row index, and the row's DownloadURL becomes both the visible text and the
        /// href.
        /// </summary>
        protected void OnDownloadLinkInit(object sender, EventArgs e)
        {
            try
            {
                HtmlAnchor linkCellTemplate = sender as HtmlAnchor;
                GridViewDataItemTemplateContainer container = linkCellTemplate.NamingContainer as GridViewDataItemTemplateContainer;
                linkCellTemplate.InnerText = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "DownloadURL"));
                linkCellTemplate.Attributes["href"] = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "DownloadURL"));
            }
            catch (Exception exx)
            {
                log.Error("OnLicenseFilesKeyLinkInit Caused Exception: " + exx);

            }
        }
        /// <summary>
        /// Adds each identity error to ModelState under an empty key, so it counts as a page-level
        /// error.
        /// </summary>
        private void AddErrors(IdentityResult result)
        {
            foreach (var error in result.Errors)
            {
                ModelState.AddModelError("", error);
            }
        }
    }

}
