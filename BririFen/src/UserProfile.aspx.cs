/*
 * Shows and saves the signed-in user's profile through the OWIN user manager. On the first GET,
 * FillLabels and FillPageControls load the user, build the theme, time zone, date format and
 * language lists, select the user's stored values and set the Gravatar image and its change link.
 * The save handler reads the controls back into the user record and applies the new language token
 * and theme to ResourceConfig and GlobalResources before saving with Update. FormLayout_Load sets
 * the localized captions on every request and hides the two-factor item when the request comes
 * through the hosting id from configuration.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Owin;
using SelvaLix.service;
using DevExpress.Data.Helpers;
using DevExpress.Web;
using DevExpress.Web.Internal;
using BririFen.Models;

namespace BririFen
{
    public partial class UserProfile : System.Web.UI.Page
    {
        /// <summary>
        /// One logger per class, named after the declaring type.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// The controls are filled only on the first GET. On postback the values the user edited
        /// are kept, so the save handler reads the user's input and not the stored profile.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {                
                if (!IsPostBack)
                {
                    FillLabels();   
                    FillPageControls();
                }
            }
            catch (Exception ex)
            {
                log.Error("Error occured in user profile page load : " + ex);
                
                this.ErrorMessage.Visible = true;
                this.ErrorMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "general_error_msg");
            }          
        }

        /// <summary>
        /// The user manager is fetched again for this request, and the user is reloaded by id
        /// before the control values are copied onto it.
        /// </summary>
        protected void UpdateUser_Click(object sender, EventArgs e)
        {
            try
            {
                var manager = Context.GetOwinContext().GetUserManager<ApplicationUserManager>();
                var user = manager.FindById<ApplicationUser, string>(User.Identity.GetUserId());

                user.TwoFactorEnabled = this.chkTFA.Checked;
                user.FirstName = this.firstNameTextBox.Text;
                user.LastName = this.lastNameTextBox.Text;
                user.CompanyName = this.companyNameTextBox.Text;

                // Each combo box must have a selected item; if not, SelectedItem is null and the
                // exception ends in the catch, which logs it and shows the general error message.
                user.Language = this.languageComboBox.SelectedItem.Value.ToString();
                // Set before Update runs. Later texts in this request, including the success or
                // error message, are looked up with whatever token SetLanguageToken leaves, and
                // the new language and theme stay applied even when Update fails.
                ResourceConfig.SetLanguageToken(user.Language);

                user.Theme = this.themeComboBox.SelectedItem.Value.ToString();
                GlobalResources.Theme = user.Theme;

                user.Timezone = this.timezoneComboBox.SelectedItem.Value.ToString();
                user.DateFormat = this.dateFormatComboBox.SelectedItem.Value.ToString();        
                // Local server time, not UTC and not the user's chosen time zone.
                user.ModifiedDate = DateTime.Now;

                log.Debug("Update User Details - Username :  " + txtEmail.Text + " First Name : " + this.firstNameTextBox.Text + " Last Name : " + this.lastNameTextBox.Text + " Company Name : " + this.companyNameTextBox.Text + " Language : " + this.languageComboBox.SelectedItem.Value.ToString() + " Timezone : " + this.timezoneComboBox.SelectedItem.Value.ToString() + " DateFormat : " + this.dateFormatComboBox.SelectedItem.Value.ToString());

                // The outcome of the save is shown in InfoMessage on success. On failure, the
                // general error text is joined with the first error string from the result.
                var result = manager.Update(user);
                if (result.Succeeded)
                {
                    this.InfoMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "save_success_info_msg");
                }
                else
                {
                    this.ErrorMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "general_error_msg") + " " + result.Errors.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                // Errors here are logged and the general error message is shown to the user.
                log.Error("Error occured in UpdateUser_Click : " + ex);

                this.ErrorMessage.Visible = true;
                this.ErrorMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "general_error_msg");
            }          
        }

        /// <summary>
        /// Sets the button and header texts, the required-field messages for the four text boxes,
        /// and the email format message. Failures are logged and the page renders with the markup
        /// texts.
        /// </summary>
        protected void FillLabels()
        {
            try
            {
                this.btnSave.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "save_button_text");
                this.lblHeader.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "user_profile");

                this.txtEmail.ValidationSettings.RequiredField.ErrorText = CPConfiguration.getText(ResourceConfig.LanguageToken, "required_text");
                this.firstNameTextBox.ValidationSettings.RequiredField.ErrorText = CPConfiguration.getText(ResourceConfig.LanguageToken, "required_text");
                this.lastNameTextBox.ValidationSettings.RequiredField.ErrorText = CPConfiguration.getText(ResourceConfig.LanguageToken, "required_text");
                this.companyNameTextBox.ValidationSettings.RequiredField.ErrorText = CPConfiguration.getText(ResourceConfig.LanguageToken, "required_text");
                this.txtEmail.ValidationSettings.RegularExpression.ErrorText = CPConfiguration.getText(ResourceConfig.LanguageToken, "invalid_email_text");
            }
            catch (Exception ex)
            {
                log.Error("Error occured in FillLabels : " + ex);
            }            
        }

        /// <summary>
        /// Each combo box is selected by comparing item values with the stored user field, so a
        /// stored value that matches no item leaves nothing selected. Any failure is logged only,
        /// which can leave the form partly filled.
        /// </summary>
        protected void FillPageControls()
        {
            try
            {
                var manager = Context.GetOwinContext().GetUserManager<ApplicationUserManager>();
                var user = manager.FindById<ApplicationUser, string>(User.Identity.GetUserId());

                this.txtEmail.Text = user.Email;
                this.firstNameTextBox.Text = user.FirstName;
                this.lastNameTextBox.Text = user.LastName;
                this.companyNameTextBox.Text = user.CompanyName;

                this.chkTFA.Checked = user.TwoFactorEnabled;

                // This selection runs on the items defined in markup. FillLanguageCombo at the end
                // clears them, reloads them from the database and selects the language again.
                foreach (ListEditItem item in this.languageComboBox.Items)
                {
                    if (item.Value.ToString() == user.Language)
                    {
                        item.Selected = true;
                    }
                }

                this.themeComboBox.Items.Clear();             
                this.themeComboBox.DataSource = ThemesProvider.GetThemes();
                this.themeComboBox.DataBind();

                // A user with no stored theme gets "Material" selected.
                string userTheme = string.IsNullOrEmpty(user.Theme) ? "Material" : user.Theme;
                foreach (ListEditItem item in this.themeComboBox.Items)
                {
                    if (item.Value.ToString() == userTheme)
                    {
                        item.Selected = true;
                    }
                }

                this.timezoneComboBox.Items.Clear();
                // Items use TimeZoneInfo.Id as the value and DisplayName as the text, so
                // user.Timezone is compared against system time zone ids.
                this.timezoneComboBox.DataSource = TimeZoneInfo.GetSystemTimeZones();
                this.timezoneComboBox.ValueField = "Id";
                this.timezoneComboBox.TextField = "DisplayName";

                this.timezoneComboBox.DataBind();                            

                foreach (ListEditItem item in this.timezoneComboBox.Items)
                {
                    if (item.Value.ToString() == user.Timezone)
                    {
                        item.Selected = true;
                    }
                }
                this.dateFormatComboBox.Items.Clear();

                // Today's parts are not zero-padded. A day of 5 and a month of 3 show as 5.3 in
                // the German sample and 3/5 in the American sample, while the stored value is the
                // .NET format string.
                var day = DateTime.Now.Day.ToString();
                var month = DateTime.Now.Month.ToString();
                var year = DateTime.Now.Year.ToString();                

                ListEditItem leItem = new ListEditItem();
                leItem = new ListEditItem();
                leItem.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "dateformat_german") +  ": " + day + "." + month + "." + year;
                leItem.Value = "dd.MM.yyyy HH:mm:ss";
                this.dateFormatComboBox.Items.Add(leItem);

                leItem = new ListEditItem();
                leItem.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "dateformat_american") + ": " + month + "/" + day + "/" + year;
                leItem.Value = "MM/dd/yyyy HH:mm:ss";
                this.dateFormatComboBox.Items.Add(leItem);

                leItem = new ListEditItem();
                leItem.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "dateformat_english") + ": " + day + "/" + month + "/" + year;
                leItem.Value = "dd/MM/yyyy HH:mm:ss";
                this.dateFormatComboBox.Items.Add(leItem);

                foreach (ListEditItem item in this.dateFormatComboBox.Items)
                {
                    if (item.Value.ToString() == user.DateFormat)
                    {
                        item.Selected = true;
                    }
                }

                // Must come after the user is loaded, because it needs the user's language to
                // select the right item.
                FillLanguageCombo(user.Language);

                string profileImageUrl = Gravatar.NET.GravatarService.GetGravatarUrlForAddress(this.Context.User.Identity.GetUserName() ?? string.Empty) + "?d=mm";
                profileImageUrl = string.IsNullOrEmpty(profileImageUrl) ? profileImageUrl : profileImageUrl.Replace("http://", "https://");
                this.userImage.ImageUrl = profileImageUrl;
                // A null stored language makes ChangeGravatarLink throw, and the exception ends in
                // this method's catch.
                this.hlChangeAvatar.NavigateUrl = ChangeGravatarLink(user.Language);
            }
            catch (Exception ex)
            {
                log.Error("Error occured in FillPageControls : " + ex);
            }            
        }

        /// <summary>
        /// Rebuilds the language list from every row of tblCPLanguage, with LanguageName as the
        /// text and LangToken as the value, then selects the row whose token equals userLang. If
        /// the query fails, the error is logged and the combo stays cleared.
        /// </summary>
        private void FillLanguageCombo(string userLang)
        {
            try
            {
                this.languageComboBox.Items.Clear();
                var langs = SelvaLix.Domain.Services.CPLanguageService.getByQuery(ASConfiguration.ConnectionString, "SELECT * FROM tblCPLanguage");
                foreach (SelvaLix.Domain.Entities.CPLanguage lang in langs)
                {
                    ListEditItem item = new ListEditItem();
                    item.Text = lang.LanguageName;
                    item.Value = lang.LangToken;
                    this.languageComboBox.Items.Add(item);
                }

                foreach (ListEditItem item in this.languageComboBox.Items)
                {
                    if (item.Value.ToString() == userLang)
                    {
                        item.Selected = true;
                    }
                }
            }
            catch(Exception ex)
            {
                log.Error("Error occured in user profile fill language combo : " + ex);
            }
        }

        /// <summary>
        /// "de" in any letter case gives the German Gravatar login page; every other language gets
        /// the English one.
        /// </summary>
        public static string ChangeGravatarLink(string language)
        {
            string link = "https://en.gravatar.com/site/login";
            if (language.ToLower() == "de") link = "https://de.gravatar.com/site/login";
            return link;
        }

        /// <summary>
        /// Runs on every request and sets the localized captions of all named layout items.
        /// </summary>
        protected void FormLayout_Load(object sender, EventArgs e)
        {
            try
            {
                DevExpress.Web.ASPxFormLayout formlayout = sender as DevExpress.Web.ASPxFormLayout;
                formlayout.FindItemOrGroupByName("UserData").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "change_basic_profile");
                formlayout.FindItemOrGroupByName("FirstName").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "first_name");
                formlayout.FindItemOrGroupByName("LastName").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "last_name");
                formlayout.FindItemOrGroupByName("CompanyName").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "company_name");
                formlayout.FindItemOrGroupByName("Language").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "language_name");
                formlayout.FindItemOrGroupByName("Email").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "user_email");
                formlayout.FindItemOrGroupByName("Theme").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "user_theme");
                formlayout.FindItemOrGroupByName("Timezone").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "user_timezone");
                formlayout.FindItemOrGroupByName("DateFormat").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "user_dateformat");
                formlayout.FindItemOrGroupByName("RegTFA").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "user_tfa");

                //Hide Two-Factor Authentication if user is inside web appointment page (can't register other authentication providers)
                string webAppointmentCode = ConfigurationManager.AppSettings["HostingIdSSO"];
                // With HostingIdSSO set to "abc", a request URL containing "abc" hides the item.
                // An empty or missing setting always keeps it shown.
                formlayout.FindItemOrGroupByName("RegTFA").Visible = string.IsNullOrEmpty(webAppointmentCode) || !Request.Url.OriginalString.Contains(webAppointmentCode);
            }
            catch (Exception ex)
            {
                log.Error("Error occured in FormLayout_Load : " + ex);
            }
        }
    }
}
