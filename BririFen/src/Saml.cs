// SAML helper classes that Login (AuthnRequest, LoadProperties) and SSOResponse (ConsumeResponse) call; the first commit does not hold
// them. Written from the callers: settings from appSettings (SamlIdpIssuerUrl, SamlCertificateFile, SamlIssuer,
// SamlAssertionConsumerServiceUrl); the request is a SAML 2.0 AuthnRequest for the HTTP-Redirect binding (deflated, base64); a response
// counts as authenticated when its status is Success, its signature checks against the identity provider's certificate (SSOResponse's
// Certificate) and its assertion is in its time window.
using System;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.Xml;
using System.Xml;
using log4net;

namespace BririFen
{
    /// <summary>
    /// Each setting is read from appSettings on every access, and a missing key yields an empty
    /// string rather than null.
    /// </summary>
    public static class LoadProperties
    {
        public static string idpIssuerUrl => ConfigurationManager.AppSettings["SamlIdpIssuerUrl"] ?? string.Empty;
        public static string certificateFileName => ConfigurationManager.AppSettings["SamlCertificateFile"] ?? string.Empty;
        internal static string issuer => ConfigurationManager.AppSettings["SamlIssuer"] ?? string.Empty;
        internal static string assertionConsumerServiceUrl => ConfigurationManager.AppSettings["SamlAssertionConsumerServiceUrl"] ?? string.Empty;
    }

    public class AuthnRequest
    {
        /// <summary>
        /// Builds a SAML 2.0 AuthnRequest and returns it deflated and base64-encoded but not
        /// URL-encoded. The ID starts with an underscore because an XML ID may not begin with a
        /// digit, and a fresh GUID makes it unique per call. IssueInstant is UTC to the second.
        /// </summary>
        public string GetRequest()
        {
            var sb = new StringBuilder();
            using (var xw = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                xw.WriteStartElement("samlp", "AuthnRequest", "urn:oasis:names:tc:SAML:2.0:protocol");
                xw.WriteAttributeString("ID", "_" + Guid.NewGuid().ToString("N"));
                xw.WriteAttributeString("Version", "2.0");
                xw.WriteAttributeString("IssueInstant", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"));
                // Asks the identity provider to send its response by HTTP-POST to the configured
                // assertion consumer URL.
                xw.WriteAttributeString("ProtocolBinding", "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST");
                xw.WriteAttributeString("AssertionConsumerServiceURL", LoadProperties.assertionConsumerServiceUrl);
                xw.WriteElementString("saml", "Issuer", "urn:oasis:names:tc:SAML:2.0:assertion", LoadProperties.issuer);
                xw.WriteEndElement();
            }
            var output = new MemoryStream();
            // DeflateStream writes raw deflate without a zlib header, as the Redirect binding
            // expects; it must be disposed before ToArray so that its last block reaches output.
            using (var deflate = new DeflateStream(output, CompressionMode.Compress))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(sb.ToString());
                deflate.Write(bytes, 0, bytes.Length);
            }
            return Convert.ToBase64String(output.ToArray());
        }
    }

    /// <summary>
    /// LoadXmlFromBase64 must run first: every other member uses the document and namespace manager
    /// it sets. Before that call the getters throw, and isAuthenticated catches the exception and
    /// returns false.
    /// </summary>
    public class ConsumeResponse
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const string Protocol = "urn:oasis:names:tc:SAML:2.0:protocol";
        private const string Assertion = "urn:oasis:names:tc:SAML:2.0:assertion";
        private XmlDocument xml;
        private XmlNamespaceManager ns;

        public void LoadXmlFromBase64(string response)
        {
            // Whitespace is kept because the signature digests cover the exact text, and the null
            // resolver stops DTDs and external entities from being fetched.
            xml = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            xml.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(response)));
            ns = new XmlNamespaceManager(xml.NameTable);
            ns.AddNamespace("samlp", Protocol);
            ns.AddNamespace("saml", Assertion);
            ns.AddNamespace("ds", SignedXml.XmlDsigNamespaceUrl);
        }

        public bool isAuthenticated()
        {
            try
            {
                // Protocol.Replace yields urn:oasis:names:tc:SAML:2.0:status:Success; any other
                // status, or a missing one (null), means not authenticated.
                if (xml.SelectSingleNode("/samlp:Response/samlp:Status/samlp:StatusCode/@Value", ns)?.Value != Protocol.Replace("protocol", "status:Success"))
                    return false;
                // Takes the first Signature element anywhere in the document, whether on the
                // Response or inside the Assertion.
                var signature = (XmlElement)xml.SelectSingleNode("//ds:Signature", ns);
                if (signature == null) return false;
                // The signature must cover the response or its assertion (the element whose ID its reference names).
                var signed = (XmlElement)signature.ParentNode;
                var signedXml = new SignedXml(signed);
                signedXml.LoadXml(signature);
                // Exactly one reference is allowed, and it must name the ID of the signature's own
                // parent: a Response with ID _x needs "#_x". Any other shape is refused, so the
                // checked digest covers the element that holds the signature.
                if (signedXml.SignedInfo.References.Count != 1 || ((Reference)signedXml.SignedInfo.References[0]).Uri != "#" + signed.GetAttribute("ID"))
                    return false;
                var certificate = new Certificate();
                certificate.loadCert();
                // With verifySignatureOnly true, this checks the signature against the
                // certificate's public key and skips chain and validity-period checks.
                if (!signedXml.CheckSignature(certificate.cert, true)) return false;
                var conditions = (XmlElement)xml.SelectSingleNode("//saml:Assertion/saml:Conditions", ns);
                DateTime now = DateTime.UtcNow;
                // NotBefore allows 5 minutes of clock skew: with NotBefore at 10:00 UTC, a
                // response passes from 09:55. NotOnOrAfter gets no allowance. Without Conditions
                // or without these attributes, the matching check is skipped.
                if (conditions != null && conditions.HasAttribute("NotBefore") && now < XmlConvert.ToDateTime(conditions.GetAttribute("NotBefore"), XmlDateTimeSerializationMode.Utc).AddMinutes(-5))
                    return false;
                if (conditions != null && conditions.HasAttribute("NotOnOrAfter") && now >= XmlConvert.ToDateTime(conditions.GetAttribute("NotOnOrAfter"), XmlDateTimeSerializationMode.Utc))
                    return false;
                return true;
            }
            catch (Exception ex)
            {
                // Any parse, XPath or certificate error counts as not authenticated.
                log.Error("ConsumeResponse.isAuthenticated caused an exception: ", ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the NameID text of the first assertion's subject, or null when there is none.
        /// </summary>
        public string getSubject() => xml.SelectSingleNode("//saml:Assertion/saml:Subject/saml:NameID", ns)?.InnerText;

        // The attributes of the assertion by name (case does not matter).
        private string Attribute(string name) =>
            xml.SelectNodes("//saml:Assertion/saml:AttributeStatement/saml:Attribute", ns).Cast<XmlElement>()
                .Where(a => string.Equals(a.GetAttribute("Name"), name, StringComparison.OrdinalIgnoreCase))
                .Select(a => a.SelectSingleNode("saml:AttributeValue", ns)?.InnerText).FirstOrDefault();

        /// <summary>
        /// Each getter returns the first AttributeValue of the first attribute with that name, or
        /// null when no such attribute exists.
        /// </summary>
        public string getUsername() => Attribute("username");
        public string getEmail() => Attribute("email");
        public string getFirstName() => Attribute("firstname");
        public string getLastName() => Attribute("lastname");
        public string getCompanyName() => Attribute("companyname");
        public string getPortalUser() => Attribute("portaluser");
        public string getLanguage() => Attribute("language");
    }
}
