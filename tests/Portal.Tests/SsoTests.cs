/*
 * Exercises single sign-on by building a SAML response, signing it with the private key of a
 * certificate loaded from the run directory, and posting it to SSOResponse.aspx under the single
 * sign-on host name. The constructor writes that certificate's public part into App_Data so the
 * portal can check the signature. Posts follow no redirects and keep no cookies, so each test
 * reads the redirect target and the Set-Cookie header as sent. Users created or updated by the
 * posts are checked in AspNetUsers through the fixture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Xunit;

namespace Portal.Tests
{
    /// <summary>
    /// SSOResponse consuming a SAML response that the test makes and signs as the identity provider would (the key of the
    /// run's SMTP stand-in certificate serves as the provider's; its certificate is put where the setting SamlCertificateFile points),
    /// posted on the single sign-on host (the fixture's HostingIdSSO in the Host header).
    /// </summary>
    [Collection("portal")]
    public class SsoTests
    {
        private readonly PortalApp app;
        /// <summary>
        /// Loaded with an exportable private key that signs every response; only its public
        /// certificate is written for the portal.
        /// </summary>
        private readonly X509Certificate2 idp;

        public SsoTests(PortalApp app)
        {
            this.app = app;
            idp = new X509Certificate2(Path.Combine(app.Run, "smtp.pfx"), "sink", X509KeyStorageFlags.Exportable);
            File.WriteAllBytes(Path.Combine(app.Run, "www", "App_Data", "saml.cer"), idp.Export(X509ContentType.Cert));
        }

        private string Response(string email, bool tamper)
        {
            // The leading underscore keeps the ID a valid XML ID, which cannot start with a digit
            // as a GUID may.
            string id = "_" + Guid.NewGuid().ToString("N");
            // The address is sent both as NameID and as the email attribute, and the response is
            // valid from one minute ago until five minutes ahead.
            string xml = "<samlp:Response xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\" ID=\"" + id + "\" Version=\"2.0\">"
                + "<samlp:Status><samlp:StatusCode Value=\"urn:oasis:names:tc:SAML:2.0:status:Success\"/></samlp:Status>"
                + "<saml:Assertion ID=\"a" + id + "\"><saml:Subject><saml:NameID>" + email + "</saml:NameID></saml:Subject>"
                + "<saml:Conditions NotBefore=\"" + XmlConvert.ToString(DateTime.UtcNow.AddMinutes(-1), XmlDateTimeSerializationMode.Utc)
                + "\" NotOnOrAfter=\"" + XmlConvert.ToString(DateTime.UtcNow.AddMinutes(5), XmlDateTimeSerializationMode.Utc) + "\"/>"
                + "<saml:AttributeStatement>"
                + "<saml:Attribute Name=\"email\"><saml:AttributeValue>" + email + "</saml:AttributeValue></saml:Attribute>"
                + "<saml:Attribute Name=\"firstName\"><saml:AttributeValue>Sam</saml:AttributeValue></saml:Attribute>"
                + "<saml:Attribute Name=\"lastName\"><saml:AttributeValue>Single</saml:AttributeValue></saml:Attribute>"
                + "<saml:Attribute Name=\"companyName\"><saml:AttributeValue>SSO Corp</saml:AttributeValue></saml:Attribute>"
                + "<saml:Attribute Name=\"language\"><saml:AttributeValue>en</saml:AttributeValue></saml:Attribute>"
                + "</saml:AttributeStatement></saml:Assertion></samlp:Response>";
            // PreserveWhitespace is set before loading so the signed text stays byte for byte what
            // is serialized and later verified.
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(xml);
            var signed = new SignedXml(doc) { SigningKey = idp.GetRSAPrivateKey() };
            // The reference points at the Response element's ID, so the whole response, assertion
            // included, is covered by the signature.
            var reference = new Reference("#" + id);
            // The enveloped transform keeps the signature out of its own digest, and exclusive
            // canonicalization then normalizes the XML.
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigExcC14NTransform());
            signed.AddReference(reference);
            signed.ComputeSignature();
            // The signature is appended as the last child of the root, inside the element it
            // signs.
            doc.DocumentElement.AppendChild(doc.ImportNode(signed.GetXml(), true));
            string text = doc.OuterXml;
            // The text is changed after signing, so its digest no longer matches and the signature
            // fails.
            if (tamper) text = text.Replace("SSO Corp", "Evil Corp");
            // The form field carries the signed XML as base64 of its UTF-8 bytes.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>Posts the response as the identity provider's browser form does; the page's redirect.</summary>
        private HttpResponseMessage Post(string email, bool tamper = false)
        {
            // With no redirects and no cookies, the 302 and its Set-Cookie header come back
            // unchanged.
            var handler = new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false };
            using (var client = new HttpClient(handler) { BaseAddress = new Uri(app.BaseUrl) })
            {
                var request = new HttpRequestMessage(HttpMethod.Post, "SSOResponse.aspx")
                {
                    Content = new FormUrlEncodedContent(new Dictionary<string, string> { { "SAMLResponse", Response(email, tamper) } })
                };
                // The Host header names the single sign-on host on the app's port, while the
                // connection still goes to BaseUrl.
                request.Headers.Host = PortalApp.SsoHost + ".example:" + new Uri(app.BaseUrl).Port;
                return client.SendAsync(request).Result;
            }
        }

        /// <summary>
        /// A response counts as signed in only if it sets the application cookie.
        /// </summary>
        private static bool SignedIn(HttpResponseMessage res) =>
            res.Headers.TryGetValues("Set-Cookie", out var cookies) && string.Join(";", cookies).Contains(".AspNet.ApplicationCookie=");

        [Fact]
        public void UnknownUserIsCreatedFromTheResponseAndSignedIn()
        {
            string email = "sso." + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            HttpResponseMessage res = Post(email);
            // A newly created user is sent to the profile page.
            Assert.EndsWith("/UserProfile.aspx", res.Headers.Location.ToString());
            Assert.True(SignedIn(res));
            // Name and company come from the response attributes, and the account is created
            // confirmed and active.
            Assert.Equal("Sam|Single|SSO Corp|1|1", app.Scalar("SELECT CONCAT(FirstName, '|', LastName, '|', CompanyName, '|', EmailConfirmed, '|', IsActive) FROM AspNetUsers WHERE UserName = @p0", email));
        }

        [Fact]
        public void KnownUserIsSignedInWithoutTwoFactorAndATamperedResponseIsRefused()
        {
            string email = "ssoknown." + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            // The first post creates the user, who is then changed and given two-factor in the
            // database.
            Post(email);
            app.Scalar("UPDATE AspNetUsers SET FirstName = 'Known', TwoFactorEnabled = 1 WHERE UserName = @p0", email);

            HttpResponseMessage refused = Post(email, tamper: true);
            // A response altered after signing is sent back to Login without a cookie.
            Assert.EndsWith("/Login.aspx", refused.Headers.Location.ToString());
            Assert.False(SignedIn(refused));

            HttpResponseMessage res = Post(email);
            // The known user lands on Default.aspx; two-factor is switched off, and the first name
            // stays as stored instead of being overwritten from the response.
            Assert.EndsWith("/Default.aspx", res.Headers.Location.ToString());
            Assert.True(SignedIn(res));
            Assert.Equal("Known|0", app.Scalar("SELECT CONCAT(FirstName, '|', TwoFactorEnabled) FROM AspNetUsers WHERE UserName = @p0", email));

            // A known user whose first name is empty is still signed in.
            app.Scalar("UPDATE AspNetUsers SET FirstName = NULL WHERE UserName = @p0", email);
            res = Post(email);
            Assert.EndsWith("/Default.aspx", res.Headers.Location?.ToString());
            Assert.True(SignedIn(res));
        }
    }
}
