using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Portal.Tests
{
    /// <summary>
    /// The portal started by scripts/start-portal.sh on a database and ports of its own (mails land in Run/mail), stopped and dropped afterwards.
    /// </summary>
    public sealed class PortalApp : Admin.Tests.ScriptedApp
    {
        public const string SsoHost = "sso-host";
        public string Run { get; }

        public PortalApp() : base("start-portal.sh", "portaltest_")
        {
            int port = FreePort();
            Run = Path.Combine(Path.GetTempPath(), "as3-portal-test-" + port);
            env["PORTAL_PORT"] = port.ToString();
            env["PORTAL_FCGI_PORT"] = FreePort().ToString();
            env["PORTAL_SMTP_PORT"] = FreePort().ToString();
            env["PORTAL_REG_PORT"] = FreePort().ToString();
            env["PORTAL_RUN"] = Run;
            env["PORTAL_SSO_HOST"] = SsoHost;
            env["SKIP_BUILD"] = "1"; // the test build builds the portal and the stand-ins first (project references)
            BaseUrl = "http://127.0.0.1:" + port + "/";
            Start();
        }

        public object Scalar(string sql, params object[] values) => ExecuteScalar(sql, values);

        /// <summary>
        /// Gets the page, fills the named fields (matched by the end of their form names; the captcha with its shown code) and
        /// clicks the button whose form name ends with <paramref name="button"/>; the response after the redirects.
        /// </summary>
        public static HttpResponseMessage Post(HttpClient client, string url, string button, params string[] nameValues)
        {
            string form = client.GetStringAsync(url).Result;
            var fields = HiddenFields(form);
            foreach (Match m in Regex.Matches(form, "<select[^>]* name=\"([^\"]+)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                Match option = Regex.Match(m.Groups[2].Value, "<option value=\"([^\"]*)\" selected");
                if (!option.Success) option = Regex.Match(m.Groups[2].Value, "<option value=\"([^\"]*)\"");
                if (option.Success) fields[m.Groups[1].Value] = option.Groups[1].Value; // as a browser posts a drop-down
            }
            var names = Regex.Matches(form, "name=\"([^\"]+)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            Match captcha = Regex.Match(form, "class=\"dxCaptchaCode\">([^<]+)</span> <input type=\"text\" name=\"([^\"]+)\"");
            if (captcha.Success) fields[captcha.Groups[2].Value] = captcha.Groups[1].Value;
            for (int i = 0; i < nameValues.Length; i += 2)
                fields[names.First(n => n.EndsWith("$" + nameValues[i]) || n == nameValues[i])] = nameValues[i + 1];
            fields[names.First(n => n.EndsWith("$" + button) || n == button)] = "x";
            string action = WebUtility.HtmlDecode(Regex.Match(form, "<form[^>]* action=\"([^\"]*)\"").Groups[1].Value);
            return client.PostAsync(new Uri(new Uri(client.BaseAddress, url), action), new FormUrlEncodedContent(fields)).Result;
        }

        public static string Text(HttpResponseMessage res) => res.Content.ReadAsStringAsync().Result;

        /// <summary>The newest mail to <paramref name="to"/> newer than <paramref name="after"/> (waits up to 10 s).</summary>
        public string Mail(string to, DateTime after)
        {
            for (int i = 0; i < 50; i++)
            {
                foreach (string f in Directory.GetFiles(Path.Combine(Run, "mail"), "*.eml").OrderByDescending(f => f))
                {
                    if (File.GetLastWriteTimeUtc(f) < after) continue;
                    string mail = File.ReadAllText(f);
                    if (Regex.IsMatch(mail, "^To: .*" + Regex.Escape(to), RegexOptions.Multiline)) return mail;
                }
                Thread.Sleep(200);
            }
            return null;
        }

        public static string Link(string mail) => WebUtility.HtmlDecode(Regex.Match(mail, "href=\"([^\"]+)\"").Groups[1].Value);
    }

    [CollectionDefinition("portal")]
    public class PortalCollection : ICollectionFixture<PortalApp> { }
}
