/*
 * Lets a signed-in user request a license activation key for the product, module and serial number
 * taken from the query string. The first GET fills localized labels, the read-only project name,
 * the user's email, the serial number and the installation code type, and keeps the type and a
 * lookup counter in ViewState. A postback from the alternate button repeats the type lookup with
 * the next counter value. A postback from the save button sends the form values and the stored
 * type to WSWorker and shows the returned key, or the general error message when the result code
 * is not zero.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SelvaLix.service;
using DevExpress.Web;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using SelvaLix;
using SelvaLix.Impl;
using SelvaLix.Domain.Services;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using System.Configuration;
using BririFen.Models;



namespace BririFen
{
    public partial class ActivateLicense : System.Web.UI.Page
    {
        /// <summary>
        /// One logger per class, named after the declaring type, so log entries from this page can
        /// be filtered by class name.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Fetched once in the constructor and shared by the click handler and FillPageControls to
        /// look up the signed-in user by id.
        /// </summary>
        private ApplicationUserManager manager;
        /// <summary>
        /// Read from the "AS3" connection string when the page object is created; only
        /// FillProjectNameAndHelpLink uses it, to load project settings.
        /// </summary>
        private string constring = System.Configuration.ConfigurationManager.ConnectionStrings["AS3"].ConnectionString;


        public ActivateLicense()
        {
            this.manager = Context.GetOwinContext().GetUserManager<ApplicationUserManager>();
        }

        /// <summary>
        /// The key panel is hidden at the start of every request, postbacks included, so a key
        /// shows only in the response to the click that produced it. The page is filled only on the
        /// first GET and relies on ViewState after that.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                divCreatedKey.Visible = false;
                if (!IsPostBack)
                {                  
                    FillLabels();
                    FillPageControls();
                }
            }
            catch (Exception ex)
            {
                log.Error("Error occured in ActivateLicense page load : " + ex);

                this.ErrorMessage.Visible = true;
                this.ErrorMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "general_error_msg");
            }
        }
               
        /// <summary>
        /// Product, module and serial number come from the query string again, not from the text
        /// boxes. The installation code type is whatever FillInstallationCode last stored in
        /// ViewState. A result code of 0 counts as success, and any other code shows only the
        /// general error message.
        /// </summary>
        protected void ActivateLicense_Click(object sender, EventArgs e)
        {
            try
            {
                log.Debug("ActivateLicense_Click called");
                string productKey = System.Convert.ToString(Request.QueryString["pname"]);
                string productModule = System.Convert.ToString(Request.QueryString["mod"]);
                // Set by FillInstallationCode. If that call never stored a value, Convert.ToInt32
                // of the null ViewState entry gives 0.
                int instcodeType = System.Convert.ToInt32((this.ViewState["InstcodeType"]));
                string serialNumber = System.Convert.ToString(Request.QueryString["key"]);
                string agentInstcode = SystemIDTextBox.Text;
                string customerName = customerNameTextBox.Text;              

                // The email sent with the request is the account's stored email, not the contents
                // of EmailTextBox.
                ApplicationUser user = manager.FindById<ApplicationUser, string>(User.Identity.GetUserId());
                string userEmail = user.Email;

                WSWorker ws = new WSWorker();                
                // The request also carries the caller's IP address from WebFrontendHelper and the
                // fixed source tag "CP".
                ActivationKeyForCP activationKeyForCP = ws.getActivationKeyForUser(productKey, productModule, serialNumber, customerName, userEmail, agentInstcode, instcodeType, WebFrontendHelper.GetUserIp(Context.Request), "CP");

                log.Debug("ActivateLicense_Click Result : ResultCode -  " + activationKeyForCP.ResultCode);

                if (activationKeyForCP.ResultCode == 0)
                {
                    this.lblKeyHeader.Visible = true;
                    this.divCreatedKey.Visible = true;
                    this.lblKeys.Text = activationKeyForCP.ActivationKey;
                }
                else
                {
                    this.ErrorMessage.Visible = true;
                    this.ErrorMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "general_error_msg");
                }
            }
            catch (Exception ex)
            {
                log.Error("Error occured in ActivateLicense_Click : " + ex);

                this.ErrorMessage.Visible = true;
                this.ErrorMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "general_error_msg");
            }
        }

        /// <summary>
        /// Only sets texts and hides the key header. Any failure is logged and swallowed, so the
        /// page still renders with default texts. Help link visibility is decided later, in
        /// FillProjectNameAndHelpLink.
        /// </summary>
        protected void FillLabels()
        {
            try
            {
                this.btnSave.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "activate_license_button_text");
                this.lblHeader.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "activate_license_header");               
                this.EmailTextBox.ValidationSettings.RequiredField.ErrorText = CPConfiguration.getText(ResourceConfig.LanguageToken, "required_text");
                this.SystemIDTextBox.ValidationSettings.RequiredField.ErrorText = CPConfiguration.getText(ResourceConfig.LanguageToken, "required_text");
                this.customerNameTextBox.ValidationSettings.RequiredField.ErrorText = CPConfiguration.getText(ResourceConfig.LanguageToken, "required_text");

                this.lblKeyHeader.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "unlock_key_header");
                this.lblKeyHeader.Visible = false;
                this.lblCopyKeyText.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "unlock_key_copy_key");

                //help link
                this.lnkHelpLink.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "link_help_click_here");
                this.lblHelpLnk.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "unlock_key_hlp_link_text");

            }
            catch (Exception ex)
            {
                log.Error("Error occured in FillLabels : " + ex);
            }
        }

        /// <summary>
        /// Order matters: the project name and help link are set before the installation code
        /// lookup. Because FillProjectNameAndHelpLink has no catch of its own, an exception there
        /// jumps to this catch, and FillInstallationCode is then skipped.
        /// </summary>
        protected void FillPageControls()
        {
            try
            {
                ApplicationUser user = manager.FindById<ApplicationUser, string>(User.Identity.GetUserId());
                this.EmailTextBox.Text = user.Email;

                this.serialNumberTextBox.Text = System.Convert.ToString(Request.QueryString["key"]);

                FillProjectNameAndHelpLink();               
                FillInstallationCode();               
                
            }
            catch (Exception ex)
            {
                log.Error("Error occured in FillPageControls : " + ex);
            }
        }

        /// <summary>
        /// Called on the first load and on each alternate-code click. ViewState["Counter"] starts
        /// empty, which converts to 0. Each call passes the current value as the iteration and then
        /// adds one, so the first load asks for iteration 0, the first click for 1, the second for
        /// 2.
        /// </summary>
        protected void FillInstallationCode()
        {
            try
            {
                log.Debug("FillInstallationCode called");
                string projectKey = System.Convert.ToString(Request.QueryString["pname"]);
                int iteration = System.Convert.ToInt32(this.ViewState["Counter"]);
                InstCodeTypeResult icResult = ASConfiguration.getInstcodeTypeResult(projectKey, iteration);
                log.Debug("FillInstallationCode ResultCode : " + icResult.ResultCode + " InstcodeType : " + icResult.InstcodeType + " NextICAvaillable : " + icResult.NextICAvaillable.ToString() + " Iteration : " + iteration);
                // The counter is raised even when ResultCode is not 0, so the next click moves on
                // to the next iteration. It stays unchanged only if the lookup itself throws.
                this.ViewState["Counter"] = System.Convert.ToInt32(this.ViewState["Counter"]) + 1;

                if (icResult.ResultCode == 0)
                {
                    this.ViewState["InstcodeType"] = icResult.InstcodeType;
                    // The alternate button stays visible only while the lookup reports that
                    // another installation code type exists after this one.
                    this.btnAltInstCode.Visible = icResult.NextICAvaillable;

                    // The "{0}" placeholder in the localized caption is replaced with the type
                    // number. For type 2, a caption such as "System ID {0}" becomes "System ID 2".
                    this.FormLayout.FindItemOrGroupByName("SystemID").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "actlic_system_id").Replace("{0}", System.Convert.ToString(icResult.InstcodeType));
                    this.btnAltInstCode.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "link_gneneral_text").Replace("{0}", System.Convert.ToString(icResult.InstcodeType));
                    
                }
                else
                {
                    this.ErrorMessage.Visible = true;
                    this.ErrorMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "general_error_msg");
                }
            }
            catch (Exception ex)
            {
                log.Error("Error occured in FillInstallationCode : " + ex);

                this.ErrorMessage.Visible = true;
                this.ErrorMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "general_error_msg");
            }
        }

        /// <summary>
        /// If no project matches pname, the name box is left empty, projId is -1, everything below
        /// is skipped and the help controls keep their markup visibility. Only the first row of the
        /// project settings aggregate is used.
        /// </summary>
        protected void FillProjectNameAndHelpLink()
        {
            string productKey = System.Convert.ToString(Request.QueryString["pname"]);
            string productModule = System.Convert.ToString(Request.QueryString["mod"]);

            LPModule module;
            WebProject prj = ASConfiguration.Projects.getProjectByIdOrDesc(productKey);
            this.projectNameTextBox.Text = prj is null ? string.Empty : prj.ProjectDescription;                      
            int projId = prj is null ? -1 : prj.idProject;

            // Project settings are loaded only when a project was found, since -1 marks the
            // not-found case.
            if (!(projId == -1))
            {
                ASProjectAggregate aspPrjs = ASProjectService.getByProjectId(constring, projId);
                if (aspPrjs.Count > 0)
                {
                    //set help link
                    if (!(string.IsNullOrEmpty(aspPrjs[0].UnlockKeyHelpLink)))
                    {
                        this.lnkHelpLink.NavigateUrl = aspPrjs[0].UnlockKeyHelpLink;
                        this.lnkHelpLink.Visible = true;
                        this.lblHelpLnk.Visible = true;
                    }
                    else
                    {
                        this.lnkHelpLink.Visible = false;
                        this.lblHelpLnk.Visible = false;
                    }

                    // ProductNameType picks the display name. 1 is the project description; 2 is
                    // the description followed by the module name in brackets; 3 is the module
                    // name alone. Types 2 and 3 fall back to the description when mod is empty,
                    // and any other value uses the description.
                    switch (aspPrjs[0].ProductNameType)
                    {
                        case 1://product name
                            this.projectNameTextBox.Text = prj.ProjectDescription;
                            break;
                        case 2://product name + module name                          
                            if (!string.IsNullOrEmpty(System.Convert.ToString(productModule)))
                            {
                                // The module is looked up by id or name from the mod query value.
                                module = prj.getModuleByIdOrName(productModule);
                                this.projectNameTextBox.Text = prj.ProjectDescription + " ( " + module.ModuleName + " )";
                            }
                            else
                            {
                                this.projectNameTextBox.Text = prj.ProjectDescription;
                            }                                                       
                            break;
                        case 3://module name
                            if (!string.IsNullOrEmpty(System.Convert.ToString(productModule)))
                            {
                                module = prj.getModuleByIdOrName(productModule);
                                this.projectNameTextBox.Text = module.ModuleName;
                            }
                            else
                            {
                                this.projectNameTextBox.Text = prj.ProjectDescription;
                            }
                            break;
                        default:
                            this.projectNameTextBox.Text = prj.ProjectDescription;
                            break;
                    }
                }
                else
                {
                    this.lnkHelpLink.Visible = false;
                    this.lblHelpLnk.Visible = false;
                }
            }
        }     

        /// <summary>
        /// Runs as the layout's Load handler on every request, postbacks included, so the captions
        /// are set again each time. The sender is cast to the form layout.
        /// </summary>
        protected void FormLayout_Load(object sender, EventArgs e)
        {
            try
            {
                ASPxFormLayout formlayout = sender as ASPxFormLayout;
                formlayout.FindItemOrGroupByName("UserData").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "activate_license_subheader");
                formlayout.FindItemOrGroupByName("ProjectName").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "actlic_project_name");
                formlayout.FindItemOrGroupByName("SerialNumber").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "actlic_serial_number");
                formlayout.FindItemOrGroupByName("CustomerName").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "actlic_customer_name");
                formlayout.FindItemOrGroupByName("Email").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "user_email");
            }
            catch (Exception ex)
            {
                log.Error("Error occured in FormLayout_Load : " + ex);
            }
        }

        /// <summary>
        /// Asks for the next installation code type. Because Page_Load does not refill on postback,
        /// this handler alone moves the counter forward.
        /// </summary>
        protected void btnAltInstCode_Click(object sender, EventArgs e)
        {
            FillInstallationCode();
        }
    }
}
