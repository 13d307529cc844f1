// SAML helper classes that Login (AuthnRequest, LoadProperties) calls; the first commit does not hold them. Written from the callers:
// settings from appSettings (SamlIdpIssuerUrl, SamlCertificateFile, SamlIssuer, SamlAssertionConsumerServiceUrl); the request is a
// SAML 2.0 AuthnRequest for the HTTP-Redirect binding (deflated, base64). In the global namespace, as SSOResponse's classes are.
using System;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;

public static class LoadProperties
{
    public static string idpIssuerUrl => ConfigurationManager.AppSettings["SamlIdpIssuerUrl"] ?? string.Empty;
    public static string certificateFileName => ConfigurationManager.AppSettings["SamlCertificateFile"] ?? string.Empty;
    internal static string issuer => ConfigurationManager.AppSettings["SamlIssuer"] ?? string.Empty;
    internal static string assertionConsumerServiceUrl => ConfigurationManager.AppSettings["SamlAssertionConsumerServiceUrl"] ?? string.Empty;
}

public class AuthnRequest
{
    public string GetRequest()
    {
        var sb = new StringBuilder();
        using (var xw = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
        {
            xw.WriteStartElement("samlp", "AuthnRequest", "urn:oasis:names:tc:SAML:2.0:protocol");
            xw.WriteAttributeString("ID", "_" + Guid.NewGuid().ToString("N"));
            xw.WriteAttributeString("Version", "2.0");
            xw.WriteAttributeString("IssueInstant", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"));
            xw.WriteAttributeString("ProtocolBinding", "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST");
            xw.WriteAttributeString("AssertionConsumerServiceURL", LoadProperties.assertionConsumerServiceUrl);
            xw.WriteElementString("saml", "Issuer", "urn:oasis:names:tc:SAML:2.0:assertion", LoadProperties.issuer);
            xw.WriteEndElement();
        }
        var output = new MemoryStream();
        using (var deflate = new DeflateStream(output, CompressionMode.Compress))
        {
            byte[] bytes = Encoding.UTF8.GetBytes(sb.ToString());
            deflate.Write(bytes, 0, bytes.Length);
        }
        return Convert.ToBase64String(output.ToArray());
    }
}
