/*
 * Serves an administrator page that creates, edits and deletes one back-office user account,
 * including its permission flags, IP allow list, session timeout, theme, timezone, project
 * assignments and two-factor state. Page_Load reads the session-held LPWebFrontend and checks
 * admin rights. On first load it fills labels, text boxes and combos; on postback it sends the
 * master page's BtnAction to save, cancel, delete, password reset or two-factor reset. All methods
 * share the edited user in lpwebfrontend.User4Settings, and the id "-1" marks a user not yet
 * stored. Ajax methods registered for this page type handle project assignment and the
 * multiple-selection dialog outside the page lifecycle.
 */
using System;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using AjaxPro;
using SelvaLix.Domain.BObjects;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using SelvaLix.Impl;
using SelvaLix.service;
using Google.Authenticator;
using Gravatar.NET;
using MelriRa;
using MelriRa.helper;
using MySql.Data.MySqlClient;
using PelteLin.NET.MySql;
using AccessListItem = SelvaLix.Domain.Entities.AccessListItem;

namespace ActivationServer
{
	public partial class ManageUser : ActivationServerPage
    {
        /// <summary>
        /// Logger named after the declaring type, so entries from this page can be filtered by
        /// class.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Backing field for UserId. It is "" before Page_Load assigns it, "-1" for a user being
        /// created, and otherwise the stored idUser as text. Page_Load writes it directly for a new
        /// user, which skips the setter's lookup.
        /// </summary>
        private string sUserID = "";
        private MelriRa.EmailSetting esObj = null;
	    /// <summary>
	    /// Per-session front-end state. A new page object serves every request, so this is re-read
	    /// from Session["LPWebFrontend"] in Page_Load and again in each Ajax method.
	    /// </summary>
	    private LPWebFrontend lpwebfrontend;

        #region public Master property

        /// <summary>
        /// Typed access to the master page, so BtnAction and Theme can be read and set without a
        /// cast at every use.
        /// </summary>
        public new ASMaster Master
        {
            get { return (ASMaster)base.Master; }
        }

        #endregion

        #region public UserId property
        
        /// <summary>
        /// Setting this property has side effects. It loads the user into User4Settings and points
        /// the two settings links at this user, so it must not be assigned before Page_Load has set
        /// lpwebfrontend.
        /// </summary>
        private string UserId
        {
			get
			{
			    return sUserID;
			}
			set
			{
				sUserID = value;
			    
				// Every assignment, including the one from hfUserId on each postback, replaces
				// User4Settings with the collection's entry for that id before any action handler
				// runs.
				lpwebfrontend.User4Settings = lpwebfrontend.Users.getByID(sUserID);
				hlUserSettings2.NavigateUrl = "ManageEmails.aspx";
				// The display-field link carries the user id in its query string; the email
				// settings link carries no id.
				hlCustomizeViewAndModifyScreen.NavigateUrl = "DisplayFields.aspx?action=manage&idUser=" + sUserID;
			}
        }

        #endregion

        #region private DeleteUser() method
        /// <summary>
        /// Delete User 
        /// </summary>
        private void DeleteUser()
        {
            try
            {
	            // Prefers the already loaded User4Settings and falls back to a lookup by the
	            // hidden field's id.
	            var user = lpwebfrontend.User4Settings ?? lpwebfrontend.Users.getByID(hfUserId.Value);
	            // deleteMeWithAllData reports failure as false. The check below turns false into
	            // an exception, so a false result and a thrown error both reach the same catch.
	            var result = user.deleteMeWithAllData(ASConfiguration.ConnectionString);
                            
				if (!result)
					throw new Exception("Store in db failed!");
            }
            catch (Exception ex)
            {
                log.Error("Error while deleting user: ", ex);
                // The error text names the user by the first, last and user names currently in the
                // form's text boxes, not by the stored record.
                lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "delete.failed", tbFirstName.Text, tbLastName.Text, tbUsername.Text);
                lblError.Visible = true;
            }

            // lblError doubles as the failure flag. Page_Load hides it at the start of every
            // request, so it is visible here only if this deletion failed, and the redirect to the
            // user list happens only on success.
            if (!lblError.Visible)
            {
                Response.Redirect("ManageUsers.aspx");
            }
        }
        #endregion

        #region private SaveUser() method

        /// <summary>
        /// Save User into DB
        /// </summary>
        private void SaveUser()
        {
            // When any check fails nothing is saved, the combos are not refilled, and the message
            // set by the failing check stays on screen.
            if (CheckInput())
            {
                // The id "-1" selects the create path. Any other id edits the user already held in
                // User4Settings.
                if (UserId == "-1")
                {
					log.Debug("MngUsr.Save new LPWASUser");
                    // A fresh UserBO is filled from the form. The create path copies only the
                    // fields below; the IP address box is read only in the edit path.
                    var lpwas_user_bo = new UserBO();
                    lpwas_user_bo.User.Alias = tbAlias.Text;
                    lpwas_user_bo.User.eMail = tbEmail.Text;
                    lpwas_user_bo.User.FirstName = tbFirstName.Text;
                    lpwas_user_bo.User.LastName = tbLastName.Text;
                    lpwas_user_bo.User.Username = tbUsername.Text;
                    lpwas_user_bo.User.Language = ddlLanguages.SelectedValue;
                    lpwas_user_bo.User.IsActive = chkActive.Checked;
                    lpwas_user_bo.User.IsAdministrator = chkAdminUser.Checked;
                    lpwas_user_bo.User.ViewAndModify = chkViewAndModify.Checked;
                    lpwas_user_bo.User.Tools = chkCanTools.Checked;
					lpwas_user_bo.User.CreateKeys = chkCreateKeys.Checked;
                    lpwas_user_bo.User.AllowManualProductActivation = chkManualProductActivation.Checked;
                    lpwas_user_bo.User.DeactivateLicenseUsage = chkDeactivateLicenseUsage.Checked;
                    lpwas_user_bo.User.ModifyNotes = chkModifyNotes.Checked;
                    lpwas_user_bo.User.AutomatedNotice = chkModifyAutomatedNotes.Checked;
                    lpwas_user_bo.User.CreateAddressOrReseller = chkCreateAddressOrReseller.Checked;
					lpwas_user_bo.User.Metrics = chkMetrics.Checked;
                    lpwas_user_bo.User.ModifyKey = chkModifyKey.Checked;
                    lpwas_user_bo.User.DeleteKeyAddressReseller = chkDeleteKeyAddressReseller.Checked;
                    lpwas_user_bo.User.ModifyLicenseFiles = chkModifyLicenseFiles.Checked;
                    lpwas_user_bo.User.Reports = chkReports.Checked;
                    lpwas_user_bo.User.Dashboard = chkDashboard.Checked;
                    lpwas_user_bo.User.ManagePortalUsers = chkManagePortalUsers.Checked;
                    lpwas_user_bo.User.DefaultProject = ddlDefaultProject.SelectedValue;
                    lpwas_user_bo.User.DefaultView = ddlDefaultView.SelectedValue;
                    lpwas_user_bo.User.Timezone = ddlTimezone.SelectedValue;
                    lpwas_user_bo.User.UserTheme = ddlTheme.SelectedValue;

			        // default grid settings
					lpwas_user_bo.User.GridFontSize = "10pt";
					// Every new user gets fixed grid defaults: a 10pt font, 50 rows, preset field
					// lists for the request and activation grids, and the DD/MM/YYYY date format.
					lpwas_user_bo.User.GridRowCount = 50;
					// Fixed semicolon-separated lists of field ids, preset for the request and
					// activation grids of every new user.
					lpwas_user_bo.User.DisplayFieldsWASRequest = "100;38;45;47;46;85;68;69;39;493;496;492";
					lpwas_user_bo.User.DisplayFieldsWASActivation = "39;35;37;36;46;85;70;89;492;203;38;45";
					lpwas_user_bo.User.DateFormat = "DD/MM/YYYY";
                    // An administrator always gets AllProjects and AllAddresses, whatever the
                    // check boxes say. For example, with admin checked and all-projects unchecked,
                    // AllProjects is still stored as true. The edit path applies the same rule.
                    lpwas_user_bo.User.AllProjects = chkAllProjects.Checked || chkAdminUser.Checked;
					lpwas_user_bo.User.AllAddresses = chkAllAddresses.Checked || chkAdminUser.Checked;
					lpwas_user_bo.User.AddressesWithKey = chkAddressesWithKey.Checked;
					lpwas_user_bo.User.AddressesWithoutKey = chkAddressesWithoutKey.Checked;
					lpwas_user_bo.User.ShowModulename = true;

                    // Empty text leaves SessionTimeout at the UserBO's starting value. Non-empty
                    // text has already passed CheckSessionTimeout, which parses it the same way,
                    // in base 10.
                    if (!String.IsNullOrEmpty(tbSessionTimeout.Text))
                    {
						lpwas_user_bo.User.SessionTimeout = Convert.ToInt32(tbSessionTimeout.Text, 10);
                    }

                    // The insert runs through ASUserService on its own connection, which the using
                    // block disposes even if Save throws.
                    using (var conn = new MySqlConnection(ASConfiguration.ConnectionString))
                    {
                        conn.Open();
                        ASUserService asUserService = new ASUserService(conn);

                        // Only a successful insert makes the new user the session's User4Settings.
                        // GeneratePasswordMail and ResetPassword then read and update that object.
                        if (asUserService.Save(lpwas_user_bo.User))
                        {
                            lpwebfrontend.User4Settings = lpwas_user_bo;
                            // A password mail goes out right after the insert.
                            // GeneratePasswordMail looks the address up again and needs exactly
                            // one match, which CheckUniqueEmail enforced for new users. Its return
                            // value is not checked, so a mail failure shows its own error label
                            // while the user stays stored.
                            GeneratePasswordMail();
                            lblInfo.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 241);
                            lblInfo.Visible = true;

                            // Update User collection
                            lpwebfrontend.Users = null;
                        }
                        else
                        {
                            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "save.failed");
                            lblError.Visible = true;
                        }
                    }

                    // Setting UserId from "-1" to the new idUser reloads User4Settings through the
                    // setter and moves the page into edit mode. The hidden field keeps the id for
                    // later postbacks, and FillTextBoxes and ButtonVisibility(true) then show the
                    // saved values and the edit buttons.
                    UserId = lpwas_user_bo.User.idUser.ToString();
                    hfUserId.Value = UserId;
                    lbProjects.Visible = true;

                    FillTextBoxes();
                    ButtonVisibility(true);
                }
                else
                {
                    // These two flags record whether the language or any rights flag changed. They
                    // must be computed before the new values overwrite the old ones, and later
                    // decide whether menus and labels are rebuilt for the logged-in user.
                    bool needLanguageUpdate = false;
                    bool needMenuesUpdate = false;

                    log.Debug("MngUsr.Save existing LPWASUser");
                    // The edit path writes straight into the object the UserId setter loaded.
                    // Until saveWithAccessLists succeeds, the session therefore holds changed but
                    // unstored values.
                    lpwebfrontend.User4Settings.User.Alias = tbAlias.Text;
                    lpwebfrontend.User4Settings.User.eMail = tbEmail.Text;
                    lpwebfrontend.User4Settings.User.FirstName = tbFirstName.Text;
                    lpwebfrontend.User4Settings.User.LastName = tbLastName.Text;
                    lpwebfrontend.User4Settings.User.Username = tbUsername.Text;

                    needLanguageUpdate = (lpwebfrontend.User4Settings.User.Language != ddlLanguages.SelectedValue);
                    lpwebfrontend.User4Settings.User.Language = ddlLanguages.SelectedValue;

                    // True when any permission check box differs from its stored value.
                    // AllProjects is compared outside the negated chain, so a change of
                    // AllProjects alone, for example from false to true, still sets the flag.
                    needMenuesUpdate = !(lpwebfrontend.User4Settings.User.IsActive == chkActive.Checked
                        && lpwebfrontend.User4Settings.User.IsAdministrator == chkAdminUser.Checked
                        && lpwebfrontend.User4Settings.User.ViewAndModify == chkViewAndModify.Checked
                        && lpwebfrontend.User4Settings.User.Tools == chkCanTools.Checked
                        && lpwebfrontend.User4Settings.User.CreateKeys == chkCreateKeys.Checked
                        && lpwebfrontend.User4Settings.User.AllowManualProductActivation == chkManualProductActivation.Checked
                        && lpwebfrontend.User4Settings.User.DeactivateLicenseUsage == chkDeactivateLicenseUsage.Checked
                        && lpwebfrontend.User4Settings.User.ModifyNotes == chkModifyNotes.Checked
                        && lpwebfrontend.User4Settings.User.AutomatedNotice == chkModifyAutomatedNotes.Checked
                        && lpwebfrontend.User4Settings.User.CreateAddressOrReseller == chkCreateAddressOrReseller.Checked
						&& lpwebfrontend.User4Settings.User.Metrics == chkMetrics.Checked
                        && lpwebfrontend.User4Settings.User.ModifyKey == chkModifyKey.Checked
                        && lpwebfrontend.User4Settings.User.DeleteKeyAddressReseller == chkDeleteKeyAddressReseller.Checked
                        && lpwebfrontend.User4Settings.User.ModifyLicenseFiles == chkModifyLicenseFiles.Checked
                        && lpwebfrontend.User4Settings.User.Reports == chkReports.Checked
                        && lpwebfrontend.User4Settings.User.Dashboard == chkDashboard.Checked
                        && lpwebfrontend.User4Settings.User.ManagePortalUsers == chkManagePortalUsers.Checked
                        && lpwebfrontend.User4Settings.User.AllAddresses == chkAllAddresses.Checked
						&& lpwebfrontend.User4Settings.User.AddressesWithKey == chkAddressesWithKey.Checked
						&& lpwebfrontend.User4Settings.User.AddressesWithoutKey == chkAddressesWithoutKey.Checked)
						|| !(lpwebfrontend.User4Settings.User.AllProjects == chkAllProjects.Checked);


                    // The stored flags are overwritten only here, after the comparison above has
                    // read the old values.
                    lpwebfrontend.User4Settings.User.IsActive = chkActive.Checked;
                    lpwebfrontend.User4Settings.User.IsAdministrator = chkAdminUser.Checked;
                    lpwebfrontend.User4Settings.User.ViewAndModify = chkViewAndModify.Checked;
                    lpwebfrontend.User4Settings.User.Tools = chkCanTools.Checked;
                    lpwebfrontend.User4Settings.User.CreateKeys = chkCreateKeys.Checked;
                    lpwebfrontend.User4Settings.User.AllowManualProductActivation = chkManualProductActivation.Checked;
                    lpwebfrontend.User4Settings.User.DeactivateLicenseUsage = chkDeactivateLicenseUsage.Checked;
                    lpwebfrontend.User4Settings.User.ModifyNotes = chkModifyNotes.Checked;
                    lpwebfrontend.User4Settings.User.AutomatedNotice = chkModifyAutomatedNotes.Checked;
                    lpwebfrontend.User4Settings.User.CreateAddressOrReseller = chkCreateAddressOrReseller.Checked;
                    lpwebfrontend.User4Settings.User.Metrics = chkMetrics.Checked;
                    lpwebfrontend.User4Settings.User.ModifyKey = chkModifyKey.Checked;
                    lpwebfrontend.User4Settings.User.DeleteKeyAddressReseller = chkDeleteKeyAddressReseller.Checked;
                    lpwebfrontend.User4Settings.User.ModifyLicenseFiles = chkModifyLicenseFiles.Checked;
                    lpwebfrontend.User4Settings.User.Reports = chkReports.Checked;
                    lpwebfrontend.User4Settings.User.Dashboard = chkDashboard.Checked;
                    lpwebfrontend.User4Settings.User.ManagePortalUsers = chkManagePortalUsers.Checked;
                    // As on the create path, administrator rights force AllProjects and
                    // AllAddresses to true. IsAdministrator was assigned just above, so the new
                    // admin value is the one used.
                    lpwebfrontend.User4Settings.User.AllProjects = chkAllProjects.Checked || lpwebfrontend.User4Settings.User.IsAdministrator;
                    lpwebfrontend.User4Settings.User.AllAddresses = chkAllAddresses.Checked || lpwebfrontend.User4Settings.User.IsAdministrator;
                    lpwebfrontend.User4Settings.User.AddressesWithKey = chkAddressesWithKey.Checked;
                    lpwebfrontend.User4Settings.User.AddressesWithoutKey = chkAddressesWithoutKey.Checked;

                    if (!String.IsNullOrEmpty(tbSessionTimeout.Text))
                    {
                        lpwebfrontend.User4Settings.User.SessionTimeout = Convert.ToInt32(tbSessionTimeout.Text, 10);
                    }

                    // IP address list:
                    if (!String.IsNullOrEmpty(tbIPAddress.Text))
                    {
                        // The allow list is found by the fixed name "ValidIPAddresses" in the
                        // user's AccessLists. A null result means the user has no such list yet.
                        AccessListBO acc_list_bo = lpwebfrontend.User4Settings.AccessLists["ValidIPAddresses"];
                        if (acc_list_bo == null)
                        {
                            // create a new one
                            acc_list_bo = new AccessListBO();
                            acc_list_bo.AccessList.Name = "ValidIPAddresses";
                            // The list is a whitelist (isBlacklist false) and is marked internal.
                            // FillTextBoxes reads it back under the same name.
                            acc_list_bo.AccessList.isBlacklist = false;
                            acc_list_bo.AccessList.Internal = true;
                            acc_list_bo.AccessList.Type = 1;	// Allowed IP-Address

                            // The new list is attached to the user before its items are added.
                            // saveWithAccessLists further down stores the list together with the
                            // user.
                            lpwebfrontend.User4Settings.AccessLists.Add(acc_list_bo);

                            // Spaces are removed and commas become semicolons before splitting,
                            // with empty pieces dropped. For example, "a, b;;c" yields a, b and c.
                            string[] strSplit = tbIPAddress.Text.Replace(" ", "").Replace(",", ";").Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string str in strSplit)
                            {
                                acc_list_bo.AccessListItems.AddValue(str);
                            }
                        }
                        else
                        {
                            // An existing list first reloads its items from the database, so the
                            // comparison runs against stored values. A failed load throws outside
                            // the try block around the save, so the exception reaches Page_Load,
                            // which shows the unexpected-error text.
                            if (acc_list_bo.loadAccessListItems(ASConfiguration.ConnectionString))
                            {
                                // check existing items, if they still exist
                                string[] strSplit = tbIPAddress.Text.Replace(" ", "").Replace(",", ";").Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                                // Stored items missing from the new input are only flagged
                                // ToDelete; the store that follows acts on the flag. Comparison is
                                // exact string equality, so values differing only in letter case
                                // count as different.
                                foreach (AccessListItem accItem in acc_list_bo.AccessListItems)
                                {
                                    bool bFound = false;
                                    foreach (string str in strSplit)
                                    {
                                        if (accItem.Value == str)
                                        {
                                            bFound = true;
                                            break;
                                        }
                                    }
                                    if (!bFound)
                                    {
                                        // The existing item is not more needed
                                        accItem.ToDelete = true;
                                    }
                                    else
                                    {
                                        // the item still exists
                                    }
                                }

                                // check new items, if we already added their values to exisiting ones
                                foreach (string str in strSplit)
                                {
                                    // Input values with no stored item of the same value are
                                    // appended as new items. Values that match are left as loaded.
                                    bool bFound = false;
                                    foreach (AccessListItem accItem in acc_list_bo.AccessListItems)
                                    {
                                        if (str == accItem.Value)
                                        {
                                            bFound = true;
                                            break;
                                        }
                                    }
                                    if (!bFound)
                                    {
                                        // It's a new item
                                        acc_list_bo.AccessListItems.AddValue(str);
                                    }
                                    else
                                    {
                                        // item already exisits
                                    }
                                }

                            }
                            else
                            {
                                throw new Exception("Unable to load items for access list " + acc_list_bo.AccessList.idAccessList);
                            }
                        }
                    }
                    else
                    {
                        // check if all existing items shall be deleted
                        AccessListBO acc_list_bo = lpwebfrontend.User4Settings.AccessLists["ValidIPAddresses"];
                        // With the box empty, an existing list keeps its own record but all its
                        // items are flagged for deletion. A missing list needs no action.
                        if (acc_list_bo == null)
                        {
                            // nothing to do
                        }
                        else
                        {
                            // Same reload-then-flag order as above. A failed load again throws
                            // outside the save's try block and reaches Page_Load.
                            if (acc_list_bo.loadAccessListItems(ASConfiguration.ConnectionString))
                            {
                                foreach (AccessListItem accItem in acc_list_bo.AccessListItems)
                                {
                                    accItem.ToDelete = true;
                                }
                            }
                            else
                            {
                                throw new Exception("Unable to load items for access list " + acc_list_bo.AccessList.idAccessList);
                            }
                        }
                    }

                    // DefaultProject comes from ddlDefaultProject, which FillCombos fills with
                    // this user's projects.
                    lpwebfrontend.User4Settings.User.DefaultProject = ddlDefaultProject.SelectedValue;
                    lpwebfrontend.User4Settings.User.DefaultView = ddlDefaultView.SelectedValue;

                    lpwebfrontend.User4Settings.User.UserTheme = ddlTheme.SelectedValue;
                    // When administrators edit their own account, the new theme is also copied
                    // into the logged-in user object, so it takes effect in the current session.
                    // The match is by username.
                    if (lpwebfrontend.User4Settings.User.Username == lpwebfrontend.userloggedin.User.Username)
                    {
                        lpwebfrontend.userloggedin.User.UserTheme = ddlTheme.SelectedValue;
                    }

                    // A record without a date format gets the same default as a new user.
                    // FillTextBoxes formats the agreement date with this value.
                    if (string.IsNullOrEmpty(lpwebfrontend.User4Settings.User.DateFormat))
                    {
						lpwebfrontend.User4Settings.User.DateFormat = "DD/MM/YYYY";
                    }
                    lpwebfrontend.User4Settings.User.Timezone = ddlTimezone.SelectedValue;
                    // Same username check as for the theme, here for the timezone.
                    if (lpwebfrontend.User4Settings.User.Username == lpwebfrontend.userloggedin.User.Username)
                    {
                        lpwebfrontend.userloggedin.User.Timezone = ddlTimezone.SelectedValue;
                    }

                    try
                    {
						// saveWithAccessLists stores the user and its access lists, including the
						// ToDelete flags set above. A false result becomes an exception, so it
						// takes the same catch as a thrown error and shows save.failed.
						if (lpwebfrontend.User4Settings.saveWithAccessLists(ASConfiguration.ConnectionString))
						{
							lblInfo.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 241);
							lblInfo.Visible = true;

							// Update User collection
							lpwebfrontend.Users = null;
						}
						else
                        {
							throw new Exception("Unable to save User " + lpwebfrontend.User4Settings.User.Username + " with its AccessLists.");
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("Unable to store user data:", ex);
                        lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "save.failed");
                        lblError.Visible = true;
                    }

                    // Menus, labels and text boxes are rebuilt only when the edited user is the
                    // logged-in one, compared by idUser as text. This runs whether or not the save
                    // above succeeded.
                    if (needLanguageUpdate || needMenuesUpdate)
                    {
						if (lpwebfrontend.User4Settings.User.idUser.ToString() == lpwebfrontend.userloggedin.User.idUser.ToString())
						{
							lpwebfrontend.ReloadMenues();
							FillLabels();
							FillTextBoxes();
						}
                    }

                }
                // The combos are refilled on both paths, so the project list, timezone and theme
                // show the values just entered. On the create path this also reveals the project
                // controls, because UserId is no longer "-1".
                FillCombos();
            }
        }

        #endregion

        #region private CheckInput() method

        /// <summary>
        /// Checks all inputs 
        /// </summary>
        /// <returns>true, on correct input</returns>
        private bool CheckInput()
        {
            // && short-circuits. The later checks, including the two database queries, run only if
            // the earlier ones pass, so only the first failing check's message is shown.
            return CheckRequired() && CheckUsername() && CheckEmail() && CheckSessionTimeout();
        }

        #endregion

        #region private CheckRequired() method

        /// <summary>
        /// Checks if all required elements are given
        /// </summary>
        /// <returns>true, if all required fields are given</returns>
        private bool CheckRequired()
        {
            // All required-field tests run, and each one overwrites lblError.Text. The message
            // shown therefore names the last missing field in the order alias, last name,
            // username, email: for example, a missing alias and email together show the email
            // message.
            log.Debug("MngUsr.CheckRequired called");
            bool ret = true;

            // Each field is tested after passing through ValidateString, so only text that
            // ValidateString returns as empty counts as missing.
            if (LPWebFrontend.ValidateString(tbAlias.Text) == "")
            {
                lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", LanguageCollection.getTextForID(lpwebfrontend.Language, 224));
                lblError.Visible = true;
                ret = false;
            }
            if (LPWebFrontend.ValidateString(tbLastName.Text) == "")
            {
                lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", LanguageCollection.getTextForID(lpwebfrontend.Language, 194));
                lblError.Visible = true;
                ret = false;
            }
            if (LPWebFrontend.ValidateString(tbUsername.Text) == "")
            {
                lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", LanguageCollection.getTextForID(lpwebfrontend.Language, 1));
                lblError.Visible = true;
                ret = false;
            }
            if (LPWebFrontend.ValidateString(tbEmail.Text) == "")
            {
                lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", LanguageCollection.getTextForID(lpwebfrontend.Language, 45));
                lblError.Visible = true;
                ret = false;
            }

            // Existing non-admin users need at least one address scope: all addresses, addresses
            // with a key, or addresses without a key. New users are exempt, and FillCombos hides
            // those check boxes while the id is "-1".
            if ((UserId != "-1") && !chkAdminUser.Checked && !chkAllAddresses.Checked && !chkAddressesWithKey.Checked && !chkAddressesWithoutKey.Checked)
            {
                lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4022);
                lblError.Visible = true;
                ret = false;
            }

            return ret;
        }
        #endregion

        #region CheckUsername() method

        /// <summary>
        /// Checks if username is unique
        /// </summary>
        /// <returns>true, on unique username</returns>
        private bool CheckUsername()
        {
            log.Debug("MngUsr.CheckUsername called");
            bool ret = true;
            // Counts other users with the same username. Excluding the edited idUser lets an
            // unchanged name pass when an existing user is saved again. For a new user, "-1" is
            // passed as the id to exclude.
            MySqlConnection con = new MySqlConnection(ASConfiguration.ConnectionString);
            MySqlDataAdapter myDataAd = new MySqlDataAdapter("SELECT * FROM tblUser WHERE Username = @username AND idUser != @idUser", con);
            // The username is passed as a parameter after ValidateString, the same form
            // CheckRequired tested.
            myDataAd.SelectCommand.Parameters.AddWithValue("@username", LPWebFrontend.ValidateString(tbUsername.Text));
            myDataAd.SelectCommand.Parameters.AddWithValue("@idUser", UserId);
            System.Data.DataSet myData = new System.Data.DataSet();

            // The connection is not opened here; DataAdapter.Fill opens it for the query and
            // closes it again because it found it closed.
            myDataAd.Fill(myData);
            if (myData.Tables[0].Rows.Count > 0)
            {
                lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 237);
                lblError.Visible = true;
                ret = false;
            }

            return ret;
        }

        #endregion

        #region private CheckEmail() method

        /// <summary>
        /// Checks the email address of output string object
        /// </summary>
        /// <returns>true if email format is correct</returns>
        private bool CheckEmail()
        {
            log.Debug("MngUsr.CheckEmail called");
            // The format is checked first with IsEmail. Only a well-formed address reaches
            // CheckUniqueEmail, which sets its own message when it fails.
            if (LPWebFrontend.IsEmail(tbEmail.Text))
            {
                if (!CheckUniqueEmail())
                    return false;
                else 
                    return true;
                
            }
            else
            {
                lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "no.valid.email.address");
                lblError.Visible = true;
                return false;
            }

        }
        #endregion

        #region private CheckSessionTimeout() method

        /// <summary>
        /// Checks the session timeout for a valid number
        /// </summary>
        /// <returns>true if the session timeout is empty or a number</returns>
        private bool CheckSessionTimeout()
        {
            log.Debug("MngUsr.CheckEmail called");
            // Empty text is accepted and keeps the default timeout. Otherwise the text must parse
            // as a base-10 Int32: "30" and "-5" pass, while "30 min" (format) or "99999999999"
            // (overflow) land in the catch.
            if (string.IsNullOrEmpty(tbSessionTimeout.Text))
            {
                return true;
            }
            else
            {
                try
                {
                    Convert.ToInt32(tbSessionTimeout.Text, 10);
                    return true;
                }
                catch (Exception)
                {
                    // The message quotes the session timeout label with its colon removed, plus a
                    // type name from the language collection.
                    lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", lblSessionTimeout.Text.Replace(":", string.Empty), LanguageCollection.getTextForID(lpwebfrontend.Language, 61));
                    lblError.Visible = true;
                    return false;
                }
            }

        }

        #endregion

        #region GeneratePasswordMail() method

        /// <summary>
        /// Generates a new password, checks email address and sends the new password via email
        /// </summary>
        private bool GeneratePasswordMail()
        {
            // Returns true only when exactly one user has the form's address, the mail was sent
            // and the new password hash was stored. Every other outcome returns false and, except
            // for exceptions, shows an error label.
            bool success = true;

            // The user is looked up by the address in tbEmail, not by UserId, which is why the
            // uniqueness rule in CheckUniqueEmail matters here.
            string sql = "SELECT idUser, Lastname,Username FROM tblUser WHERE eMail = @eMail";

            try
            {
                using (MySqlConnection con = new MySqlConnection(ASConfiguration.ConnectionString))
                {
                    con.Open();
                    MySqlDataAdapter myDataAd = new MySqlDataAdapter(sql, con);
                    myDataAd.SelectCommand.Parameters.AddWithValue("@eMail", tbEmail.Text);
                    System.Data.DataSet myData = new System.Data.DataSet();
                    myDataAd.Fill(myData);

                    try
                    {
                        // Zero, one and several matches take separate branches. Only a single
                        // match generates and mails a password.
                        if (myData.Tables[0].Rows.Count > 0)
                        {
                            if (myData.Tables[0].Rows.Count == 1)
                            {
                                // The password is generated before sending but stored only after
                                // the mail succeeded, so a failed mail leaves the old password in
                                // place.
                                var NewPassword = GetNewPassword();
                                var idUser = myData.Tables[0].Rows[0].ItemArray.GetValue(0).ToString();
                                var LastName = myData.Tables[0].Rows[0].ItemArray.GetValue(1).ToString();
                                var UserName = myData.Tables[0].Rows[0].ItemArray.GetValue(2).ToString();
                                // The recipient address comes from User4Settings, while the names
                                // and idUser come from the row found by email.
                                var _to = lpwebfrontend.User4Settings.User.eMail;
                                var lang = lpwebfrontend.Language;
                                // The template is taken from the language's folder under
                                // pagecontent/emailtemplates, with the english folder as fallback
                                // when that file does not exist.
                                var _tmpFile = Server.MapPath("~/pagecontent/emailtemplates/" + lang + "/password_reset.html");

                                //if the file is not exist in the language specific templates, use the English one:
                                if (!System.IO.File.Exists(_tmpFile))
                                    _tmpFile = Server.MapPath("~/pagecontent/emailtemplates/english/password_reset.html");
                                

                                // Builds the login link by replacing the last segment of the raw
                                // URL inside the full request URL. For a request to
                                // /as/ManageUser.aspx?x=1, the last segment is
                                // "ManageUser.aspx?x=1", giving a link ending in /as/Login.aspx.
                                string login_link = Request.Url.OriginalString.Replace(Request.RawUrl.Split('/')[Request.RawUrl.Split('/').Length - 1],
                                    "Login.aspx");

                                // PopulateBody merges the username, address, last name, login link
                                // and the plain new password into the template.
                                var _body = ActivationServer.AppCode.helper.SendHtmlEmailHelper.PopulateBody(UserName, _to, LastName, login_link, _tmpFile, null, NewPassword);
                                // Sent as HTML with a language text as subject. Sending returns a
                                // success flag instead of throwing on failure.
                                var success_email = ActivationServer.AppCode.helper.SendHtmlEmailHelper.SendHtmlFormattedEmail(Session, LanguageCollection.getTextForID(lpwebfrontend.Language, 309), _body, _to);

                                if (success_email)
                                {
                                    //Now update the database with the new passwords
                                    if (ResetPassword(idUser, NewPassword, con))
                                    {
                                        lblInfo.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 311);
                                        lblInfo.Visible = true;
                                    }
                                    else
                                    {
                                        lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 229);
                                        lblError.Visible = true;
                                        success = false;
                                    }
                                }
                                else
                                {
                                    lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 310);
                                    lblError.Visible = true;
                                    success = false;
                                }

                            }
                            else
                            {
                                // Several users share the address. No password is sent, and btnUS,
                                // which Page_Load hides on first load, is shown.
                                log.Debug("more than one user found for email: " + tbEmail.Text);
                                lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,4035);
                                lblError.Visible = true;
                                success = false;

                                btnUS.Visible = true;
                            }
                        }
                        else
                        {
                            // No user has this address, so an error is shown and nothing is sent.
                            log.Debug("no user found for email: " + tbEmail.Text);
                            lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 308);
                            lblError.Visible = true;
                            success = false;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Exceptions from mail handling are logged and return false without adding
                        // a page message.
                        log.Error("error during mail handling: ", ex);
                        success = false;
                    }
                    finally
                    {
                        // The data set and the adapter are released in finally, whichever branch
                        // ran; the outer using closes the connection.
                        myData.Clear();
                        myData.Dispose();
                        myDataAd.Dispose();
                    }
                
                }
            }
            catch (Exception ex)
            {
                // Failures while opening the connection or reading the rows land here and are also
                // only logged.
                log.Error("error while reading user data: ", ex);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Checks the email address of output string object for uniqueness
        /// </summary>
        /// <returns>true if the email address is unique</returns>
        private bool CheckUniqueEmail()
        {
            // Runs the same email query as GeneratePasswordMail, so both agree on which rows share
            // an address.
            bool success = true;

            string sql = "SELECT idUser, Lastname,Username FROM tblUser WHERE eMail = @eMail";

            try
            {
                using (MySqlConnection con = new MySqlConnection(ASConfiguration.ConnectionString))
                {
                    con.Open();
                    MySqlDataAdapter myDataAd = new MySqlDataAdapter(sql, con);
                    myDataAd.SelectCommand.Parameters.AddWithValue("@eMail", tbEmail.Text);
                    System.Data.DataSet myData = new System.Data.DataSet();
                    myDataAd.Fill(myData);

                    try
                    {

                        // check if this is a new one or an update to an existing
                        if (UserId == "-1")
                        {
                            // a new one -> the eMail must be unique
                            if (myData.Tables[0].Rows.Count > 0)
                            {
                                // For a new user, any existing row with this address blocks the
                                // save.
                                log.Debug("more than one user found for email: " + tbEmail.Text);
                                lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4038);
                                lblError.Visible = true;
                                success = false;
                            }
                        }
                        else
                        {
                            // an update to an existing one -> the eMail must be unique, if changed
                            if ((myData.Tables[0].Rows.Count > 0) && (tbEmail.Text != lpwebfrontend.User4Settings.User.eMail))
                            {
                                // For an existing user, matching rows are ignored while the
                                // address equals the stored one, compared case-sensitively.
                                // Keeping one's own address therefore passes even though one's own
                                // row matches, while switching to an address another user holds
                                // fails.
                                log.Debug("more than one user found for email: " + tbEmail.Text);
                                lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4038);
                                lblError.Visible = true;
                                success = false;
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // A query or other failure counts as not unique, so the save is blocked.
                        log.Error("error during mail handling: ", ex);
                        success = false;
                    }
                    finally
                    {
                        myData.Clear();
                        myData.Dispose();
                        myDataAd.Dispose();
                    }

                }
            }
            catch (Exception ex)
            {
                log.Error("error while reading user data: ", ex);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Returns a new Password
        /// </summary>
        /// <returns>New Password</returns>
        private string GetNewPassword()
        {
            // The RandomPassword helper generates the value. The plain result is only mailed; only
            // its hash is stored.
            return AppCode.helper.RandomPassword.Generate();
        }

        #endregion

        #region private ResetPassword() methods

        /// <summary>
        /// Reset the password in db
        /// </summary>
        /// <param name="id"></param>
        /// <param name="newPassword"></param>
        /// <param name="con"></param>
        /// <returns></returns>
        private bool ResetPassword(string id, string newPassword, MySqlConnection con)
        {
            bool success = true;
            // The stored value is the sha1 hash returned by
            // FormsAuthentication.HashPasswordForStoringInConfigFile, an uppercase hex string.
            var md5Password = FormsAuthentication.HashPasswordForStoringInConfigFile(newPassword, "sha1");
            // The change flag, the hash and the timestamp are set on User4Settings and stored
            // together by its save call.
            lpwebfrontend.User4Settings.User.ChangePassword = true;
            lpwebfrontend.User4Settings.User.Password = md5Password;
            lpwebfrontend.User4Settings.User.PasswordUpdatedDate = DateTime.Now;

            if (lpwebfrontend.User4Settings.save(ASConfiguration.ConnectionString))
            {
                // Update User collection
                lpwebfrontend.Users = null;
            }
            else
            {
                // Error Message
                lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 284);
                lblError.Visible = true;
                // lblInfo is hidden so a success text set earlier in the same request does not
                // appear next to this error.
                lblInfo.Visible = false;
                success = false;
            }

            return success;
        }
        /// <summary>
        /// Reset the Password of the users with given eMailadder and sends a new Password to the user.
        /// </summary>
        private void ResetPassword()
        {
            log.Debug("MngUsr.ResetPassword called");
            // An empty email box only shows the required-field message. Otherwise the text goes
            // through ValidateString and is written back before GeneratePasswordMail reads
            // tbEmail.
            if (tbEmail.Text != "")
            {
                tbEmail.Text = LPWebFrontend.ValidateString(tbEmail.Text);

                // On success, this info text replaces the one GeneratePasswordMail set. On
                // failure, that method's error label is left as it is.
                if (GeneratePasswordMail())
                {
                    lblInfo.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 67);
                    lblInfo.Visible = true;
                }
            }
            else
            {
                lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", LanguageCollection.getTextForID(lpwebfrontend.Language, 45));
                lblError.Visible = true;
            }
        }
        #endregion

        #region private FillLabels() method

        /// <summary>
        /// Loads translation of the lables
        /// </summary>
        private void FillLabels()
        {
            log.Debug("MngUsr.FillLabels called");

            // Every caption comes from LanguageCollection by numeric id in the session language.
            // FillLabels runs on first load and again when logged-in users change their own
            // language or rights.
            lblHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 28);
            hlCustomizeViewAndModifyScreen.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 84);
            hlUserSettings2.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4040);

            chkActive.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 105);
            chkAdminUser.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 225);
            chkCanTools.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 28);
            chkViewAndModify.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 26);
            chkCreateKeys.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 336);
            chkManualProductActivation.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 257);

            chkDeactivateLicenseUsage.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 675);
            chkModifyNotes.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 3083);
            chkModifyAutomatedNotes.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 3095);

            chkReports.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 343);
            chkDashboard.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 687);
            chkManagePortalUsers.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4117);
            chkCreateAddressOrReseller.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 3084);
			chkMetrics.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 741);
            chkModifyKey.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 3085);
            chkDeleteKeyAddressReseller.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 3086);
            chkModifyLicenseFiles.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 3087);


            lblAlias.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 224);
            lblEMail.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 45);
            lblFirstName.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 193);
            lblLanguage.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 206);
            lblLastLogin.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 226);
            lblLastName.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 194);
            lblUsername.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 1);

            lblInformation.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 227);

            // The subheader depends on hfUserId, not UserId, so hfUserId must be set before this
            // call, as Page_Load and SaveUser do.
            if (hfUserId.Value == "-1")
            {
                lblSubHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 223);
            }
            else
            {
                lblSubHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 272);
            }

            lblReqInfo.Text = " = " + LanguageCollection.getTextForID(lpwebfrontend.Language, 11);
            lblSave.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 72);
            lblDelete.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 236);
            lblCancel.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 34);
            lblResetPassword.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 230);
            lblDefaultProject.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 364);

            lblProjects.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 469);
            lblPermissions.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4023);
            lbProjects.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 470);
            hfProjectError.Value = LanguageCollection.getTextForID(lpwebfrontend.Language, 471);
            lblNoProjectsAssigned.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 482);

            chkAllProjects.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 541);

            lblIPAddress.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 47);
            lblSessionTimeout.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 603);

            lblLoginData.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 604);
            lblOtherData.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 605);
            lblRights.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 606);

            lblTimezone.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 3032);

            lblTheme.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 3130);
            lblDefaultView.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 3066);

            chkHighLevelPermissions.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 3088);

            chkLowLevelPermissions.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 3089);

            chkAllAddresses.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 3092);
            chkAddressesWithKey.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 3093);
            chkAddressesWithoutKey.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 3094);

            lblResetTwoFactorAuth.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 3197);

        }
        #endregion

        #region private FillTextBoxes() method
        /// <summary>
        /// Fills Textboxes with user information
        /// </summary>
        private void FillTextBoxes()
        {
            log.Debug("MngUsr.FillTextBoxes called");
            // Does nothing while UserId is still empty, that is, before Page_Load has assigned it.
            if (UserId != "")
            {
                // A new user starts active. The admin, view-and-modify, tools, create-keys,
                // reports, dashboard and portal-user rights start off, while the note, address,
                // metrics, key and license-file rights start on.
                if (UserId == "-1")
                {
                    // '-1' is a new one
                    tbAlias.Text = "";
                    tbEmail.Text = "";
                    tbFirstName.Text = "";
                    lblLastLoginTxt.Text = "";
                    tbLastName.Text = "";
                    tbUsername.Text = "";
                    ddlLanguages.SelectedIndex = 0;
                    chkActive.Checked = true;
                    chkAdminUser.Checked = false;
                    chkViewAndModify.Checked = false;
                    chkCanTools.Checked = false;
                    chkCreateKeys.Checked = false;
                    chkReports.Checked = false;
                    chkDashboard.Checked = false;
                    chkManagePortalUsers.Checked = false;
                    lblTwoFactorAuth.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4014) + " : " + LanguageCollection.getTextForID(lpwebfrontend.Language, 232);

                    chkManualProductActivation.Checked = true;
                    chkDeactivateLicenseUsage.Checked = true;
                    chkModifyNotes.Checked = true;
                    chkModifyAutomatedNotes.Checked = true;
                    chkCreateAddressOrReseller.Checked = true;
                    chkMetrics.Checked = true;
                    chkModifyKey.Checked = true;
                    chkDeleteKeyAddressReseller.Checked = true;
                    chkModifyLicenseFiles.Checked = true;

                    string msg = LanguageCollection.getTextForID(lpwebfrontend.Language, 234);
                    // The delete question template has placeholders. For a new user, (1) becomes a
                    // space plus a language text and (2) and ((3)) are removed. For an existing
                    // user, (3) is replaced instead, so "((3))" becomes "(user1)" for username
                    // user1.
                    msg = msg.Replace("(1)", " " + LanguageCollection.getTextForID(lpwebfrontend.Language, 223));
                    msg = msg.Replace("(2)", string.Empty);
                    msg = msg.Replace("((3))", string.Empty);
                    hfDeleteQuestion.Value = msg;

                    tbIPAddress.Text = "";
                }
                else
                {
                    // fill existing user
                    tbAlias.Text = lpwebfrontend.User4Settings.User.Alias;
                    tbEmail.Text = lpwebfrontend.User4Settings.User.eMail;
                    tbFirstName.Text = lpwebfrontend.User4Settings.User.FirstName;
					// LastLogin is turned into a string and parsed back. DateTime.MinValue means
					// no login, and the label is then left unchanged.
					var lastlogin = lpwebfrontend.User4Settings.User.LastLogin.ToString();
					if (!string.IsNullOrEmpty(lastlogin) && Convert.ToDateTime(lastlogin) != DateTime.MinValue)
                    {
						lblLastLoginTxt.Text = UserTimeZoneHelper.GetUserTime(Session, Convert.ToDateTime(lastlogin));
					}
					tbLastName.Text = lpwebfrontend.User4Settings.User.LastName;
                    tbUsername.Text = lpwebfrontend.User4Settings.User.Username;
                    // Setting a language missing from ddlLanguages throws; the error is logged and
                    // the selection stays. FillCombos, which Page_Load calls afterwards, rebuilds
                    // the list and selects the language again.
                    try
                    {
                        ddlLanguages.SelectedValue = lpwebfrontend.User4Settings.User.Language;
                    }
                    catch (Exception ex)
                    {
                        log.Error("error while selecting language: ", ex);
                    }
                    chkActive.Checked = lpwebfrontend.User4Settings.User.IsActive;
                    chkAdminUser.Checked = lpwebfrontend.User4Settings.User.IsAdministrator;
                    chkViewAndModify.Checked = lpwebfrontend.User4Settings.User.ViewAndModify;
                    chkCanTools.Checked = lpwebfrontend.User4Settings.User.Tools;
                    chkCreateKeys.Checked = lpwebfrontend.User4Settings.User.CreateKeys;

                    chkManualProductActivation.Checked = lpwebfrontend.User4Settings.User.AllowManualProductActivation;
                    chkDeactivateLicenseUsage.Checked = lpwebfrontend.User4Settings.User.DeactivateLicenseUsage;
                    chkModifyNotes.Checked = lpwebfrontend.User4Settings.User.ModifyNotes;
                    chkModifyAutomatedNotes.Checked = lpwebfrontend.User4Settings.User.AutomatedNotice;
                    chkCreateAddressOrReseller.Checked = lpwebfrontend.User4Settings.User.CreateAddressOrReseller;
                    chkMetrics.Checked = lpwebfrontend.User4Settings.User.Metrics;
                    chkModifyKey.Checked = lpwebfrontend.User4Settings.User.ModifyKey;
                    chkDeleteKeyAddressReseller.Checked = lpwebfrontend.User4Settings.User.DeleteKeyAddressReseller;
                    chkModifyLicenseFiles.Checked = lpwebfrontend.User4Settings.User.ModifyLicenseFiles;

                    chkReports.Checked = lpwebfrontend.User4Settings.User.Reports;
                    chkDashboard.Checked = lpwebfrontend.User4Settings.User.Dashboard;
                    chkManagePortalUsers.Checked = lpwebfrontend.User4Settings.User.ManagePortalUsers;
                    chkAllProjects.Checked = lpwebfrontend.User4Settings.User.AllProjects;

                    chkAllAddresses.Checked = lpwebfrontend.User4Settings.User.AllAddresses;
                    chkAddressesWithKey.Checked = lpwebfrontend.User4Settings.User.AddressesWithKey;
                    chkAddressesWithoutKey.Checked = lpwebfrontend.User4Settings.User.AddressesWithoutKey;

                    string msg = LanguageCollection.getTextForID(lpwebfrontend.Language, 234);

                    // (1) gets a leading space only when a first name exists, so an empty first
                    // name leaves no double space. (2) and (3) become the last name and the
                    // username.
                    if (tbFirstName.Text != "")
                    {
                        msg = msg.Replace("(1)", " " + tbFirstName.Text);
                    }
                    else
                    {
                        msg = msg.Replace("(1)", string.Empty);
                    }

                    msg = msg.Replace("(2)", tbLastName.Text);
                    msg = msg.Replace("(3)", tbUsername.Text);
                    hfDeleteQuestion.Value = msg;

                    // The password reset question is built from its template with the same
                    // placeholder rules.
                    msg = LanguageCollection.getTextForID(lpwebfrontend.Language, 233);

                    if (tbFirstName.Text != "")
                    {
                        msg = msg.Replace("(1)", " " + tbFirstName.Text);
                    }
                    else
                    {
                        msg = msg.Replace("(1)", string.Empty);
                    }

                    msg = msg.Replace("(2)", tbLastName.Text);
                    msg = msg.Replace("(3)", tbUsername.Text);
                    hfResetQuestion.Value = msg;

                    // The two-factor reset question follows the same placeholder rules.
                    string msg2 = LanguageCollection.getTextForID(lpwebfrontend.Language, 3198);

                    if (tbFirstName.Text != "")
                    {
                        msg2 = msg2.Replace("(1)", " " + tbFirstName.Text);
                    }
                    else
                    {
                        msg2 = msg2.Replace("(1)", string.Empty);
                    }

                    msg2 = msg2.Replace("(2)", tbLastName.Text);
                    msg2 = msg2.Replace("(3)", tbUsername.Text);
                    hfResetAuthQuestion.Value = msg2;

                    tbIPAddress.Text = string.Empty;
                    // IP entries are joined with "; " for display. SaveUser removes spaces and
                    // splits on semicolons and commas, so this text reads back as the same items.
                    // Here the items come from memory, without the database reload that SaveUser
                    // does.
                    AccessListBO acc_list_bo = lpwebfrontend.User4Settings.AccessLists["ValidIPAddresses"];
                    if (acc_list_bo != null)
                    {
                        foreach (AccessListItem accItem in acc_list_bo.AccessListItems)
                        {
                            if (!string.IsNullOrEmpty(tbIPAddress.Text))
                            {
                                tbIPAddress.Text += "; ";
                            }
                            tbIPAddress.Text += accItem.Value;
                        }
                    }
                    else
                    {
                    }


                    // The stored timeout is always written into the box, so saving without edits
                    // sends the same number back.
                    tbSessionTimeout.Text = (lpwebfrontend.User4Settings.User.SessionTimeout).ToString();

                    // depend on the private key
                    bool license_issues = LPWebFrontend.IsTwoFactorAuthenticationEnabled();
                    // The two-factor status line is shown only when two-factor authentication is
                    // enabled for the installation. Its text then depends on whether
                    // SecretAccessKeyOpen is empty.
                    lblTwoFactorAuth.Visible = license_issues;
                    if (license_issues)
                    {
                        string SecretAccessKey = lpwebfrontend.User4Settings.User.SecretAccessKeyOpen;
                        if (!string.IsNullOrEmpty(SecretAccessKey))
                            lblTwoFactorAuth.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4014) + " : " + LanguageCollection.getTextForID(lpwebfrontend.Language, 231);
                        else
                            lblTwoFactorAuth.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4014) + " : " + LanguageCollection.getTextForID(lpwebfrontend.Language, 232);
                    }

                    // DateTime.MinValue means no agreement date. Otherwise the user's DateFormat
                    // is mapped to a .NET pattern, so "DD/MM/YYYY" becomes "dd/MM/yyyy HH:mm:ss".
                    DateTime agreementDate = lpwebfrontend.User4Settings.User.AgreementDate;
                    if (agreementDate != DateTime.MinValue)
                        lblAgreementDate.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4012) + " : "
                            + agreementDate.ToString(
                                 lpwebfrontend.User4Settings.User.DateFormat.Replace("YYYY", "yyyy").Replace("DD", "dd") + " HH:mm:ss");
                }
            }
        }

        #endregion

        #region private FillCombos() method

        /// <summary>
        /// Fills Languages and UserLogin combo box
        /// </summary>
        private void FillCombos()
        {
            // fill languages
            int i;
            // Languages are rebuilt on every call, with the short name as value and the display
            // name as text, so the previous selection is lost and set again below.
            ddlLanguages.Items.Clear();
            ListItem myitem;
            for (i = 0; i < LanguageCollection.Languages.Count; i++)
            {
                myitem = new ListItem();
                myitem.Value = LanguageCollection.Languages[i].ShortName;
                myitem.Text = LanguageCollection.Languages[i].Name;
                ddlLanguages.Items.Add(myitem);
            }
            // Selection errors are swallowed. For a new user User4Settings is null, and an unknown
            // language code throws from SelectedValue.
            try
            {
                ddlLanguages.SelectedValue = lpwebfrontend.User4Settings.User.Language;
            }
            catch (Exception)
            {
            }

            ddlDefaultView.Items.Clear();
            ddlDefaultView.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 3062), "basic"));
            ddlDefaultView.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 3063), "extended"));
            // Default view offers only the keys "basic" and "extended"; an unknown stored value is
            // logged and the first entry stays selected.
            try
            {
                ddlDefaultView.SelectedValue = lpwebfrontend.User4Settings.User.DefaultView;
            }
            catch (Exception e)
            {
                log.Error("Error while filling default view list:", e);
            }

            // Project and address-scope controls are hidden with display:none while the user is
            // not yet stored, and shown with display:inherit once it has an id.
            if (UserId != "-1")
            {
                lbProjects.Style.Add(HtmlTextWriterStyle.Display, "inherit");
                chkAllProjects.Style.Add(HtmlTextWriterStyle.Display, "inherit");
                chkAllAddresses.Style.Add(HtmlTextWriterStyle.Display, "inherit");
                chkAddressesWithKey.Style.Add(HtmlTextWriterStyle.Display, "inherit");
                chkAddressesWithoutKey.Style.Add(HtmlTextWriterStyle.Display, "inherit");

                lblDefaultProject.Style.Add(HtmlTextWriterStyle.Display, "inherit");
                ddlDefaultProject.Style.Add(HtmlTextWriterStyle.Display, "inherit");
                lblNoProjectsAssigned.Style.Add(HtmlTextWriterStyle.Display, "inherit");

                // FillProjectCombo lists the projects of User4Settings. Index 0 is selected first,
                // so if DefaultProject is unknown and setting it throws, the first entry stays
                // selected.
                lpwebfrontend.FillProjectCombo( ddlDefaultProject, true, false, false, false, false, lpwebfrontend.User4Settings);
                ddlDefaultProject.SelectedIndex = 0;
                try
                {
                    ddlDefaultProject.SelectedValue = lpwebfrontend.User4Settings.User.DefaultProject;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                lbProjects.Style.Add(HtmlTextWriterStyle.Display, "none");
                chkAllProjects.Style.Add(HtmlTextWriterStyle.Display, "none");
                chkAllAddresses.Style.Add(HtmlTextWriterStyle.Display, "none");
                chkAddressesWithKey.Style.Add(HtmlTextWriterStyle.Display, "none");
                chkAddressesWithoutKey.Style.Add(HtmlTextWriterStyle.Display, "none");

                lblDefaultProject.Style.Add(HtmlTextWriterStyle.Display, "none");
                ddlDefaultProject.Style.Add(HtmlTextWriterStyle.Display, "none");
                lblNoProjectsAssigned.Style.Add(HtmlTextWriterStyle.Display, "none");
            }

            try
            {
                // Timezones come from TimeZoneInfo.GetSystemTimeZones, keyed by Id. A user without
                // a stored timezone gets the server's local zone preselected.
                ddlTimezone.DataSource = TimeZoneInfo.GetSystemTimeZones();
                ddlTimezone.DataValueField = "Id";
                ddlTimezone.DataTextField = "DisplayName";
                ddlTimezone.DataBind();
            }
            catch (Exception e)
            {
                log.Error("Error while filling timezone list:", e);
            }

            try
            {
                if (!string.IsNullOrEmpty(lpwebfrontend.User4Settings.User.Timezone))
                {
                    ddlTimezone.SelectedValue = lpwebfrontend.User4Settings.User.Timezone;
                }
                else
                {
                    ddlTimezone.SelectedValue = TimeZoneInfo.Local.Id;
                }
            }
            catch (Exception e)
            {
                log.Error("Error while setting the selected timezone:", e);
            }

            // Theme values are fixed keys stored in UserTheme, while the visible names are
            // language texts. An empty UserTheme selects "Material".
            ddlTheme.Items.Clear();
            ddlTheme.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 3131), "Material"));
            ddlTheme.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 3137), "Aqua"));
            ddlTheme.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 3136), "BlackGlass"));
            ddlTheme.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 3132), "DevEx"));
            ddlTheme.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 3135), "Glass"));
            ddlTheme.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 3149), "MaterialCompact"));
            ddlTheme.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 3138), "Metropolis"));
            ddlTheme.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 3145), "Office2010Black"));
            ddlTheme.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 3133), "Office2010Blue"));
            ddlTheme.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 3143), "Office2003Blue"));
            ddlTheme.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 3139), "Office2003Olive"));
            ddlTheme.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 3144), "Office2010Silver"));
            ddlTheme.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 3140), "Office2003Silver"));
            ddlTheme.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 3141), "PlasticBlue"));
            ddlTheme.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 3142), "RedWine"));
            ddlTheme.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 3134), "Youthful"));
            try
            {
                if (!string.IsNullOrEmpty(lpwebfrontend.User4Settings.User.UserTheme))
                {
                    ddlTheme.SelectedValue = lpwebfrontend.User4Settings.User.UserTheme;
                }
                else
                {
                    ddlTheme.SelectedValue = "Material";
                }
            }
            catch (Exception e)
            {
                log.Error("Error while setting the selected Theme:", e);
            }
            // optionally show user image
            if (UserId != "-1")
            {
				// "?d=mm" asks Gravatar for a default image when the address has none, and http is
				// switched to https.
				var gravatarUrl = GravatarService.GetGravatarUrlForAddress(lpwebfrontend.User4Settings.User.eMail ?? string.Empty) + "?d=mm";
				gravatarUrl = string.IsNullOrEmpty(gravatarUrl) ? gravatarUrl : gravatarUrl.Replace("http://", "https://");
				userImage.ImageUrl = gravatarUrl;
				userImage.ToolTip = lpwebfrontend.User4Settings.User.FirstName + " " + lpwebfrontend.User4Settings.User.LastName;
				// First and last name both empty join to a single space, which trims to empty, so
				// the tooltip falls back to the username.
				if (string.IsNullOrEmpty(userImage.ToolTip.Trim()))
                {
					userImage.ToolTip = lpwebfrontend.User4Settings.User.Username;
				}
			}
        }

        #endregion

        #region private ButtonVisibility() method

        /// <summary>
        /// managest visibility of the buttons
        /// </summary>
        /// <param name="visible">visibility</param>
        private void ButtonVisibility(bool visible)
        {
            // visible is false only for a user not yet stored. The two-factor reset button is
            // further limited to users with a SecretAccessKeyOpen value.
            btnResetPassword.Visible = visible;
            btnResetTwoFactorAuth.Visible = visible;

            // depend on the private key
            if (visible)
            {
                // Reads User4Settings, so when visible is true it must already hold the user.
                string SecretAccessKey = lpwebfrontend.User4Settings.User.SecretAccessKeyOpen;
                btnResetTwoFactorAuth.Visible = !string.IsNullOrEmpty(SecretAccessKey);
            }

            // dont delete the admin
            if (tbUsername.Text == "admin")
            {
                // special user, deletion and name change forbidden
                btnDelete.Visible = false;
                // The username "admin" can't be deleted or renamed, whatever visible is. The check
                // reads the text box, so it applies only once the username is shown there.
                tbUsername.Enabled = false;
            }
            else
            {
                // normal situation
                btnDelete.Visible = visible;
                tbUsername.Enabled = true;
            }

            btnCVMS.Visible = visible;
        }
        #endregion

        #region Page events
        /// <summary>
        /// Page Load events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Registers this page type with AjaxPro, so PrepareMultipleSelection,
                // GetMultipleSelectionResult and AssignProjects can be called from the browser.
                AjaxPro.Utility.RegisterTypeForAjax(typeof(ManageUser));

                // With no session object, the next use throws, and the catch redirects to
                // Start.aspx because lpwebfrontend is still null.
                lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];

                // clear the messages
                lblError.Visible = false;
                lblInfo.Visible = false;
                lblError.Text = "";

                bool valid_user = true;
                if (ASConfiguration.IsDemoHostingAndUser(lpwebfrontend.userloggedin.User))
                {
                    // Kein Zugriff für Demo-User
                    Response.Redirect("Start.aspx?access=denied");
                }

                // Only when IsUserValid returns true for "admin" is the page built; otherwise the
                // request is redirected as access denied.
                valid_user = IsUserValid(lpwebfrontend, "admin");


                log.Info("ManageUser.aspx");

                if (valid_user)
                {
                    Master.Theme = 2;
                    Session["ShowLPWASSidebar"] = "true";

                    if (!IsPostBack)
                    {
                        // option=new starts a new user unless the installation has a BasicLicense,
                        // in which case the browser goes back to the user list. The new-user case
                        // writes sUserID directly, which skips the setter's lookup, and clears
                        // User4Settings.
                        if (Request.Params["option"] == "new")
                        {
							if (!ASConfiguration.BasicLicense)
							{
								sUserID = "-1";
								lbProjects.Visible = false;
								lpwebfrontend.User4Settings = null;
							}
							else 
							{
								// leave
								Response.Redirect("ManageUsers.aspx");
							}
                        }
                        else
                        {
                            // Any other first load edits the user named by MKWebRF_idUser, and the
                            // setter loads that user.
                            UserId = Request.Params["MKWebRF_idUser"];
                        }
                        // The id is kept in a hidden field because fields of the page object are
                        // lost between requests; the postback branch reads it back.
                        hfUserId.Value = UserId;

                        btnUS.Visible = false;

                        // PI is kept so Cancel returns to the same page of the user list.
                        hfPageCount.Value = Request.Params["PI"];

                        FillLabels();
                        FillTextBoxes();
                        FillCombos();
                    }
                    else
                    {
                        // Restoring UserId from the hidden field runs the setter, which reloads
                        // User4Settings before the action handlers use it.
                        UserId = hfUserId.Value;
                        // Actions arrive through the master page's BtnAction rather than through
                        // the click handlers below. The value is cleared after the action has run.
                        switch (Master.BtnAction)
                        {
                            case "save":
                                lbSave_Click(sender, e);
                                break;
                            case "cancel":
                                lbCancel_Click(sender, e);
                                break;
                            case "delete":
                                DeleteUser();
                                break;
                            case "reset":
                                ResetPassword();
                                break;
							case "resettwofactorauth":
								ResetGoogleAuthentication();
								break;
						}
                        Master.BtnAction = string.Empty;
                    }

                    // Administrators have all projects and addresses, so the project and scope
                    // controls are hidden for them. This uses the stored admin flag, not the check
                    // box.
                    if (lpwebfrontend.User4Settings != null
                        && lpwebfrontend.User4Settings.User.IsAdministrator)
                    {
                        lblProjects.Visible = false;
                        lblPermissions.Visible = false;
                        lbProjects.Visible = false;
                        chkAllProjects.Visible = false;
                        chkAllAddresses.Visible = false;
                        chkAddressesWithKey.Visible = false;
                        chkAddressesWithoutKey.Visible = false;
                    }
                    else
                    {
                        lblProjects.Visible = true;
                        lblPermissions.Visible = true;
                        lbProjects.Visible = true;
                        chkAllProjects.Visible = true;
                        chkAllAddresses.Visible = true;
                        chkAddressesWithKey.Visible = true;
                        chkAddressesWithoutKey.Visible = true;
                    }

                    // Buttons are set after the action has run, so a user created by this postback
                    // already gets the edit buttons in the response.
                    if (UserId == "-1")
                    {
                        chkActive.Checked = true;
                        ButtonVisibility(false);
                    }
                    else
                    {
                        ButtonVisibility(true);
                    }

                    // When the hidden field hfReloadProjects holds "true", the combos, including
                    // the default-project list, are rebuilt.
                    if (hfReloadProjects.Value == "true")
                    {
                        FillCombos();
                    }

                    // The "no projects" hint is hidden when the user exists and either has project
                    // entries, is an administrator or has AllProjects set. For a new user,
                    // User4Settings is null, so the hint is shown.
                    if ((lpwebfrontend.User4Settings != null)
                        && ((lpwebfrontend.User4Settings.Projects.Count > 0) || lpwebfrontend.User4Settings.User.IsAdministrator || lpwebfrontend.User4Settings.User.AllProjects)
                        )
                    {
                        lblNoProjectsAssigned.Visible = false;
                    }
                    else
                    {
                        lblNoProjectsAssigned.Visible = true;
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
                log.Error("ManageUser.Page_Load causes an exception: ", ex);
                // Without session state, no message can be rendered in the user's language, so the
                // request is redirected. Otherwise the unexpected-error text is shown.
                if (lpwebfrontend == null)
                {
                    Response.Redirect("Start.aspx?access=denied");
                }
                lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
                lblError.Visible = true;
            }
        }
        #endregion

        #region Button events

        /// <summary>
        /// "Save" button on click. calls the SaveUser method
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void lbSave_Click(object sender, EventArgs e)
        {
            log.Debug("MngUsr.Save called");
            SaveUser();
        }

        /// <summary>
        /// "Cancel" button on click. Redirects back to ManageUsers.aspx
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void lbCancel_Click(object sender, EventArgs e)
        {
            log.Debug("MngUsr.Cancel called");
            // Returns to the user list page whose index arrived as PI on first load.
            Response.Redirect("ManageUsers.aspx?PI=" + hfPageCount.Value);
        }

        /// <summary>
        /// "Delete" button on click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void lbDelete_Click(object sender, EventArgs e)
        {
            log.Debug("MngUsr.Delete called");
        }

        /// <summary>
        /// "Reset Password" button on click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void lbResetPassword_Click(object sender, EventArgs e)
        {
            log.Debug("MngUsr.ResetPassword called");
        }

        /// <summary>
        /// "Logout" button on click. Closes session and redirects to login
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void lbLogout_Click(object sender, EventArgs e)
        {
            log.Debug("MngUsr.Logout called");
            // Abandoning the session discards LPWebFrontend along with the login.
            Session.Abandon();
            Response.Redirect("Login.aspx");
        }

        /// <summary>
        /// prepare the multiple selection
        /// </summary>
        /// <param name="field"></param>
        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public void PrepareMultipleSelection(string field)
        {
            // Ajax calls skip Page_Load, so the session object is read here. For a new user,
            // User4Settings is null and the selection is prepared with an empty username.
            lpwebfrontend = Session["LPWebFrontend"] as LPWebFrontend;
            if (lpwebfrontend.User4Settings == null)
            {
                // new user -> no category
                clMultipleSelection.PrepareMultipleSelection(field, string.Empty, Session);
            }
            else
            {
                clMultipleSelection.PrepareMultipleSelection(field, lpwebfrontend.User4Settings.User.Username, Session);
            }

            return;
        }

        /// <summary>
        /// Return the Result list of the Multiple Selection Settings
        /// 
        /// Returns list as:
        /// Value1/Display1;Value2/Display2;...;
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        [AjaxMethod(HttpSessionStateRequirement.Read)]
        public string GetMultipleSelectionResult(string field)
        {
            // Reads the settings object stored in Session["MultipleSelectionSettings"] and returns
            // its Result string.
            clMultipleSelection multipleSelectionSettings = Session["MultipleSelectionSettings"] as clMultipleSelection;
            return multipleSelectionSettings.Result;
        }

        /// <summary>
        /// Assigns projects to the user
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="projects"></param>
        /// <returns></returns>
        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public string AssignProjects(string userId, string projects)
        {
            string[] splittedProjects;

            bool found = false;

            try
            {
                lpwebfrontend = Session["LPWebFrontend"] as LPWebFrontend;

                // Input not starting with "selected" returns "noselection". Otherwise nine
                // characters, the prefix plus one separator, are cut off, so "selected:A;B" leaves
                // "A;B".
                if (projects.StartsWith("selected"))
                {
                    projects = projects.Substring(9);

                    splittedProjects = projects.Split(';');

                    UserBO userBO = lpwebfrontend.Users.getByID(userId);

                    // Every current assignment is first marked for deletion. Listed projects are
                    // then unmarked or added, so any project left off the list is removed when
                    // saveProjects runs.
                    userBO.Projects.setAllToDelete();

                    // A non-empty list clears AllProjects and stores the user right away. An empty
                    // list keeps the flag, and since "".Split yields one empty name, every
                    // assignment stays marked for deletion.
                    if (!string.IsNullOrEmpty(projects))
                    {
                        if (userBO.User.AllProjects)
                        {
                            userBO.User.AllProjects = false;
                            if (!userBO.save(ASConfiguration.ConnectionString))
                            {
                                throw new Exception("Storing user failed!");
                            }
                        }
                        else
                        {
                            // nothing to do
                        }
                    }

                    // Each configured project in ASConfiguration.Projects is matched by trimmed
                    // name against the list. Listed names that are not configured are ignored.
                    foreach (WebProject webProject in ASConfiguration.Projects)
                    {
                        found = false;

                        for (int i = 0; i < splittedProjects.Length; i++)
                        {
                            if (splittedProjects[i].Trim() == webProject.Projectname)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (found)
                        {
                            // An existing assignment is kept by clearing ToDelete. A missing one
                            // is added through addProject, and a false result aborts with "error".
                            ASProjectUser apu = userBO.getProjectByProjectId(webProject.Projectname);
                            if (apu == null)
                            {
                                if (!userBO.addProject(ASConfiguration.ConnectionString, webProject))
                                {
                                    throw new Exception("Adding project assignmants failed!");
                                }
                            }
                            else
                            {
                                apu.ToDelete = false;
                            }
                        }
                        else
                        {
                            // not selected: stays marked for deletion
                        }
                    }

                    // saveProjects stores additions and deletions together. Any failure throws and
                    // the catch returns "error", while "" means success.
                    if (!userBO.saveProjects(ASConfiguration.ConnectionString))
                    {
                        throw new Exception("Storing project assignmants failed!");
                    }
                }
                else
                {
                    return "noselection";
                }
            }
            catch (Exception ex)
            {
                log.Error("ManageUser.AssignProjects causes an exception: ", ex);
                return "error";
            }

            return "";
        }
		#endregion

		#region private ResetGoogleAuthentication() method

        /// <summary>
        /// Reset Google Authentication
        /// </summary>
        private void ResetGoogleAuthentication()
        {
            log.Debug("MngUsr.ResetGoogleAuthentication called");

            string con = ASConfiguration.ConnectionString;
            MySqlConnection myConnection = new MySqlConnection(con);
            try
            {
                // Clears SecretAccessKey and RecoveryCodes for the edited id directly in tblUser,
                // leaving the user with no two-factor secret or recovery codes.
                string sSQL = "UPDATE tblUser " +
                                 "SET SecretAccessKey = NULL," +
                                      "RecoveryCodes = NULL " +
                                 "WHERE idUser=@idUser";

                MySqlCommand myQuery = new MySqlCommand(sSQL, myConnection);
                myQuery.Parameters.AddWithValue("@idUser", UserId);
                myConnection.Open();
                myQuery.ExecuteNonQuery();

                // The SQL update bypasses the user objects, so the session's user collection is
                // dropped rather than left holding the old secret.
                lpwebfrontend.Users = null;

                lblInfo.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 3199);
                lblInfo.Visible = true;
                // The status line gets the same text FillTextBoxes uses for a user without a
                // secret.
                lblTwoFactorAuth.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4014) + " : " + LanguageCollection.getTextForID(lpwebfrontend.Language, 232);
            }
            catch (Exception ex)
            {
                log.Error("Error while reseting google authentication: ", ex);
                lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4000);
                lblError.Visible = true;
            }
                
            finally
            {
               // The connection is closed in finally, whether or not the update succeeded.
               myConnection.Close();
            }



        }

        #endregion
	}
}
