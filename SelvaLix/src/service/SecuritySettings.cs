/*
 * Loads and saves the website-activation settings, restricted IP addresses and password, from an
 * XML file. Its path comes from the SecuritySettingsFile application setting or a relative
 * default. SecuritySettingsXML owns one WebsiteActivation object: ReadConfiguration fills it from
 * the file, and WriteConfiguration copies its two values back into the existing file. Both methods
 * report failure only through a false return and an error log entry.
 */
using log4net;
using System;
using System.Reflection;
using System.Xml;
using static PelteLinMySQL.NET.SWUtil;

namespace SelvaLix.service
{
    public class SecuritySettingsXML
    {
        private static readonly ILog log
           = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private WebsiteActivation waObj;
        public WebsiteActivation WebsiteActivation { get => waObj; set => waObj = value; }

        public SecuritySettingsXML()
        {
            waObj = new WebsiteActivation();
        }

        public bool ReadConfiguration()
        {
            bool bRes = true;
            XmlNode xmlnode;
            XmlNode xmlsection;
            XmlNode xml2SubNode;

            try
            {
                XmlDocument doc = new XmlDocument();

                // A missing SecuritySettings or WebsiteActivation element makes SelectSingleNode
                // return null, so the next lookup throws and the method returns false.
                doc.Load(getAppConfig("SecuritySettingsFile", @"pagecontent\SecuritySettings.xml", true));
                // load from XML
                xmlnode = doc.SelectSingleNode("SecuritySettings");
                xmlsection = xmlnode.SelectSingleNode("WebsiteActivation");

                xml2SubNode = xmlsection.SelectSingleNode("RestrictedIPAddresses");
                // A missing child element keeps the current value, which on a fresh object is the
                // empty string from the constructor.
                if (xml2SubNode != null)
                {
                    waObj.RestrictedIPAddresses = xml2SubNode.InnerText;
                }
                else
                {
                }
                xml2SubNode = xmlsection.SelectSingleNode("Password");
                if (xml2SubNode != null)
                {
                    waObj.Password = xml2SubNode.InnerText;
                }
                else
                {
                }
            }
            catch (Exception e)
            {
                bRes = false;
                log.Error("Error in SecuritySettings.ReadConfiguration: ", e);
            }
            return bRes;
        }

        public bool WriteConfiguration()
        {
            bool bRes = true;
            XmlNode xml2SubNode = null;
            try
            {
                XmlDocument doc = new XmlDocument();
                string pagefilename;

                pagefilename = getAppConfig("SecuritySettingsFile", @"pagecontent\SecuritySettings.xml", true);
                doc.Load(pagefilename);

                // The file must already contain both elements. Otherwise the null node throws
                // before Save, so nothing is written, not even the other value.
                xml2SubNode = doc.SelectSingleNode("SecuritySettings/WebsiteActivation/RestrictedIPAddresses");
                xml2SubNode.InnerText = waObj.RestrictedIPAddresses;
                xml2SubNode = doc.SelectSingleNode("SecuritySettings/WebsiteActivation/Password");
                xml2SubNode.InnerText = waObj.Password;

                // Writes the whole loaded document back to the same path it was read from.
                doc.Save(pagefilename);
            }
            catch (Exception e)
            {
                bRes = false;
                log.Error("Error in SecuritySettings.ReadConfiguration: ", e);
            }
            return bRes;
        }

    }

    // =============================================
    // Security Settings for Website activation
    // =============================================
    public class WebsiteActivation
    {
        private static readonly ILog log
           = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private string sRestrictedIPAddresses;
        private string sPassword;
        public string RestrictedIPAddresses { get => sRestrictedIPAddresses; set => sRestrictedIPAddresses = value; }
        public string Password { get => sPassword; set => sPassword = value; }

        /// <summary>
        /// Starts both values as empty strings so they are not null before a read or a set.
        /// </summary>
        public WebsiteActivation()
        {
            sRestrictedIPAddresses = "";
            sPassword = "";
        }
    }
}
