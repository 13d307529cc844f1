/*
 * Builds HTML email bodies from a template file and sends them over SMTP. PopulateBody reads the
 * template at the given path, swaps each {{...}} placeholder for an HTML-encoded value, the
 * current date or a fixed help link, and returns the text, which SendHtmlFormattedEmail then sends
 * to one recipient. SMTP settings are read once per session and cached under the session key
 * "EmailSettings", so later sends in that session reuse them. Both methods log errors instead of
 * throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;

namespace ActivationServer.AppCode.helper
{
    public class SendHtmlEmailHelper
    {
        /// <summary>
        /// The logger is named after the declaring type, found by reflection.
        /// </summary>
        static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static string PopulateBody(
            string username,
            string email,
            string lastname,
            string buttonurl,
            string emailcontentpath,
            string logo,
            string newPassword)
        {
            // Starting empty means a template that cannot be read yields an empty body, and a
            // later failure returns the body only as far as it was replaced.
            string body = string.Empty;
            try
            {
                using (StreamReader reader = new StreamReader(emailcontentpath))
                {
                    body = reader.ReadToEnd();
                }
                // Encoding keeps caller values from becoming markup, e.g. a last name "O'Neil &
                // Co" is inserted as "O&#39;Neil &amp; Co".
                body = body.Replace("{{action_url}}", WebUtility.HtmlEncode(buttonurl));
                body = body.Replace("{{Lastname}}", WebUtility.HtmlEncode(lastname));
                body = body.Replace("{{Username}}", WebUtility.HtmlEncode(username));
                body = body.Replace("{{LogoSrc}}", WebUtility.HtmlEncode(logo));
                body = body.Replace("{{Email}}", WebUtility.HtmlEncode(email));
                body = body.Replace("{{NewPassword}}", WebUtility.HtmlEncode(newPassword));
                // The date is not encoded and uses the server's local time and current culture.
                body = body.Replace("{{Date}}", DateTime.Now.ToLongDateString());
                body = body.Replace("{{OnlineHelpUrl}}", "http://docs.example/onlinehelp/lp/was/admin/6.0/help2000/two-factor-authentication.html" );
            }
            catch (Exception ex)
            {
                log.Error("error during mail handling PopulateBody: ", ex);
            }
            return body;
        }


        public static bool SendHtmlFormattedEmail(
            System.Web.SessionState.HttpSessionState Session,
            string subject,
            string body,
            string receipentemail)
        {
            // Stays true unless an exception reaches the outer catch, including one thrown by the
            // send itself.
            bool Return = true;
            try
            {
                MelriRa.EmailSetting emailsetting = new MelriRa.EmailSetting();

                // The settings are cached even when ReadConfiguration fails, so the rest of the
                // session reuses them without reading again.
                if (Session["EmailSettings"] as MelriRa.EmailSetting == null)
                {

                    if (!emailsetting.ReadConfiguration())
                    {
                        log.Warn("couldn't read email settings!");
                    }
                    log.Debug("Email settings read.");
                    Session.Add("EmailSettings", emailsetting);
                }
                else
                {
                    log.Debug("Email settings already read.");
                    emailsetting = Session["EmailSettings"] as MelriRa.EmailSetting;
                }

                int intPort = -1;

                string smtpsrv = emailsetting.Server;
                string smtpport = emailsetting.Port.ToString();
                string smtpacc = emailsetting.Account;
                string smtpusr = emailsetting.Password;

                log.Debug("server " + smtpsrv);
                log.Debug("from " + emailsetting.Sender);
                log.Debug("to " + receipentemail);

                using (MailMessage mail = new MailMessage())
                {
                    mail.From = new MailAddress(emailsetting.Sender, "noreply@mailer.example");
                    mail.Sender = new MailAddress(emailsetting.Sender);
                    mail.Subject = subject;
                    mail.Body = body;
                    mail.IsBodyHtml = true;
                    mail.To.Add(new MailAddress(receipentemail));

                    SmtpClient smtp = new SmtpClient();
                    NetworkCredential myCredentials;

                    try
                    {
                        // Port is turned into a string and parsed back, so a value that cannot be
                        // parsed leaves intPort at -1.
                        intPort = Convert.ToInt32(smtpport);
                    }
                    catch (Exception ex)
                    {
                        intPort = -1;
                        log.Error("error converting SMTPPort into int: ", ex);
                        log.Error("The specified SMTPPort is not an integer value!");
                    }

                    // With a port of zero or less the client is built from the host alone and uses
                    // SmtpClient's default port.
                    if (intPort > 0)
                    {
                        //Ok
                        smtp = new SmtpClient(smtpsrv, intPort);
                    }
                    else
                    {
                        smtp = new SmtpClient(smtpsrv);
                    }

                    myCredentials = new NetworkCredential();
                    smtp.Credentials = new NetworkCredential(smtpacc, smtpusr);

                    smtp.Send(mail);
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a malformed address or a failed send, is logged and
                // reported to the caller as false.
                log.Error("error during mail handling SendHtmlFormattedEmail: ", ex);
                Return = false;
            }

            return Return;
        }
    }
}
