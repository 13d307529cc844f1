/*
 * Lets a signed-in user submit a serial number and reports the result in the language chosen by
 * the resource language token. On the first request the button, header and validation texts are
 * filled in, and the form layout's load handler sets the group and item captions. On submit, the
 * handler looks up the current user, then passes their email and the entered serial to the
 * activation service along with the "AS3" connection string. It turns the integer status that
 * comes back into either an info message or an error message.
 */
using SelvaLix.service;
using log4net;
using BririFen.Models;
using System;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Configuration;
using SelvaLix.Domain.Services;
using MySql.Data.MySqlClient;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using DevExpress.Web;

namespace BririFen
{
    /// <summary>
    /// This class represents the add serial number form functionality for the webpage displayed on the site
    /// </summary>
    public partial class AddSerialNumber : System.Web.UI.Page
    {
        //-------------------INITIALIZING CONNECTION STRING-------------------
        private string constring = ConfigurationManager.ConnectionStrings["AS3"].ConnectionString;
        //-------------------INITIALIZING CONNECTION STRING-------------------

        //-------------------LOGGING-------------------
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        //-------------------LOGGING-------------------

        /// <summary>
        /// Get and Set the Status Message label
        /// </summary>
        /// <returns>Return the Status Message</returns>
        protected string StatusMessage
        {
            get;
            private set;
        }

        /// <summary>
        /// Method to render the add serial number form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Labels are filled only on the first request, not on postbacks such as the submit
                // click.
                if (!IsPostBack)
                {
                    //Fill fields with language data
                    FillLabels();
                }
            }
            catch (Exception ex)
            {
                log.Error("Error occured in AddSerialNumber page load : " + ex);
                ErrorMessage.Visible = true;
                // The fallback error text comes from the same language token as the page labels,
                // so it appears in the user's chosen language.
                ErrorMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "general_error_msg");
            }
        }

        /// <summary>
        /// Method to fill the front-end with language parameters
        /// </summary>
        protected void FillLabels()
        {
            try
            {
                btnAddSerialNumber.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "add_serial_number_btn");
                lblHeader.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "add_serial_number_form");
                // The required-field validation text on the serial number box is localized here
                // too, so an empty submission shows the translated message.
                txtSerialNumber.ValidationSettings.RequiredField.ErrorText = CPConfiguration.getText(ResourceConfig.LanguageToken, "required_text");
            }
            catch (Exception ex)
            {
                // A failed lookup is only logged, and the page keeps rendering with whatever texts
                // were already set.
                log.Error("Error occured in FillLabels : " + ex);
            }
        }

        /// <summary>
        /// Method to add the serial number provided by user to the system
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void AddSerialNumberRequest(object sender, EventArgs e)
        {
            // The user manager comes from the OWIN context of the current request and is used to
            // find the signed-in user's record, whose email is sent along with the serial.
            var manager = Context.GetOwinContext().GetUserManager<ApplicationUserManager>();
            ApplicationUser user = manager.FindById(User.Identity.GetUserId());

            // Only MySqlException is caught here, so any other exception leaves this handler
            // uncaught.
            try
            {
                // The service returns an integer status code, and the switch below treats 0 as
                // success.
                int addSerialNumberResult = ASActivationService.addSerialInCP(constring, user.Email, txtSerialNumber.Text, "");

                // Each handled case sets one label's text and hides the other, so only one message
                // shows at a time; a code not listed, such as 3012, changes neither label.
                switch (addSerialNumberResult)
                {
                    case 0:
                        InfoMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "add_serial_number_lpwOk");
                        InfoMessage.Visible = true;
                        ErrorMessage.Visible = false;
                        break;

                    case 3010:
                        ErrorMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "add_serial_number_lpwKeyAlreadyUsed");
                        ErrorMessage.Visible = true;
                        InfoMessage.Visible = false;
                        break;

                    case 3008:
                        ErrorMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "add_serial_number_lpwStoreError");
                        ErrorMessage.Visible = true;
                        InfoMessage.Visible = false;
                        break;


                    case 3999:
                        ErrorMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "add_serial_number_lpwUnknownError");
                        ErrorMessage.Visible = true;
                        InfoMessage.Visible = false;
                        break;

                    case 3015:
                        ErrorMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "add_serial_number_lpwKeyDoesNotExist");
                        ErrorMessage.Visible = true;
                        InfoMessage.Visible = false;
                        break;

                    case 3011:
                        ErrorMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "add_serial_number_lpwUnknownProject");
                        ErrorMessage.Visible = true;
                        InfoMessage.Visible = false;
                        break;
                }
            }
            catch (MySqlException ex)
            {
                // The exception is only logged, so both message labels stay as they were before
                // the click.
                log.Error("Error occured in SendLinkEmailNotification : " + ex);
            }
        }

        /// <summary>
        /// Populates the captions in the form layout on load for the page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void AddSerialNumberFormLayout_Load(object sender, EventArgs e)
        {
            try
            {
                // The layout's Load event runs on every request, so the captions are set again on
                // each postback; if sender is not an ASPxFormLayout, the null reference is caught
                // below.
                ASPxFormLayout layout = sender as ASPxFormLayout;
                // Items are found by the names given in the page markup, so renaming an item there
                // requires the same change here.
                layout.FindItemOrGroupByName("AddSerialNumberData").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "add_serial_number_subheader");
                layout.FindItemOrGroupByName("SerialNumber").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "serial_number_txt");
            }
            catch (Exception ex)
            {
                log.Error("Error occured in LinkEmailFormLayout_Load : " + ex);
            }
        }

        private void AddErrors(IdentityResult result)
        {
            foreach (string error in result.Errors)
            {
                // An empty key adds each identity error to the model as a whole rather than to a
                // specific field.
                ModelState.AddModelError("", error);
            }
        }
    }
}
