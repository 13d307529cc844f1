/*
 * Lets a signed-in user list, add, delete and re-invite secondary email addresses tied to their
 * own primary email, using a DevExpress grid over a MySQL table. On the first non-postback load,
 * FillLabels and FillGrid set localized captions and bind the grid. Each data select runs through
 * dxManageUsers_BeforePerformDataSelect, which rebuilds a query filtered by the current user's
 * email. The insert, delete and update handlers do their own work through
 * LinkedEMailAddressService, then set e.Cancel so the SqlDataSource never writes. Inserting and
 * the re-invite button both send mail through SendLinkEmailNotification, and re-invite then
 * refreshes the stored invitation time.
 */
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using DevExpress.Web;
using DevExpress.Web.Data;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using System;
using System.Reflection;
using log4net;
using System.Configuration;
using MySql.Data.MySqlClient;
using BririFen.Models;
using System.IO;
using BririFen.Helpers;

namespace BririFen
{
    public partial class ManageLinkedEmails : System.Web.UI.Page
    {
        /// <summary>
        /// Read once per page instance from the "AS3" entry and passed to every service and helper
        /// call; the select query reads the same entry again on its own.
        /// </summary>
        string constring = ConfigurationManager.ConnectionStrings["AS3"].ConnectionString;

        /// <summary>
        /// Static, so one logger named after the page type is shared by all requests.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger
                       (MethodBase.GetCurrentMethod().DeclaringType);

        protected string StatusMessage
        {
            get;
            private set;
        }

        /// <summary>
        /// Runs the setup only on the initial request. FillLabels and FillGrid catch and log their
        /// own exceptions, so a failure inside them does not reach this catch or show the generic
        /// error.
        /// </summary>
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
            catch (Exception Ex)
            {
                log.Error("Error occured in manage linked emails page load : " + Ex);
                ErrorMessage.Visible = true;
                ErrorMessage.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "general_error_msg");
            }
        }

        /// <summary>
        /// Each text comes from CPConfiguration.getText with the current language token and a
        /// resource key; any failure is only logged, leaving the markup defaults.
        /// </summary>
        protected void FillLabels()
        {
            try
            {
                lblHeader.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "manage_linked_emails_form");
                dxManageUsers.SettingsText.Title = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "manage_emails_grid_title");
                dxManageUsers.SettingsText.ConfirmDelete = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "confirm_delete_msg");
            }
            catch (Exception Ex)
            {
                log.Error("Error occured in FillLabels : " + Ex);
            }
        }

        /// <summary>
        /// DataBind must come first: it fires BeforePerformDataSelect, which configures the query,
        /// and VisibleRowCount below only reflects rows after binding. Columns are looked up by
        /// field name, so a renamed column throws; the catch then skips every caption after it.
        /// </summary>
        protected void FillGrid()
        {
            try
            {
                log.Info(" Manage Linked Emails FillGrid Called");
                dxManageUsers.DataBind();
                dxManageUsers.Columns["LinkedEmail"].Caption = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "linked_email");
                dxManageUsers.Columns["EmailConfirmed"].Caption = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "email_confirmed");
                dxManageUsers.Columns["InvitationTime"].Caption = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "invitation_time");
                dxManageUsers.Columns["ConfirmationTime"].Caption = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "confirmation_time");
                dxManageUsers.SettingsCommandButton.NewButton.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "email_link_new_btn");
                dxManageUsers.SettingsCommandButton.DeleteButton.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "delete_btn");
                dxManageUsers.SettingsCommandButton.EditButton.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "edit_btn");
                dxManageUsers.SettingsCommandButton.CancelButton.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "cancel_btn");
                dxManageUsers.SettingsCommandButton.UpdateButton.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "email_link_send_btn");
                // The Update button carries the "send" text, because the edit form is only used to
                // submit a new address.
                dxManageUsers.SettingsCommandButton.UpdateButton.RenderMode = GridCommandButtonRenderMode.Button;
                dxManageUsers.SettingsCommandButton.CancelButton.RenderMode = GridCommandButtonRenderMode.Button;
                dxManageUsers.SettingsText.PopupEditFormCaption = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "email_link_send_btn");
                // With 9 rows the search panel, filter row and pager are hidden; with 10 or more
                // they are shown. Since FillGrid only runs on the first load, adding or deleting
                // rows does not change this until the page is loaded fresh.
                if (dxManageUsers.VisibleRowCount < 10)
                {
                    dxManageUsers.SettingsSearchPanel.Visible = false;
                    dxManageUsers.Settings.ShowFilterRow = false;
                    dxManageUsers.SettingsPager.Visible = false;
                }
                else
                {
                    dxManageUsers.SettingsSearchPanel.Visible = true;
                    dxManageUsers.SettingsPager.Visible = true;
                    dxManageUsers.Settings.ShowFilterRow = true;
                }
            }
            catch (Exception Ex)
            {
                log.Error("Error occured in FillGrid : " + Ex);
            }
        }

        /// <summary>
        /// Runs before each grid data select, so the query always uses the user who is currently
        /// signed in. If that user is not found, reading Email throws; the error is logged and the
        /// data source keeps any earlier settings.
        /// </summary>
        protected void dxManageUsers_BeforePerformDataSelect(object sender, EventArgs e)
        {
            try
            {
                log.Info(" Manage Linked Emails dxManageUsers_BeforePerformDataSelect Called");
                ApplicationUserManager UserManager = Context.GetOwinContext().GetUserManager<ApplicationUserManager>();
                ApplicationUser currentUser = UserManager.FindById(User.Identity.GetUserId());
                // The address is bound as the @PrimaryEmail parameter rather than joined into the
                // SQL text; newest invitations are listed first.
                string commandText = "SELECT idLinkedEMailAddress,PrimaryEmail,LinkedEmail,EmailConfirmed,InvitationTime,ConfirmationTime FROM tblLinkedEMailAddress WHERE PrimaryEmail= @PrimaryEmail ORDER BY InvitationTime DESC";
                SqlDataSourceForManageUsers.SelectCommand = commandText;
                // Clearing first keeps repeated selects in one request from adding a second
                // PrimaryEmail parameter.
                SqlDataSourceForManageUsers.SelectParameters.Clear();
                SqlDataSourceForManageUsers.SelectParameters.Add("PrimaryEmail", currentUser.Email);
                SqlDataSourceForManageUsers.ConnectionString = ConfigurationManager.ConnectionStrings["AS3"].ConnectionString;
                SqlDataSourceForManageUsers.ProviderName = "MySql.Data.MySqlClient";
            }
            catch (Exception Ex)
            {
                log.Error("Error occured in dxManageUsers_BeforePerformDataSelect : " + Ex);
            }
        }

        /// <summary>
        /// Sets captions on the edit form's "LinkEmailData" group and "Email" item. If the sender
        /// is not an ASPxFormLayout or a name is absent, the null reference is caught and logged.
        /// </summary>
        protected void LinkEmailFormLayout_Load(object sender, EventArgs e)
        {
            try
            {
                log.Info(" Manage Linked Emails LinkEmailFormLayout_Load Called");
                var formLayout = sender as ASPxFormLayout;
                formLayout.FindItemOrGroupByName("LinkEmailData").Caption = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "lnk_email_address_subheader");
                formLayout.FindItemOrGroupByName("Email").Caption = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "user_email");

            }
            catch (Exception Ex)
            {
                log.Error("Error occured in LinkEmailFormLayout_Load : " + Ex);
            }
        }

        /// <summary>
        /// Copies each Identity error message into ModelState under the empty key, so it counts as
        /// a model-level error rather than a field error.
        /// </summary>
        private void AddErrors(IdentityResult result)
        {
            foreach (var error in result.Errors)
            {
                ModelState.AddModelError("", error);
            }
        }

        protected void dxManageUsers_RowInserting(object sender, ASPxDataInsertingEventArgs e)
        {
            log.Info(" Manage Linked Emails dxManageUsers_RowInserting Called");
            string linkedEmail = Convert.ToString(e.NewValues["LinkedEmail"]);
            ApplicationUserManager userManager = Context.GetOwinContext().GetUserManager<ApplicationUserManager>();
            ApplicationUser currentUser = userManager.FindById(User.Identity.GetUserId());

            if (Helpers.CommonFunctions.CheckUniqueEmailLinkRequestForCurrentUser(constring, currentUser.Email, linkedEmail) && Helpers.CommonFunctions.CheckUniqueEmailLinkedToZeroAccount(constring, linkedEmail) && currentUser.Email != linkedEmail)
            {
                try
                {
                    // The link row is written before the mail is sent, so a failed send leaves the
                    // stored link and shows email_send_failure. Only MySqlException is caught
                    // here; any other exception escapes the handler.
                    LinkedEMailAddressService.addLinkedEMail(constring, currentUser.Email, linkedEmail);
                    this.SendLinkEmailNotification(currentUser.Email, linkedEmail, currentUser.Id);
                }
                catch (MySqlException Ex)
                {
                    log.Error("Error occured in dxManageUsers_RowInserting : " + Ex);
                }
            }
            else
            {
                // cpMessage is sent to client script with the grid callback, while ErrorMessage
                // covers a full page render; both get the same localized text.
                dxManageUsers.JSProperties["cpMessage"] = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "account_already_linked_error");
                ErrorMessage.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "account_already_linked_error");
                ErrorMessage.Visible = true;
            }
            // Both branches end here, so the grid's own data source never runs an insert, and
            // CancelEdit closes the popup form.
            e.Cancel = true;
            dxManageUsers.CancelEdit();

        }

        protected void dxManageUsers_InitNewRow(object sender, ASPxDataInitNewRowEventArgs e)
        {

        }

        /// <summary>
        /// The key is converted outside the try, so a non-numeric key throws out of the handler.
        /// </summary>
        protected void dxManageUsers_RowDeleting(object sender, ASPxDataDeletingEventArgs e)
        {
            log.Info(" Manage Linked Emails dxManageUsers_RowDeleting Called");
            int id = Convert.ToInt32(e.Keys["idLinkedEMailAddress"]);
            try
            {
                ApplicationUserManager userManager = Context.GetOwinContext().GetUserManager<ApplicationUserManager>();
                ApplicationUser currentUser = userManager.FindById(User.Identity.GetUserId());
                // Reads the address for this key from the grid's current rows, then looks the link
                // up again by the user's primary email and that address. It deletes only when the
                // stored record carries the same id, so a key that does not match this user's link
                // is only logged.
                string linkedEmail = Convert.ToString(dxManageUsers.GetRowValuesByKeyValue(id, "LinkedEmail"));
                LinkedEMailAddress existingLink = LinkedEMailAddressService.getLinkedEMail(constring, currentUser.Email, linkedEmail);
                if (existingLink != null && existingLink.idLinkedEMailAddress == id)
                {
                    // Delete receives a new object whose only field set is the id.
                    LinkedEMailAddress objLink = new LinkedEMailAddress();
                    objLink.idLinkedEMailAddress = id;
                    LinkedEMailAddressService.delete(constring, objLink);
                }
                else
                {
                    log.Warn("dxManageUsers_RowDeleting : link " + id + " not found for current user");
                }
            }
            catch (Exception Ex)
            {
                log.Error("Error occured in dxManageUsers_RowDeleting : " + Ex);
            }
            // Cancelled for the same reason as in RowInserting: removal has already gone through
            // the service.
            e.Cancel = true;
            dxManageUsers.CancelEdit();
        }

        /// <summary>
        /// Applies to every custom button in the grid, not only ResentEmail. A negative
        /// VisibleIndex is returned at once, because GetRowValues needs a data row index.
        /// </summary>
        protected void dxManageUsers_CustomButtonInitialize(object sender, ASPxGridViewCustomButtonEventArgs e)
        {
            try
            {
                log.Info(" Manage Linked Emails dxManageUsers_CustomButtonInitialize Called");
                if (e.VisibleIndex < 0)
                    return;
                var grid = sender as ASPxGridView;
                // A direct cast, so a null or non-bool value throws; the catch logs it and the
                // button keeps its default visibility and text.
                bool emailConfirmed = (bool)grid.GetRowValues(e.VisibleIndex, "EmailConfirmed");
                // The re-invite button is shown only for rows whose address is not yet confirmed.
                e.Visible = emailConfirmed == false ? DevExpress.Utils.DefaultBoolean.True : DevExpress.Utils.DefaultBoolean.False;
                e.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "reinvite_user");
            }
            catch (Exception Ex)
            {
                log.Error("Error occured in dxManageUsers_CustomButtonInitialize : " + Ex);
            }
        }

        /// <summary>
        /// Drives a read-only checkbox in a template column. It reads the field named by the column
        /// it sits in, and Convert.ToBoolean also accepts numeric 0/1 values.
        /// </summary>
        protected void OnEmailConfirmedInit(object sender, EventArgs e)
        {

            try
            {
                var checkBox = sender as ASPxCheckBox;
                GridViewDataItemTemplateContainer container = checkBox.NamingContainer as GridViewDataItemTemplateContainer;

                bool emailConfirmed = Convert.ToBoolean(container.Grid.GetRowValues(container.VisibleIndex, container.Column.FieldName));
                checkBox.Enabled = false;
                if (emailConfirmed)
                {
                    checkBox.Checked = true;
                }
                else
                {
                    checkBox.Checked = false;
                }
            }
            catch (Exception Ex)
            {
                log.Error("OnEmailConfirmedInit Caused Exception: " + Ex);
            }
        }

        /// <summary>
        /// Reacts only to the ResentEmail button. The invitation time is updated only after a
        /// successful send; if that update fails, db_update_failure replaces the success text
        /// SendLinkEmailNotification placed in cpMessage.
        /// </summary>
        protected void dxManageUsers_CustomButtonCallback(object sender, ASPxGridViewCustomButtonCallbackEventArgs e)
        {
            try
            {
                log.Info(" Manage Linked Emails dxManageUsers_CustomButtonCallback Called");
                if (e.ButtonID != "ResentEmail")
                    return;
                ApplicationUserManager UserManager = Context.GetOwinContext().GetUserManager<ApplicationUserManager>();
                ApplicationUser currentUser = UserManager.FindById(User.Identity.GetUserId());
                ASPxGridView upGrid = sender as ASPxGridView;
                string linkedEmail = Convert.ToString(upGrid.GetRowValues(e.VisibleIndex, "LinkedEmail"));
                bool emailSent = this.SendLinkEmailNotification(currentUser.Email, linkedEmail, currentUser.Id);
                if (emailSent)
                {
                    bool updateSuccess = this.UpdateEmailInvitationTime(currentUser.Email, linkedEmail);
                    if (!updateSuccess)
                        dxManageUsers.JSProperties["cpMessage"] = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "db_update_failure");
                }
            }
            catch (Exception Ex)
            {
                log.Error("Error occured in dxManageUsers_CustomButtonCallback : " + Ex);
            }
        }

        /// <summary>
        /// Returns whether the mail went out, and sets the matching success or failure text in both
        /// cpMessage and the page literals. An exception returns false and is only logged, so no
        /// message reaches the user.
        /// </summary>
        protected bool SendLinkEmailNotification(string primaryEmail, string linkedEmail, string userId)
        {
            try
            {
                log.Info(" Manage Linked Emails SendLinkEmailNotification Called");
                ApplicationUserManager userManager = Context.GetOwinContext().GetUserManager<ApplicationUserManager>();
                ApplicationUser currentUser = userManager.FindById(userId);
                string resetLink = IdentityHelper.GetUserEmailLinkRedirectUrl(primaryEmail, linkedEmail, userId, Request);
                string subject = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "account_link_email_subject");
                // The template is picked from a folder named after the user's Language. When that
                // file does not exist, the english template is used.
                string templatePath = Server.MapPath("~/EmailTemplates/" + currentUser.Language + "/account_link_email.html");
                if (!File.Exists(templatePath))
                    templatePath = Server.MapPath("~/EmailTemplates/english/account_link_email.html");

                // The body is filled with the primary email, an empty second value, the template
                // path and the generated link. The mail goes to the linked address, not the user's
                // own.
                string body = SendHtmlEmailHelper.PopulateBody(primaryEmail, "", templatePath, resetLink);
                bool emailSend = SendHtmlEmailHelper.SendHtmlFormattedEmail(subject, body, linkedEmail);
                if (emailSend)
                {
                    InfoMessage.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "email_link_success_msg");
                    InfoMessage.Visible = true;
                    dxManageUsers.JSProperties["cpMessage"] = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "email_link_success_msg");
                }
                else
                {
                    dxManageUsers.JSProperties["cpMessage"] = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "email_send_failure");
                    ErrorMessage.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "email_send_failure");
                    ErrorMessage.Visible = true;
                }
                return emailSend;
            }
            catch (Exception Ex)
            {
                log.Error("Error occured in SendLinkEmailNotification : " + Ex);
                return false;
            }
        }

        /// <summary>
        /// Starts at true but ends with the result of save. If no matching link exists,
        /// getLinkedEMail's result is dereferenced, the exception is caught, and false is returned.
        /// </summary>
        private bool UpdateEmailInvitationTime(string pemail, string linkedemail)
        {
            bool result = true;
            try
            {
                LinkedEMailAddress linkEmail = LinkedEMailAddressService.getLinkedEMail(constring, pemail, linkedemail);
                // Stored as the server's local time; the display handler converts it to the user's
                // time zone when rendering.
                linkEmail.InvitationTime = DateTime.Now;
                result = LinkedEMailAddressService.save(constring, linkEmail);
            }
            catch (Exception Ex)
            {
                result = false;
                log.Error("Error occured in UpdateEmailInvitationTime : " + Ex);
            }
            return result;
        }

        /// <summary>
        /// The user is loaded on every call, before the column check. Only the two time columns are
        /// reformatted, using the user's time zone and date format.
        /// </summary>
        protected void dxManageUsers_CustomColumnDisplayText(object sender, ASPxGridViewColumnDisplayTextEventArgs e)
        {
            try
            {
                log.Info(" Manage Linked Emails dxManageUsers_CustomColumnDisplayText Called");
                ApplicationUserManager UserManager = Context.GetOwinContext().GetUserManager<ApplicationUserManager>();
                ApplicationUser currentUser = UserManager.FindById(User.Identity.GetUserId());
                if (e.Column.FieldName == "InvitationTime" || e.Column.FieldName == "ConfirmationTime")
                {
                    // Convert.ToString turns null and DBNull into an empty string, so missing
                    // values and DateTime.MinValue both display as blank.
                    if (!string.IsNullOrEmpty(System.Convert.ToString(e.Value)) && System.Convert.ToDateTime(e.Value) != DateTime.MinValue)
                    {
                        e.DisplayText = UserTimeZoneHelper.GetUserTime(Convert.ToDateTime(e.Value), currentUser.Timezone, currentUser.DateFormat);
                    }
                    else
                    {
                        e.DisplayText = string.Empty;
                    }
                }
            }
            catch (Exception Ex)
            {
                log.Error("Error occured in dxManageUsers_CustomColumnDisplayText : " + Ex);
            }
        }

        /// <summary>
        /// Edits are never saved: the update is cancelled and the edit form closed, so changing an
        /// existing row has no effect.
        /// </summary>
        protected void dxManageUsers_RowUpdating(object sender, ASPxDataUpdatingEventArgs e)
        {
            try
            {
                log.Info(" Manage Linked Emails dxManageUsers_RowUpdating Called");
                e.Cancel = true;
                dxManageUsers.CancelEdit();
            }
            catch (Exception Ex)
            {
                log.Error("Error occured in dxManageUsers_RowUpdating : " + Ex);
            }
        }

    }
}
