/*
 * Loads SMTP settings from an XML settings file, writes them back, and sends HTML mail with them;
 * it also fills mail templates and checks linked e-mail addresses through a service.
 * SendHtmlFormattedEmail creates an EmailSetting, calls ReadConfiguration to fill its fields from
 * the chosen Instance element, then builds a MailMessage and sends it over an SSL SmtpClient with
 * those credentials. WriteConfiguration goes the other way, copying the object's fields into the
 * same Instance element and saving the file. Each public method catches its own exceptions and
 * reports failure through its return value instead of throwing.
 */
using SelvaLix.Domain.Services;
using log4net;
using System;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using PelteLinMySQL.NET;
using System.Xml;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using BririFen.Models;
using Microsoft.Owin;
using BririFen.Account;
using SelvaLix;
using SelvaLix.service;
using SelvaLix.Extensions;
using System.Web;
using SelvaLix.Domain.Entities;
using System.Configuration;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Web.UI;
using System.Web.UI.WebControls;

using System.Net.Mime;
using System.Runtime.Remoting.Messaging;
using System.Linq.Expressions;
using System.Security.AccessControl;
using DevExpress.Web;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using Gravatar;
using System.Web.UI.HtmlControls;
using System.Security.Principal;
using System.Security.Cryptography;

namespace BririFen.Helpers
{
    /*Purpose  : To setup and send emails for any situation that needs to communicate with the client. this includes sending emails to 
     agents,management, and customer social ID and license delivery 
     * */
    public class EmailSetting
    {
        private static ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType); // this is a log4net object that will handle logging errors with mail,etc, while customers are using our portal

        private string sSender;
        private string sServer;
        private string sAccount;
        private string sPassword;
        /// <summary>
        /// -1 marks a port that is unset or could not be parsed; WriteConfiguration leaves the
        /// file's port text alone while it is -1.
        /// </summary>
        private int iPort;

        public string Sender
        {
            get { return sSender; }
            set { sSender = value; }
        }

        public string Server
        {
            get { return sServer; }
            set { sServer = value; }
        }

        public string Account
        {
            get { return sAccount; }
            set { sAccount = value; }
        }

        public string Password
        {
            get { return sPassword; }
            set { sPassword = value; }
        }

        public int Port
        {
            get { return iPort; }
            set { iPort = value; }
        }

        /// <summary>
        /// Starts from empty strings and port -1, so a failed ReadConfiguration leaves blank or
        /// partly filled values, which SendHtmlFormattedEmail still goes on to use.
        /// </summary>
        public EmailSetting()
        {
            sSender = "";
            sServer = "";
            sAccount = "";
            sPassword = "";
            iPort = -1;
        }

        /// <summary>
        /// Returns true only when the file loads and all five required nodes are found; any
        /// exception, including a failed decryption rethrown below, is logged and turns into false,
        /// with the fields assigned so far kept.
        /// </summary>
        public bool ReadConfiguration() //grabs the email settings from the xml file named in the web config, picks the instance by its tag
        {
            bool bResult = true;

            try
            {
                log.Debug("EmailSettings.ReadConfiguration called...");

                XmlDocument xmldoc = new XmlDocument();

                // Same key and default as in WriteConfiguration, so reading and writing address
                // the same file.
                string sFullPath = SWUtil.getAppConfig("EmailSettingsFile", @"EmailSettings\EmailSettings.xml", true);

                // When the hosting flag is set the file is loaded as plain XML with no decryption
                // fallback, so a load failure goes straight to the outer catch.
                if (ASConfiguration.IsHosting)
                {
                    xmldoc.Load(sFullPath);
                }
                else
                {
                    bool isUnencrypted = false;

                    // Otherwise a plain load is tried first; a file that fails to parse or has no
                    // EmailSettings root element is treated as encrypted.
                    try
                    {

                        xmldoc.Load(sFullPath);

                        var nodeEmailSettings = xmldoc.SelectSingleNode("EmailSettings");
                        if (nodeEmailSettings == null)
                        {
                            throw new Exception($"Not a valid EmailSettings file. it may be encrypted...");
                        }

                        log.Debug($"On premise installation uses an open EmailSettings file");

                        isUnencrypted = true;
                    }
                    catch (Exception e)
                    {
                        // Logged at Info because reaching here is the expected route for an
                        // encrypted file.
                        log.Info($"EmailSettings seems to be encrypted", e);
                    }

                    // Second attempt reads the raw text, passes it through Decrypt and parses the
                    // result; if that also fails, the exception is rethrown to the outer handler,
                    // which returns false.
                    if (!isUnencrypted)
                    {
                        try
                        {
                            var txt = File.ReadAllText(sFullPath);
                            xmldoc.LoadXml(txt.Decrypt());
                        }
                        catch (Exception)
                        {
                            log.Error($"EmailSettings file {sFullPath} seems not to be decryptable");                          
                            throw;
                        }
                    }
                }

                string sName = ConfigurationManager.AppSettings["EmailSettingsInstance"];

                XmlNodeList nodeList = xmldoc.GetElementsByTagName("Instance");
                XmlNode node = null, childNode = null;

                if (nodeList.Count > 0)
                {
                    // An empty EmailSettingsInstance picks the first Instance; otherwise the first
                    // one whose name attribute matches is used, falling back to the first when
                    // none match. Example: with instances "a" and "b", setting "b" picks the
                    // second and setting "c" picks the first. A missing setting (null) also ends
                    // at the first instance by way of the loop. Each Instance checked before the
                    // match needs a name attribute, otherwise the lookup throws and the method
                    // returns false.
                    if (sName == "")
                    {
                        node = nodeList[0];
                    }
                    else
                    {
                        for (int i = 0; i < nodeList.Count; i++)
                        {
                            if (nodeList[i].Attributes["name"].Value == sName)
                            {
                                node = nodeList[i];
                                break;
                            }
                        }

                        if (node == null)
                            node = nodeList[0];
                    }

                    // Each of the five child nodes is required; a missing one throws, the outer
                    // catch turns that into false, and fields read before it stay assigned.
                    childNode = node.SelectSingleNode("SMTPServer");
                    if (childNode == null)
                    {
                        throw new Exception("no node SMTPServer found in email settings file!");
                    }
                    sServer = childNode.InnerText;

                    childNode = node.SelectSingleNode("SMTPPort");
                    if (childNode == null)
                    {
                        throw new Exception("no node SMTPPort found in email settings file!");
                    }
                    // A non-numeric or empty port is not an error: "25" gives 25, "abc" gives -1,
                    // and reading carries on.
                    try
                    {
                        iPort = Convert.ToInt32(childNode.InnerText);
                    }
                    catch (Exception) { iPort = -1; }

                    childNode = node.SelectSingleNode("SMTPAccount");
                    if (childNode == null)
                    {
                        throw new Exception("no node SMTPAccount found in email settings file!");
                    }
                    sAccount = childNode.InnerText;

                    childNode = node.SelectSingleNode("SMTPPassword");
                    if (childNode == null)
                    {
                        throw new Exception("no node SMTPPassword found in email settings file!");
                    }
                    sPassword = childNode.InnerText;

                    childNode = node.SelectSingleNode("ResponseSenderAddress");
                    if (childNode == null)
                    {
                        throw new Exception("no node ResponseSenderAddress found in email settings file!");
                    }
                    sSender = childNode.InnerText;
                }
                else
                {
                    throw new Exception("no instances found in email settings file!");
                }
            }
            catch (Exception e)
            {
                bResult = false;
                log.Error("Error in EmailSettings.ReadConfiguration: ", e);
            }

            return bResult;
        }

        /// <summary>
        /// This loads the file as plain XML only. An encrypted file fails here and returns false.
        /// It defaults to the same path as ReadConfiguration when EmailSettingsFile is
        /// not configured.
        /// </summary>
        public bool WriteConfiguration()
        {
            bool bResult = true;

            try
            {
                string sFilePath;
                XmlDocument xmldoc = new XmlDocument();

                sFilePath = SWUtil.getAppConfig("EmailSettingsFile", @"EmailSettings\EmailSettings.xml", true);
                xmldoc.Load(sFilePath);

                // The instance is chosen by the same rules as in ReadConfiguration, so with the
                // file and setting unchanged, writing after reading updates the instance that was
                // read.
                string sName = ConfigurationManager.AppSettings["EmailSettingsInstance"];

                XmlNodeList nodeList = xmldoc.GetElementsByTagName("Instance");
                XmlNode node = null, childNode = null;

                if (nodeList.Count > 0)
                {
                    if (sName == "")
                    {
                        node = nodeList[0];
                    }
                    else
                    {
                        for (int i = 0; i < nodeList.Count; i++)
                        {
                            if (nodeList[i].Attributes["name"].Value == sName)
                            {
                                node = nodeList[i];
                                break;
                            }
                        }

                        if (node == null)
                            node = nodeList[0];
                    }

                    childNode = node.SelectSingleNode("SMTPServer");
                    if (childNode == null)
                    {
                        throw new Exception("no node SMTPServer found in email settings file!");
                    }
                    // Fields are copied in as they stand, so a default-constructed object would
                    // write empty text into these nodes; only the port is guarded.
                    childNode.InnerText = sServer;

                    childNode = node.SelectSingleNode("SMTPPort");
                    if (childNode == null)
                    {
                        throw new Exception("no node SMTPPort found in email settings file!");
                    }
                    // While iPort is -1 the node keeps its existing text.
                    if (iPort != -1)
                    {
                        childNode.InnerText = iPort.ToString();
                    }

                    childNode = node.SelectSingleNode("SMTPAccount");
                    if (childNode == null)
                    {
                        throw new Exception("no node SMTPAccount found in email settings file!");
                    }
                    childNode.InnerText = sAccount;

                    childNode = node.SelectSingleNode("SMTPPassword");
                    if (childNode == null)
                    {
                        throw new Exception("no node SMTPPassword found in email settings file!");
                    }
                    childNode.InnerText = sPassword;

                    childNode = node.SelectSingleNode("ResponseSenderAddress");
                    if (childNode == null)
                    {
                        throw new Exception("no node ResponseSenderAddress found in email settings file!");
                    }
                    childNode.InnerText = sSender;

                    // Saved only after every node has been found and updated, so a missing node
                    // aborts before anything is written to disk.
                    xmldoc.Save(sFilePath);
                }
                else
                {
                    throw new Exception("no instances found in email settings file!");
                }
            }
            catch (Exception e)
            {
                bResult = false;
                log.Error("Error in EmailSettings.ReadConfiguration: ", e);
            }

            return bResult;
        }
    }

    /*Purpose  : To setup and send emails for any situation that needs to communicate with the client. this includes sending emails to 
    agents,management, and customer social ID and license delivery 
    * */


    public class SendHtmlEmailHelper
    {
        private static ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType); // this is a log4net object that will handle logging errors with mail,etc, while customers are using our portal
        /// <summary>
        /// Sends one HTML message to one recipient and returns true only when a message could be
        /// built and SmtpClient.Send completed without an exception.
        /// </summary>
        public static bool SendHtmlFormattedEmail(string subject, string body, string receipentemail)
        {
            bool bResult = true;

            try
            {
                //Create EmailSetting object
                EmailSetting esh = new EmailSetting();
                // A failed read is only logged as a warning; sending is still attempted with
                // whatever values the settings object holds.
                if(!esh.ReadConfiguration())
                {
                    log.Warn("couldn't read email settings!");
                }
                log.Debug("Email settings read.");

                string mailServer = esh.Server;
                string mailPort = esh.Port.ToString();
                string email = esh.Account;
                string email_password = esh.Password;

                log.Debug("server " + mailServer);
                log.Debug("from " + esh.Sender);
                log.Debug("to " + receipentemail);

                // The port goes from int to string and back, so it normally ends up as the
                // configured value, or -1 when the settings had none.
                int port = -1;

                // create the mail message object
                using (MailMessage mail = new MailMessage())
                {
                    //Set the from email address and display name           
                    mail.From = new MailAddress(esh.Sender, esh.Sender);
                    //set the sender email address
                    mail.Sender = new MailAddress(esh.Sender);

                    mail.Subject = subject;

                    mail.Body = body;
                    mail.IsBodyHtml = true;            
                    mail.To.Add(new MailAddress(receipentemail));

                    try
                    {
                        port = Convert.ToInt32(mailPort);
                    }
                    catch (Exception) { port = -1; }

                    // instantiate the SMTP client 
                    using (SmtpClient smtp = new SmtpClient(mailServer, port))
                    {
                        // for non anonymous mail connections, must provide credentials. this should be defined in the
                        // product specific EmailSettings.xml 
                        smtp.Credentials = new NetworkCredential(email, email_password);

                        // secure ssl connection required
                        smtp.EnableSsl = true;

                        try
                        {
                            log.Debug("Attempting to send email...");
                            // Both using blocks dispose the client and the message whether or not
                            // sending succeeds.
                            smtp.Send(mail);
                        }
                        catch (Exception exception)
                        {
                            // An exception from Send only sets the result to false here; it does
                            // not reach the outer handler.
                            bResult = false;
                            string error = exception.ToString();
                        }
                    }                  
                }
            }
            catch (Exception e)
            {
                log.Error("error during mail handling SendHtmlFormattedEmail: ", e);
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Reads the whole template and replaces every occurrence of each placeholder token,
        /// leaving unknown tokens untouched; for example "Hi {{Username}}" with username "ann"
        /// gives "Hi ann".
        /// </summary>
        public static string PopulateBody(string username, string lastname, string emailcontentpath, string callbackurl)
        {
            string body = string.Empty;

            try
            {
                // StreamReader detects the encoding from a byte order mark and otherwise reads
                // UTF-8; if opening or reading fails, the catch leaves body empty.
                using (StreamReader reader = new StreamReader(emailcontentpath))
                {

                    body = reader.ReadToEnd();
                }
                body = body.Replace("{{Lastname}}", lastname);
                body = body.Replace("{{Username}}", username);
                body = body.Replace("{{CallBackUrl}}", callbackurl);
                // Uses server local time in the current culture's long date format.
                body = body.Replace("{{Date}}", DateTime.Now.ToLongDateString());
                // The help link is a fixed value, not read from configuration.
                body = body.Replace("{{OnlineHelpUrl}}", "http://help.example/onlinehelp/admin/6.0/two-factor-authentication.html");
            }
            catch (Exception e)
            {
                log.Error("error during mail handling PopulateBody: ", e);
            }

            return body;
        }
    }

    public class CommonFunctions
    {
        /// <summary>
        /// True when the service counts zero confirmed links for the address: a count of 0 gives
        /// true and 2 gives false. Any exception also yields false, so a failed lookup reads as not
        /// unique.
        /// </summary>
        public static bool CheckUniqueEmailLinkedToZeroAccount(string constring,string linkedEmail)
        {
            bool retVal=true;
            try
            {                       
                int iCnt = LinkedEMailAddressService.getNoOfConfirmedForLinkedEMail(constring, linkedEmail);
                retVal = (iCnt>0)?false:true;              
            }
            catch (Exception ex)
            {
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// True only when the service finds no existing link record between the two addresses; a
        /// found record or an exception gives false.
        /// </summary>
        public static bool CheckUniqueEmailLinkRequestForCurrentUser(string constring, string primaryEmail,string linkedEmail)
        {
            bool retVal = true; 
            try
            {
                LinkedEMailAddress objLinkedEmail= LinkedEMailAddressService.getLinkedEMail(constring, primaryEmail,linkedEmail);
                retVal = (objLinkedEmail == null) ? true : false;
            }
            catch (Exception ex)
            {
                retVal = false;
            }
            return retVal;
        }
    }
}
