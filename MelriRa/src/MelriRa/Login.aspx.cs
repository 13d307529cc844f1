/*
 * Checks a user name and password against tblUser and applies the active flag, IP list and license
 * rules. On success it fills the per-user LPWebFrontend object and redirects to the next page; it
 * also mails a new password when one is forgotten. Page_Load builds a fresh LPWebFrontend on every
 * request, reads the email settings and language texts, and handles the timeout, logout and
 * origin-URL query parameters. Login_Click then stores that object in Session["LPWebFrontend"].
 * The two-factor and password-expiry checks share company information cached in
 * Session["CompanyInformation"], and Login_Click calls them in that order.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Net.Mail;
using System.IO;
using System.Security.Cryptography;
using MySql.Data.MySqlClient;

using ActivationServer.AppCode.core;
using ActivationServer.AppCode.service;
using ActivationServer.AppCode.helper;

using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.BObjects;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using SelvaLix.Impl;
using SelvaLix.service;
using MelriRa;

using PelteLinMySQL.NET;


namespace MelriRa
{
	/// <summary>
	/// Summary description for WebFormLogin.
	/// </summary>
	public class WebFormLogin : System.Web.UI.Page
	{
		/// <summary>
		/// divWrapper gets its CSS class in Page_Load. The tr... rows below are hidden or shown
		/// through their style attributes, which switches the page between the login form and the
		/// password-request form.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlGenericControl divWrapper;
		protected System.Web.UI.HtmlControls.HtmlGenericControl TRHeader;
		protected System.Web.UI.WebControls.Label lblHeader;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected System.Web.UI.WebControls.Label lblInfo;
		protected System.Web.UI.WebControls.Label lblError;
        protected System.Web.UI.HtmlControls.HtmlGenericControl trUsername;
        protected System.Web.UI.WebControls.Label lblUsername;
		protected System.Web.UI.WebControls.TextBox tbUsername;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvUsername;
        protected System.Web.UI.HtmlControls.HtmlGenericControl trPass;
        protected System.Web.UI.WebControls.Label lblPassword;
		protected System.Web.UI.WebControls.TextBox tbPassword;
        protected System.Web.UI.HtmlControls.HtmlGenericControl trButtons2;

        protected System.Web.UI.HtmlControls.HtmlImage imgForgetPassword;
        protected System.Web.UI.WebControls.Label lblForgetPassword;
        protected System.Web.UI.HtmlControls.HtmlImage imgCancel;

        protected System.Web.UI.HtmlControls.HtmlGenericControl trInfo;
        protected System.Web.UI.WebControls.Label lblInformation;
        protected System.Web.UI.HtmlControls.HtmlGenericControl trEmail;
        protected System.Web.UI.WebControls.Label lblEmail;
        protected System.Web.UI.WebControls.TextBox tbEmail;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvEmail;
        protected System.Web.UI.WebControls.RegularExpressionValidator revEmail;
        protected System.Web.UI.HtmlControls.HtmlGenericControl trButtons;
        protected System.Web.UI.WebControls.Button Login;
        protected System.Web.UI.WebControls.LinkButton lbRequestPassword;
        protected System.Web.UI.WebControls.Label lblCancel;
        protected System.Web.UI.WebControls.TextBox tbInfo;
        /// <summary>
        /// Receives the origin URL from the session when the page is opened with doLogout, so the
        /// value is still in the rendered page after Session.Abandon.
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField hfOriginURL;

        protected System.Web.UI.WebControls.Label lblVersion;

		/// <summary>
		/// Created anew in every Page_Load and stored in Session["LPWebFrontend"] by Login_Click.
		/// Every handler here reads Language and the logged-in user from it, so Page_Load must have
		/// run first, which ASP.NET guarantees before click events.
		/// </summary>
		private LPWebFrontend lpwebfrontend;
        /// <summary>
        /// Email settings taken from Session["EmailSettings"], or read and cached there by
        /// Page_Load; SendMail reads its SMTP values from this object.
        /// </summary>
        private EmailSetting esObj = null;

        /// <summary>
        /// Set only by IsTwoFactorAuthenticationEnabled, which also caches it in
        /// Session["CompanyInformation"]; LoadCompanyPasswordExpiryPeriod works with a local of the
        /// same name instead.
        /// </summary>
        private SelvaLix.Domain.Entities.CompanyInformation compInfo;

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// fill text for all labels with translated text
        /// </summary>
        /// <param name="defLanguage">language for translation</param>
        private void FillLabels(string defLanguage)
        {
            // Each text is looked up by its numeric ID in the language passed in. Page_Load passes
            // the language picked from the browser, which may differ from lpwebfrontend.Language,
            // the language used for the messages set elsewhere in this page.
            lblUsername.Text = LanguageCollection.getTextForID(defLanguage, 1);
            lblPassword.Text = LanguageCollection.getTextForID(defLanguage, 2);
            Login.Text = LanguageCollection.getTextForID(defLanguage, 3);
            // VersionString is built from the assembly version of LPWebFrontend, so it changes
            // with every build number.
            lblVersion.Text = this.lpwebfrontend.VersionString;
            lblForgetPassword.Text = LanguageCollection.getTextForID(defLanguage, 305);
            lblEmail.Text = LanguageCollection.getTextForID(defLanguage, 45);
            lbRequestPassword.Text = LanguageCollection.getTextForID(defLanguage, 307);
            revEmail.ErrorMessage = LanguageCollection.getTextForID(defLanguage, 261);
            lblCancel.Text = LanguageCollection.getTextForID(defLanguage, 34);
            lblInformation.Text = LanguageCollection.getTextForID(defLanguage, 341);
            // ASConfiguration.IsMME picks the header text here; the same flag picks the wrapper
            // and header CSS classes in Page_Load.
            if (ASConfiguration.IsMME)
            {
                lblHeader.Text = "Multimedia Protector";
            }
            else
            {
                lblHeader.Text = "MelreZa";
            }
        }

        /// <summary>
        /// Mails a new password to the one user whose eMail equals tbEmail and stores it. It
        /// returns false when no user or several users have the address, when sending fails, when
        /// the update fails or when an exception is thrown; the first four of these also set
        /// lblError.
        /// </summary>
        private bool GeneratePasswordMail()
        {
            bool blnRes = true;

            string strSQL = "SELECT idUser, Lastname,Username FROM tblUser WHERE eMail = @eMail";

            try
            {
                using (MySqlConnection MySqlCon = new MySqlConnection(ASConfiguration.ConnectionString))
                {
                    MySqlCon.Open();
                    MySqlDataAdapter adapter = new MySqlDataAdapter(strSQL, MySqlCon);
                    // The entered address goes in as a parameter, so the SQL text stays fixed
                    // whatever the user typed.
                    adapter.SelectCommand.Parameters.AddWithValue("@eMail", tbEmail.Text);

                    DataSet ds = new DataSet();
                    adapter.Fill(ds);
                    try
                    {
                        // A password is reset only when the address belongs to exactly one user.
                        // No match and several matches each end with their own error text and no
                        // change in the database.
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            if (ds.Tables[0].Rows.Count == 1)
                            {
                                string strPwd = GetNewPassword();
                                string bodyText = LanguageCollection.getTextForID(this.lpwebfrontend.Language, 1000);
                                bodyText = bodyText.Replace("[Lastname]", ds.Tables[0].Rows[0].ItemArray.GetValue(1).ToString());
                                bodyText = bodyText.Replace("[Password]", strPwd);
                                bodyText = bodyText.Replace("[UserName]", ds.Tables[0].Rows[0].ItemArray.GetValue(2).ToString());

                                // The column indexes follow the SELECT list: 0 is idUser, 1 is
                                // Lastname and 2 is Username.
                                string userID = ds.Tables[0].Rows[0].ItemArray.GetValue(0).ToString();
                                string userName = ds.Tables[0].Rows[0].ItemArray.GetValue(2).ToString();
                                string IdLastName = ds.Tables[0].Rows[0].ItemArray.GetValue(1).ToString();
                                string testeMail = tbEmail.Text;
                                string language = lpwebfrontend.Language;

                                // The template is looked up in the folder named after the session
                                // language, for example english, and falls back to the english
                                // template when that file doesn't exist.
                                string testeMailPath = Server.MapPath("~/pagecontent/emailtemplates/" + language + "/password_reset.html");
                                if (!System.IO.File.Exists(testeMailPath))
                                    testeMailPath = Server.MapPath("~/pagecontent/emailtemplates/english/password_reset.html");
                                
                                string orgServerPath = (Request.Url.OriginalString);

                                string xmlBody = SendHtmlEmailHelper.PopulateBody(userName, testeMail, IdLastName, orgServerPath, testeMailPath, null, strPwd);

                                // The subject is a language text. The result of the send decides
                                // the next step: ResetPassword runs only when
                                // SendHtmlFormattedEmail returns true, so on false the stored
                                // password stays as it was.
                                bool res = SendHtmlEmailHelper.SendHtmlFormattedEmail(Session, LanguageCollection.getTextForID(this.lpwebfrontend.Language, 309), xmlBody, testeMail);

                                if (res)
                                {
                                    // The connection opened for the lookup is still open here and
                                    // is reused for the update.
                                    if (ResetPassword(userID, strPwd, MySqlCon))
                                    {
                                        lblInfo.Text = LanguageCollection.getTextForID(this.lpwebfrontend.Language, 311);
                                        lblInfo.Visible = true;
                                    }
                                    else
                                    {
                                        lblError.Text = LanguageCollection.getTextForID(this.lpwebfrontend.Language, 229);
                                        lblError.Visible = true;
                                        blnRes = false;
                                    }
                                }
                                else
                                {
                                    lblError.Text = LanguageCollection.getTextForID(this.lpwebfrontend.Language, 310);
                                    lblError.Visible = true;
                                    blnRes = false;
                                }
                            }
                            else
                            {
                                log.Debug("more than one user found for email: " + tbEmail.Text);
                                lblError.Text = LanguageCollection.getTextForID(this.lpwebfrontend.Language, 342);
                                lblError.Visible = true;
                                blnRes = false;
                            }
                        }
                        else
                        {
                            log.Debug("no user found for email: " + tbEmail.Text);
                            lblError.Text = LanguageCollection.getTextForID(this.lpwebfrontend.Language, 308);
                            lblError.Visible = true;
                            blnRes = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("error during mail handling: ", ex);
                        blnRes = false;
                    }
                    finally
                    {
                        // The finally block clears and disposes the DataSet and adapter whether
                        // the mail step succeeded or threw; the connection itself is closed by the
                        // using block.
                        ds.Clear();
                        ds.Dispose();
                        adapter.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("error while reading user data: ", ex);
                blnRes = false;
            }
            return blnRes;
        }

        /// <summary>
        /// The plain password from RandomPassword.Generate is both put into the mail and hashed by
        /// ResetPassword, so the two must receive the same string.
        /// </summary>
        private string GetNewPassword()
        {
            return RandomPassword.Generate();
        }

        /// <summary>
        /// Sends the message as UTF-8 from the configured sender to the address in tbEmail through
        /// the SMTP server in esObj, logging in with the configured account. It returns false on
        /// any exception, which is only logged. esObj must have been set by Page_Load before this
        /// runs.
        /// </summary>
        private bool SendMail(string message)
        {
            int intPort = -1;
            try
            {
                log.Debug("try to send email with new password");
                string SMTPSender = esObj.Sender;
                string SMTPServer = esObj.Server;
                string SMTPPort = esObj.Port.ToString();
                string SMTPAccount = esObj.Account;
                string SMTPPassword = esObj.Password;

                log.Debug("server " + SMTPServer);
                log.Debug("from " + SMTPSender);
                log.Debug("to " + tbEmail.Text);

                MailMessage MyMailMessage = new MailMessage(
                    new System.Net.Mail.MailAddress(SMTPSender),
                    new System.Net.Mail.MailAddress(tbEmail.Text));

                MyMailMessage.Subject = LanguageCollection.getTextForID(this.lpwebfrontend.Language, 309);
                MyMailMessage.SubjectEncoding = System.Text.Encoding.UTF8;

                MyMailMessage.Body = message;
                MyMailMessage.BodyEncoding = System.Text.Encoding.UTF8;

                MyMailMessage.Priority = MailPriority.Normal;

                SmtpClient SMTPClient;
                try
                {
                    // The port travels through ToString and Convert.ToInt32. A failed conversion
                    // leaves -1, and any value of 0 or below builds SmtpClient without a port, so
                    // its default is used. Example: 587 gives SmtpClient(server, 587), while 0
                    // gives SmtpClient(server).
                    intPort = System.Convert.ToInt32(SMTPPort);
                }
                catch (Exception ex)
                {
                    intPort = -1;
                    log.Error("error converting SMTPPort into int: ", ex);
                    log.Error("The specified SMTPPort is not an integer value!");
                }
                if (intPort > 0)
                {
                    // Configure the mailobject with the SMTP server address and port number
                    SMTPClient = new SmtpClient(SMTPServer, intPort);
                }
                else
                {
                    // Configure the mailobject with the SMTP server address and default port number
                    SMTPClient = new SmtpClient(SMTPServer);
                }

                // Credentials are always set from the configured account and password, even when
                // both are empty.
                System.Net.NetworkCredential mailAuthentication = new System.Net.NetworkCredential(
                    SMTPAccount,
                    SMTPPassword);

                // And configure the SMTP server as the Mail transport agent 
                SMTPClient.Credentials = mailAuthentication;
                SMTPClient.Send(MyMailMessage);

                return true;
            }
            catch (Exception ex)
            {
                log.Error("error sending email: ", ex);
                return false;
            }
        }

        /// <summary>
        /// Stores the new password as the "sha1" hash that Login_Click compares. It dates the
        /// change with the database's current_date() and sets ChangePassword=1, which sends the
        /// user to ChangePassword.aspx at the next login. It uses the caller's open connection and
        /// returns false when the update throws.
        /// </summary>
        private bool ResetPassword(string id, string newPassword, MySqlConnection con)
        {
            bool blnRes = true;

            string strSQL = "UPDATE tblUser set ChangePassword=1, PasswordUpdatedDate=current_date(), Password = @password WHERE idUSer = @idUser";

            MySqlCommand cmd = new MySqlCommand(strSQL, con);
            cmd.Parameters.AddWithValue("@password", FormsAuthentication.HashPasswordForStoringInConfigFile(newPassword, "sha1"));
            cmd.Parameters.AddWithValue("@idUser", id);
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                log.Error("error while reading user data: ", ex);
                blnRes = false;
            }
            finally
            {
                cmd.Dispose();
            }

            return blnRes;
        }

		protected void Page_Load(object sender, System.EventArgs e)
		{
            try
            {
                // Messages are cleared at the start of every request, so a message from an earlier
                // postback isn't shown again unless this request sets it.
                this.lblError.Text = "";
                this.lblInfo.Text = "";
                

                // A new session object on every request; Login_Click is what puts it into
                // Session["LPWebFrontend"]. Clear sets Language to "english" and leaves no
                // logged-in user.
                this.lpwebfrontend = new LPWebFrontend();
                this.lpwebfrontend.Clear();

                this.tbInfo.Text = "";
                string defLanguage = this.lpwebfrontend.Language;
                // timeout=true comes from a redirect after the session ran out. mail=sent is the
                // redirect made by lbRequestPassword_Click after a password mail went out.
                if (Request.Params["timeout"] == "true")
                {
                    this.lblError.Text = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 255);
                    this.lblError.Visible = true;
                }
                if (Request.Params["mail"] == "sent")
                {
                    this.lblInfo.Text = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 642);
                    this.lblInfo.Visible = true;
                }

                // After logout the inputs become read-only and the login button is disabled, so
                // the page only shows the logged-out state.
                if (Request.Params["fromLogout"] == "true")
                {
                    this.tbInfo.Text = "logged out";
                    this.tbUsername.ReadOnly = true;
                    this.tbPassword.ReadOnly = true;
                    this.Login.Enabled = false;
                }

                // Session.Abandon drops OriginURL, so its value is first copied into hfOriginURL,
                // passed through NormalizeString2URL. The form is then locked in the same way as
                // for fromLogout.
                if (Request.Params["doLogout"] == "true")
                {
                    object objOrigin = Session["OriginURL"];
                    if (objOrigin != null)
                    {
                        this.hfOriginURL.Value = LPWebFrontend.NormalizeString2URL(objOrigin.ToString());
                    }
                    Session.Abandon();
                    this.tbInfo.Text = "logged out";
                    this.tbUsername.ReadOnly = true;
                    this.tbPassword.ReadOnly = true;
                    this.Login.Enabled = false;
                }

                // An originUrl parameter is kept in the session. After a successful login,
                // Login_Click redirects there when IsLocalRedirect accepts it and it doesn't point
                // to lookup.aspx.
                if (!string.IsNullOrEmpty(Request.Params["originUrl"]))
                {
                    this.Session.Add("OriginURL", Request.Params["originUrl"]);
                }

                if (ASConfiguration.IsMME)
                {
                    this.divWrapper.Attributes.Add("class", "wrapper mme");
                }
                else
                {
                    this.divWrapper.Attributes.Add("class", "wrapper lp");
                }

                // Settings check, email settings, CSS classes and language texts run only on the
                // first GET; a postback only makes sure esObj is present.
                if (!IsPostBack)
                {
                    try
                    {
                        log.Info("Login.aspx");

                        // check all AppSettings
                        if (!LPWebFrontend.CheckAppSettings())
                        {
                            this.lblError.Text = "There are some invalid AppSettings in the web.config file!\r\nTake a look at the logfile for more details!";
                            this.lblError.Visible = true;
                            this.trUsername.Attributes.Add("style", "display: none;");
                            this.trPass.Attributes.Add("style", "display: none;");
                            this.trEmail.Attributes.Add("style", "display: none;"); 
                            this.trButtons.Attributes.Add("style", "display: none;");
                            this.trButtons2.Attributes.Add("style", "display: none;");
                        }
                        else
                        {
                                // Email settings are read once per session and cached. A failed
                                // ReadConfiguration only logs a warning, and the object is cached
                                // anyway, so later requests don't read the configuration again.
                                esObj = Session["EmailSettings"] as EmailSetting;
                                if (esObj == null)
                                {
                                    esObj = new EmailSetting();
                                    if (!esObj.ReadConfiguration())
                                    {
                                        log.Warn("couldn't read email settings!");
                                    }
                                    log.Debug("Email settings read.");
                                    Session.Add("EmailSettings", esObj);
                                }
                                else
                                {
                                    log.Debug("Email settings already read.");
                                    esObj = Session["EmailSettings"] as EmailSetting;
                                }

                        }
                        // fill CSS Classes of TR's
                        if (ASConfiguration.IsMME)
                        {
                            // The header row's CSS class follows the same IsMME switch as the
                            // wrapper class set above.
                            this.TRHeader.Attributes.Add("class", "MMELogin");
                        }
                        else
                        {
                            this.TRHeader.Attributes.Add("class", "LPLogin");
                        }

                        // read language file
                        try
                        {
                            // The language file path comes from the languagefile app setting, with
                            // a default under languages. GetDefaultLanguageFromBrowser starts from
                            // "english", the default set by Clear, and the result is used only for
                            // the labels.
                            LanguageCollection.ReadLanguageFile(SWUtil.getAppConfig("languagefile", "languages\\langConfig.xml", true));
                            log.Debug("Read " + LanguageCollection.Languages.Count + " languages.");
                            // Languages[0] throws when the file held no language, and the catch
                            // below then reports a language data error.
                            log.Debug("Read " + LanguageCollection.Languages[0].Count + " texts.");

                            defLanguage = LanguageCollection.GetDefaultLanguageFromBrowser(Request, defLanguage);
                            this.FillLabels(defLanguage); 

                        }
                        catch (Exception ex)
                        {
                            log.Error("Error while reading language data: ", ex);
                            this.lblError.Text = "Error while reading language data. Check the language file(s)!";
                            this.lblError.Visible = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("Error while loading login page: ", ex);
                        this.lblError.Text = ex.Message;
                        this.lblError.Visible = true;
                    }
                }
                else
                {
                    // On a postback the cached email settings are taken from the session. If the
                    // session no longer holds them, for example after a new session began, they
                    // are read and cached again.
                    esObj = Session["EmailSettings"] as EmailSetting;
                    if (esObj == null)
                    {
                        esObj = new EmailSetting();
                        if (!esObj.ReadConfiguration())
                        {
                            log.Warn("couldn't read email settings!");
                        }
                        Session.Add("EmailSettings", esObj);
                    }
                }

                // Registers a startup script that maps each server control ID to its client ID,
                // such as clientIds['tbUsername']. Client scripts can then find controls whatever
                // their naming container prefix; this runs on postbacks too.
                this.lpwebfrontend.PrepareJSWithClientIds(this.Page);
            }
            catch (Exception ex)
            {
                log.Error("Login.Page_Load causes an exception: ", ex);
                // This message comes from LPWASLanguageCollection by key, in the language of
                // lpwebfrontend.
                this.lblError.Text = LPWASLanguageCollection.getErrorText(this.lpwebfrontend.Language, "unexpected.error");
                this.lblError.Visible = true;
            }
		}

		protected void lbRequestPassword_Click(object sender, System.EventArgs e)
		{
			if (this.tbEmail.Text != "")
			{
                  // ValidateString removes '<' and '>' and trims the text, and the cleaned address
                  // is written back into the text box before GeneratePasswordMail reads it from
                  // there.
                  this.tbEmail.Text = LPWebFrontend.ValidateString(this.tbEmail.Text); 
                  if (this.GeneratePasswordMail())
				{
					// The redirect ends the request, so the layout block below only runs when no
					// mail went out.
					Response.Redirect("Login.aspx?mail=sent");
				}
			}
			else
			{
                this.lblError.Text = LPWASLanguageCollection.getErrorText(this.lpwebfrontend.Language, "specify.field", LanguageCollection.getTextForID(this.lpwebfrontend.Language, 45));
				this.lblError.Visible = true;
			}
            // Switches the page to the password-request layout, so the error appears next to the
            // email field. The user name and password rows, the login button and the
            // forgot-password link are hidden; the email row, request link, cancel link and info
            // row are shown.
            if (this.lblError.Visible)
            {
                this.trUsername.Attributes.CssStyle.Add(HtmlTextWriterStyle.Display, "none");
                this.trPass.Attributes.CssStyle.Add(HtmlTextWriterStyle.Display, "none");
                this.trEmail.Attributes.CssStyle.Remove(HtmlTextWriterStyle.Display);
                this.lbRequestPassword.Attributes.CssStyle.Remove(HtmlTextWriterStyle.Display);
                this.Login.Attributes.CssStyle.Add(HtmlTextWriterStyle.Display, "none");
                this.imgCancel.Attributes.CssStyle.Remove(HtmlTextWriterStyle.Display);
                this.lblCancel.Attributes.CssStyle.Remove(HtmlTextWriterStyle.Display);
                this.imgForgetPassword.Attributes.CssStyle.Add(HtmlTextWriterStyle.Display, "none");
                this.lblForgetPassword.Attributes.CssStyle.Add(HtmlTextWriterStyle.Display, "none");

                this.trInfo.Attributes.CssStyle.Remove(HtmlTextWriterStyle.Display);
            }
		}

		/// <summary>
		/// Checks the credentials, fills lpwebfrontend for the user and redirects. The order of
		/// targets is ChangePassword.aspx when the password is missing or flagged, then
		/// ChangePassword.aspx when it has expired, then Notification.aspx, then the saved origin
		/// URL, then Start.aspx.
		/// </summary>
		protected void Login_Click(object sender, System.EventArgs e)
		{
			log.Debug("Login called for User: " + this.tbUsername.Text);

            string strTblName = "tblUser";
			bool bLoggedIn = true;
			string strSQL = "";

            // The object is stored before the credentials are checked, so the session holds it
            // even after a failed attempt, without a logged-in user.
            this.Session.Add("LPWebFrontend", this.lpwebfrontend);

            // Any '<' or '>' in the name or password rejects the attempt with text 16, without a
            // database query.
            if (LPWebFrontend.IsValidString(this.tbUsername.Text) && LPWebFrontend.IsValidString(this.tbPassword.Text))
			{
                string hashedPassword = "";
                // An empty password is sent as an empty string instead of a hash, so it can only
                // match through the "Password is null" part of the query.
                if (this.tbPassword.Text != "")
                {
                    hashedPassword = FormsAuthentication.HashPasswordForStoringInConfigFile(this.tbPassword.Text, "sha1");
                }
                // A row matches the name together with either the same hash or no stored password
                // at all. A user without a password passes this step and is sent to
                // ChangePassword.aspx below, because their Password is empty.
                strSQL = "SELECT IsActive, Alias FROM " + strTblName + " WHERE Username = @username AND (Password = @password OR Password is null)";

                using (MySqlConnection MySqlCon = new MySqlConnection(ASConfiguration.ConnectionString))
				{
					MySqlDataAdapter adapter = new MySqlDataAdapter(strSQL, MySqlCon);
                    adapter.SelectCommand.Parameters.AddWithValue("@username", this.tbUsername.Text);
                    adapter.SelectCommand.Parameters.AddWithValue("@password", hashedPassword);

					DataSet ds = new DataSet();
					try
					{
						// An empty text for ID 1 is taken to mean the language file isn't loaded
						// in this process yet, and it is read before any message is looked up.
						if (LanguageCollection.getTextForID(this.lpwebfrontend.Language, 1) == "")
						{
                            LanguageCollection.ReadLanguageFile(PelteLinMySQL.NET.SWUtil.getAppConfig("languagefile", "languages\\langConfig.xml", true));
						}
						MySqlCon.Open();
						adapter.Fill(ds);
                        if (ds.Tables[0].Rows.Count > 0)
						{
                            // user found!
                            if (this.CanLogin(ds))
                            {
                                // user active!
                                this.lpwebfrontend.ApplicationPath = this.Request.ApplicationPath;

                                // Users reads all users from the database on first use. Setting
                                // userloggedin also sets User4Settings, because Clear left it
                                // null.
                                this.lpwebfrontend.userloggedin = this.lpwebfrontend.Users[this.tbUsername.Text];
                                using (MySqlConnection connection = new MySqlConnection(ASConfiguration.ConnectionString))
                                {
                                    connection.Open();
                                    ASProjectUserService projectUserService = new ASProjectUserService(connection);
                                    this.lpwebfrontend.userloggedin.loadUserProjects(projectUserService, ASConfiguration.AllProjects);
                                    MySqlCommand MySqlCmd = new MySqlCommand();
                                    MySqlCmd.Connection = MySqlCon;
                                    try
                                    {
                                        // A never-set change date is set to now before saving;
                                        // otherwise IsPasswordExpired would count from
                                        // DateTime.MinValue, and any positive period would show
                                        // the password as expired at once.
                                        if (this.lpwebfrontend.userloggedin.User.PasswordUpdatedDate == DateTime.MinValue) this.lpwebfrontend.userloggedin.User.PasswordUpdatedDate = DateTime.Now;
                                        this.lpwebfrontend.userloggedin.User.LastLogin = DateTime.Now;
                                        ASUserService userService = new ASUserService(connection);
                                        // Saves the last-login time; a MySqlException here is only
                                        // logged, so the login still goes on.
                                        userService.Save(this.lpwebfrontend.userloggedin.User);
                                    }
                                    catch (MySqlException miex)
                                    {
                                        log.Error("Error while updating tblUser: ", miex);
                                    }
                                }
                                // Each session gets its own folder under
                                // pagecontent/UserDirectories, named after the session ID; its
                                // path is kept in Session["UserDirectory"].
                                string strDir = Server.MapPath("pagecontent/UserDirectories/") + this.Session.SessionID + "/";
                                this.Session.Add("UserDirectory", strDir);
                                if (!Directory.Exists(strDir))
                                {
                                    Directory.CreateDirectory(strDir);
                                }
                                this.Session.Add("Username", this.tbUsername.Text);
                                // The alias is column 1 of the login query, whose column 0 was the
                                // IsActive value that CanLogin checked.
                                this.Session.Add("Alias", ds.Tables[0].Rows[0].ItemArray.GetValue(1).ToString());
                                log.Debug("Login successful");

                                // Hosting data are reset, and the XML data migration runs at every
                                // successful login. A failing migration is only logged, so it
                                // never blocks the login.
                                ASConfiguration.ResetHostingData();
                                try
                                {
                                    using (MySqlConnection connection = new MySqlConnection(ASConfiguration.ConnectionString))
                                    {
                                        SecuritySettingService securitySettingService = new SecuritySettingService(connection, true);
                                        securitySettingService.XMLDataMigration(Server.MapPath("pagecontent/KeyGenerator.xml"), Server.MapPath("pagecontent/SendCustomerInfo.xml"));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    log.Error("Login.Login_Click caused an exception:", ex);
                                }

                                // Supervisor always needs two-factor authentication; other users
                                // need it when the company information switches it on. For them
                                // this call also fills the Session["CompanyInformation"] cache,
                                // which LoadCompanyPasswordExpiryPeriod then reads.
                                if (this.lpwebfrontend.userloggedin.User.Username.ToLower() != "supervisor")
                                    this.lpwebfrontend.IsTwoFactorAuthRequired = this.IsTwoFactorAuthenticationEnabled();
                                else
                                    this.lpwebfrontend.IsTwoFactorAuthRequired = true; // supervisor always needs 2fa
                                //Check for Multimedia Protector Agreement

                                if (this.lpwebfrontend.userloggedin.User.Username.ToLower() != "supervisor")
                                    this.lpwebfrontend.IsMasterSubscriptionAgreementAgreed = this.IsMasterSubscriptionAgreementAgreed();
                                else
                                    this.lpwebfrontend.IsMasterSubscriptionAgreementAgreed = true;

                                // Only administrators other than supervisor are checked for users
                                // with missing or shared email addresses.
                                if (this.lpwebfrontend.userloggedin.User.Username.ToLower() != "supervisor" && this.lpwebfrontend.userloggedin.User.IsAdministrator)
                                    this.lpwebfrontend.IsManageEmailRequired = IsManageEmailRequired();
                                else
                                    this.lpwebfrontend.IsManageEmailRequired = false;

                                // An empty stored password or the ChangePassword flag (set by
                                // ResetPassword) forces a password change before anything else.
                                // IsPasswordRequired tells the next page that the change is
                                // required.
                                if (string.IsNullOrEmpty(this.lpwebfrontend.userloggedin.User.Password) || this.lpwebfrontend.userloggedin.User.ChangePassword)
                                {
                                    log.Debug("redirect to ChangePassword.aspx");
                                    this.lpwebfrontend.IsPasswordRequired = true;
                                    this.lpwebfrontend.User4Settings = this.lpwebfrontend.userloggedin;
                                    Response.Redirect("ChangePassword.aspx?idUser=" + this.lpwebfrontend.userloggedin.User.idUser.ToString());
                                }
                                else if(this.lpwebfrontend.IsPasswordExpired(LoadCompanyPasswordExpiryPeriod()) && this.lpwebfrontend.userloggedin.User.Username.ToLower() != "supervisor")
                                {
                                    // The expiry period is in days. A period of 0 means no expiry,
                                    // because IsPasswordExpired returns false, and supervisor is
                                    // never sent here. Example: with a period of 45 and a last
                                    // change 50 days ago, the password counts as expired and
                                    // &pwd=expired is added.
                                    log.Debug("redirect to ChangePassword.aspx");
                                    this.lpwebfrontend.IsPasswordRequired = true;
                                    this.lpwebfrontend.User4Settings = this.lpwebfrontend.userloggedin;
                                    Response.Redirect("ChangePassword.aspx?idUser=" + this.lpwebfrontend.userloggedin.User.idUser.ToString() + "&pwd=expired");
                                }
                                else
                                {
                                    this.lpwebfrontend.IsPasswordRequired = false;
                                    // bLoggedIn is cleared before the last redirects. The
                                    // exception that Response.Redirect raises to end the request
                                    // then doesn't reach the logging and error text of the catch
                                    // below.
                                    bLoggedIn = false;

                                    SelvaLix.service.ASNotifications obj = new SelvaLix.service.ASNotifications();
                                    // Due notifications are read from the configured XML file and
                                    // schema. When there are any, they go into
                                    // Session["DueNotifications"], and Notification.aspx is shown
                                    // before the start page.
                                    obj.ReadDueNotifications(this.lpwebfrontend.userloggedin.User, SWUtil.getAppConfig("NotificationFile", @"pagecontent\Notification.xml", true), SWUtil.getAppConfig("NotificationSchema", @"pagecontent\Notification.xsd", true), ASConfiguration.ConnectionString);
                                    if (obj.Count > 0)
                                    {
                                        log.Debug("redirect to Notification.aspx");
                                        Session.Add("DueNotifications", obj);
                                        Response.Redirect("Notification.aspx");
                                    }
                                    else
                                    {
                                        object objORGIN = Session["OriginURL"];
                                        // The saved origin is used only when it is not empty,
                                        // doesn't contain lookup.aspx and IsLocalRedirect accepts
                                        // it. It is removed from the session first, so it is used
                                        // once.
                                        if (objORGIN != null && !string.IsNullOrEmpty(objORGIN.ToString()) && objORGIN.ToString().ToLower().IndexOf("lookup.aspx") < 0 && IsLocalRedirect(Request.Url, objORGIN.ToString()))
                                        {
                                            log.Debug("redirect to " + objORGIN.ToString());
                                            Session.Remove("OriginURL");
                                            Response.Redirect(objORGIN.ToString());
                                        }
                                        else
                                        {
                                            log.Debug("redirect to Start.aspx");
                                            Response.Redirect("Start.aspx");
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // The user exists, but CanLogin refused them: inactive, IP not
                                // allowed or basic license.
                                log.Warn("Access denied for user " + this.tbUsername.Text + "!");
                                this.lblError.Text = LanguageCollection.getTextForID(this.lpwebfrontend.Language, 228);
                                this.lblError.Visible = true;
                            }
						}
						else
						{
                            // No row means either the name or the password didn't match; both
                            // cases show the same text.
                            log.Warn("No user found in database for query: " + strSQL);
							this.lblError.Text = LanguageCollection.getTextForID(this.lpwebfrontend.Language, 15);
							this.lblError.Visible = true;
						}
						
					}
					catch (Exception ex)
					{
						// Errors before the final redirects are logged and shown with the
						// exception message.
						if (bLoggedIn)
						{
                            log.Error("Error during Login: ", ex);
							this.lblError.Text = ex.Message;
							this.lblError.Visible = true;
						}
					}
				}
			}
			else
			{
                log.Debug("Entries not valid!");
                this.lblError.Text = LanguageCollection.getTextForID(this.lpwebfrontend.Language, 16);
				this.lblError.Visible = true;
			}
		}

        /// <summary>
        /// Check if the user can perform a login.
        /// Needed: An active user and an allowed ip address.
        /// </summary>
        /// <param name="ds">DataSet with user information.</param>
        /// <returns>True if the user can login.</returns>
        private bool CanLogin(DataSet ds)
        {
            // Returns true only for an active user who passes the IP list and the license check,
            // in that order; each failed step returns false.
            bool result = false;

            // Column 0 of the login query is IsActive, and SWUtil.isStrYes decides whether it
            // counts as active.
            if (SWUtil.isStrYes(ds.Tables[0].Rows[0].ItemArray.GetValue(0).ToString()))
            {
                result = true;
            }
            else
            {
                log.Warn("The user isn't active!");
            }

            if (result)
            {
                if (this.lpwebfrontend.Users[this.tbUsername.Text] != null)
                {
                    // Check if the user is allowed to login with the current ip address
                    // Take a look at the valid ip addresses list.
                    AccessListBO accessList = this.lpwebfrontend.Users[this.tbUsername.Text].AccessLists["ValidIPAddresses"];
                    // A missing ValidIPAddresses list or an empty one puts no limit on the
                    // addresses the user may log in from.
                    if (accessList != null)
                    {
                        if (accessList.AccessListItems.Count > 0)
                        {
                            // A non-empty list denies by default; only a matching entry sets
                            // result back to true.
                            result = false;
                            
                            if (!string.IsNullOrEmpty(WebFrontendHelper.GetUserIp(Context.Request)))
                            {
                                // The client address from WebFrontendHelper.GetUserIp is split at
                                // the dots, so each part can be compared with the matching part of
                                // an entry.
                                string[] userIpAddresses = (WebFrontendHelper.GetUserIp(Context.Request)).Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (SelvaLix.Domain.Entities.AccessListItem accessListItem in accessList.AccessListItems)
                                {
                                    string[] strValues = (accessListItem.Value).Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                                    
                                    log.Debug("Compare user ip " + WebFrontendHelper.GetUserIp(Context.Request) + " with " + accessListItem.Value);

                                    if (strValues.Length == 4)
                                    {
                                        bool blnID = true;
                                        for (int i = 0; i < 4; i++)
                                        {
                                            if ((strValues[i] == userIpAddresses[i]) || (strValues[i] == "*")) { }
                                            else { blnID = false; break; }
                                        }
                                        if (blnID)
                                        {
                                            result = true;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // Entries without four parts are logged and skipped, and
                                        // the other entries are still tried.
                                        log.Error("The user " + this.tbUsername.Text + " has an invalid ip address specified: " + accessListItem.Value);
                                    }
                                }
                            }
                            else
                            {
                                log.Error("The ip address of the user " + this.tbUsername.Text + " couldn't be retrieved!");
                            }
                        }
                        else
                        {
                            // if there are no ip addresses available...
                            log.Debug("The ip address access list is emtpy!");
                            // ...no confinement for useraccounts exists
                        }
                    }
                    else
                    {
                        // if the list is null (didn't exist): no restriction for this user
                    }
                }
                else
                {
                    // the user object is null!
                }

                // if we have a basic license, login is NOT allowed for user accounts. Only for admin and supervisor
                if (result)
                {
                    // Under a basic license only the names admin and supervisor may log in; the
                    // comparison ignores case.
                    if (ASConfiguration.BasicLicense && this.tbUsername.Text.ToLower() != "admin" && this.tbUsername.Text.ToLower() != "supervisor")
                    {
                        log.Warn("The user " + this.tbUsername.Text + " is denied because AS runs under basic license!");
                        result = false;
                    }
                    else
                    {
                        // all things are fine
                    }
                }
                else
                {
                }

                return result;
            }
            else
            return result;
        }

        /// <summary>
        /// Resolves url against the current request URL, so a relative path such as Start.aspx
        /// lands on the same host. It accepts only http or https targets whose host equals the
        /// current one, ignoring case; an absolute URL to another host returns false, and the port
        /// isn't compared.
        /// </summary>
        internal static bool IsLocalRedirect(Uri current, string url)
        {
            Uri target;
            if (!Uri.TryCreate(current, url, out target)) return false;
            return (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps)
                && string.Equals(target.Host, current.Host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        ///  load the password expiry period from the database
        /// </summary>
        /// <returns></returns>
        private int LoadCompanyPasswordExpiryPeriod()
        {
            // Returns the company password expiry period in days. It returns 0, read as "no
            // expiry", when nothing can be read, since the errors are swallowed.
            int intPasswordExpiryPeriod = 0;
            try
            {
                SelvaLix.Domain.Entities.CompanyInformation compInfo = Session["CompanyInformation"] as SelvaLix.Domain.Entities.CompanyInformation;
                if (compInfo == null)
                {
                    try
                    {
                        SelvaLix.Domain.Aggregates.CompanyInformationAggregate coll = SelvaLix.Domain.Services.CompanyInformationService.getByQuery(ASConfiguration.ConnectionString, "select * from tblCompanyInformation");
                        if (coll != null)
                        {

                            // Exactly one company row supplies the period. Otherwise a new object
                            // with a period of 45 is cached for later calls, while this call still
                            // returns 0.
                            if(coll.Count == 1)
                            { 
                                compInfo = coll[0];
                                intPasswordExpiryPeriod = compInfo.PasswordExpiryPeriod;
                            }
                            else
                            {
                                compInfo = new SelvaLix.Domain.Entities.CompanyInformation();
                                compInfo.PasswordExpiryPeriod = 45;
                            }
                            
                            // The object is cached only when the query returned an aggregate; a
                            // null result leaves the session untouched, so the next call queries
                            // again.
                            Session["CompanyInformation"] = compInfo;
                        }
                        else { }
                    }
                    catch (Exception) { }
                }
                else
                {
                    intPasswordExpiryPeriod = compInfo.PasswordExpiryPeriod;
                   }
            }
            catch (Exception ex)
            {
                log.Error("LoadCompanyPasswordExpiryPeriod.aspx", ex);
            }
            return intPasswordExpiryPeriod;
        }


        /// <summary>
        ///  Check if the 2FA is enablled for the supervisor  
        /// </summary>
        /// <returns></returns>
        private bool IsTwoFactorAuthenticationEnabled()
        {
            // Returns the TwoFactorAuth flag of the single company row, or of the cached object.
            // It returns false when the row count isn't one or on any error.
            bool blnTwoFactAuth = false;
            try
            {
                SelvaLix.Domain.Entities.CompanyInformation compInfo = Session["CompanyInformation"] as SelvaLix.Domain.Entities.CompanyInformation;
                if (compInfo == null)
                {
                    try
                    {
                        using (MySqlConnection connection = new MySqlConnection(ASConfiguration.ConnectionString))
                        {
                            connection.Open();

                            CompanyInformationService companyInformationService = new CompanyInformationService(connection);
                            CompanyInformationAggregate tblCompanyInfo = companyInformationService.LoadByQuery("select * from tblCompanyInformation");
                            if (tblCompanyInfo != null)
                            {
                                // With more or fewer than one row, a default object with a period
                                // of 45 is cached, and two-factor authentication stays off.
                                if (tblCompanyInfo.Count == 1)
                                {
                                    this.compInfo = tblCompanyInfo[0];
                                    blnTwoFactAuth = this.compInfo.TwoFactorAuth;
                                }
                                else
                                {
                                    this.compInfo = new SelvaLix.Domain.Entities.CompanyInformation();
                                    this.compInfo.PasswordExpiryPeriod = 45;
                                }
                            }
                            else
                            {
                                // A null aggregate shows text 420 on the page but doesn't stop the
                                // login. this.compInfo stays null, so null is stored and the next
                                // call reads again.
                                log.Error("No company information read.");
                                lblError.Text = LanguageCollection.getTextForID(this.lpwebfrontend.Language, 420);
                                lblError.Visible = true;
                            }
                            Session["CompanyInformation"] = this.compInfo;
                        }
                    }
                    catch (Exception) { }
                }
                else
                {
                    blnTwoFactAuth = compInfo.TwoFactorAuth;
                }
            }
            catch (Exception ex)
            {
                log.Error("IstwoFactorAuthenticationEnabled : ", ex);
            }
            return blnTwoFactAuth;
        }

        /// <summary>
        /// For hosting administrators, decides whether the agreement counts as accepted by
        /// comparing the agreement start date with now and with the user's AgreementDate; all other
        /// users count as agreed.
        /// </summary>
        private bool IsMasterSubscriptionAgreementAgreed()
        {
            bool isAgreemnetAccepted = false;

            DateTime changedDate = lpwebfrontend.MasterSubscriptionAgreementStartDate;
            if (ASConfiguration.IsHosting && lpwebfrontend.userloggedin.User.IsAdministrator)
            {
                try
                {
                    if (lpwebfrontend.userloggedin.User.AgreementDate != DateTime.MinValue)
                    {
                        // A start date still in the future counts as accepted.
                        int compareAgreement = DateTime.Compare(changedDate, System.DateTime.Now);
                        bool isAgreementToday = compareAgreement > 0 ? true : false;

                        //Check is Agreement accepted date earlier than current date
                        if (!isAgreementToday)
                        {
                            DateTime acceptedDate = (DateTime)lpwebfrontend.userloggedin.User.AgreementDate;
                            // Accepted only when the user accepted after the start date. Example:
                            // start date DateTime.MinValue, as set by Clear, and any real
                            // AgreementDate gives accepted.
                            int agreementDate = DateTime.Compare(changedDate, acceptedDate);
                            isAgreemnetAccepted = agreementDate < 0 ? true : false;
                        }
                        else
                        {
                            isAgreemnetAccepted = true;
                        }
                    }
                    else
                    {
                        // Without an acceptance date the agreement counts as accepted only while
                        // its start date lies in the future. With the MinValue start, it is not
                        // accepted.
                        int compareAgreement = DateTime.Compare(changedDate, System.DateTime.Now);
                        isAgreemnetAccepted = compareAgreement > 0 ? true : false;
                    }
                }
                catch (Exception ex)
                {
                    log.Error("IsMasterSubscriptionAgreementAgreed :  ", ex);
                }
            }
            else
            {
                isAgreemnetAccepted = true;
            }
            return isAgreemnetAccepted;
        }

        /// <summary>
        /// True when any user other than supervisor has an empty or null eMail, or shares an
        /// address with another user; the UNION returns those users, and only the row count is
        /// used.
        /// </summary>
        private bool IsManageEmailRequired()
        {
            bool emailExist = false;

            string strSQL = @"SELECT idUser, Username, FirstName, LastName, Alias, tblUser.eMail FROM tblUser where (eMail IS NULL OR eMail = '') AND Username != N'supervisor'
UNION 
SELECT idUser, Username, FirstName, LastName, Alias, tblUser.eMail FROM tblUser
INNER JOIN(
    SELECT eMail
    FROM tblUser
    GROUP BY eMail
    HAVING COUNT(eMail) > 1
            )temp
    ON tblUser.eMail = temp.eMail where Username != N'supervisor'
   order by eMail ";

            try
            {
                using (MySqlConnection MySqlCon = new MySqlConnection(ASConfiguration.ConnectionString))
                {
                    MySqlCon.Open();
                    MySqlDataAdapter adapter = new MySqlDataAdapter(strSQL, MySqlCon);

                    DataSet ds = new DataSet();
                    adapter.Fill(ds);
                    try
                    {
                        // Any returned row means at least one address needs attention. Query or
                        // read errors return false, so the login doesn't stop over this check.
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            log.Debug("more than one user found for email: ");
                            emailExist = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("error during mail handling: ", ex);
                        emailExist = false;
                    }
                    finally
                    {
                        ds.Clear();
                        ds.Dispose();
                        adapter.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("error while reading user data: ", ex);
                emailExist = false;
            }
            return emailExist;

        }

		#region Web Form Designer generated code

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.Init"></see> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"></see> object that contains the event data.</param>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			this.InitializeComponent();
			base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support 
        /// - do not modify
        /// the content of this method with the 
        /// code editor.
        /// </summary>
		private void InitializeComponent()
		{
		}
		#endregion
    }

}
