using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using MySql.Data.MySqlClient;
using Xunit;

namespace Portal.Tests
{
    /// <summary>
    /// The portal started by scripts/start-portal.sh on a database and ports of its own (mails land in Run/mail), stopped and dropped afterwards.
    /// </summary>
    public sealed class PortalApp : IDisposable
    {
        private const string Server = "Server=127.0.0.1;Port=3306;Uid=as3;Pwd=as3;SslMode=None;"
            + "CommandInterceptors=PelteLinMySQL.NET.MariaDbCollationInterceptor,PelteLin.NET;";
        private readonly Dictionary<string, string> env = new Dictionary<string, string>();
        private readonly string root;
        public string ConnStr => Server + "Database=" + Db + ";";
        public string Db { get; } = "portaltest_" + Guid.NewGuid().ToString("N").Substring(0, 12);
        public string BaseUrl { get; }
        public const string SsoHost = "sso-host";
        public string Run { get; }

        public PortalApp()
        {
            root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "AS3.sln")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            int port = FreePort();
            Run = Path.Combine(Path.GetTempPath(), "as3-portal-test-" + port);
            env["AS3_DB"] = Db;
            env["PORTAL_PORT"] = port.ToString();
            env["PORTAL_FCGI_PORT"] = FreePort().ToString();
            env["PORTAL_SMTP_PORT"] = FreePort().ToString();
            env["PORTAL_REG_PORT"] = FreePort().ToString();
            env["PORTAL_RUN"] = Run;
            env["PORTAL_SSO_HOST"] = SsoHost;
            env["SKIP_BUILD"] = "1"; // the test build builds the portal and the stand-ins first (project references)
            BaseUrl = "http://127.0.0.1:" + port + "/";
            string output = Script("");
            if (!output.Contains(BaseUrl + "Login.aspx"))
            {
                Dispose();
                throw new InvalidOperationException("start-portal.sh failed: " + output);
            }
        }

        private static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private string Script(string args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("bash", "scripts/start-portal.sh " + args)
            {
                WorkingDirectory = root, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            foreach (KeyValuePair<string, string> kv in env) psi.EnvironmentVariables[kv.Key] = kv.Value;
            using (Process p = Process.Start(psi))
            {
                string err = p.StandardError.ReadToEndAsync().Result;
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output + err;
            }
        }

        public object Scalar(string sql, params object[] values)
        {
            using (MySqlConnection c = new MySqlConnection(Server + "Database=" + Db + ";"))
            {
                c.Open();
                MySqlCommand cmd = new MySqlCommand(sql, c);
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
                return cmd.ExecuteScalar();
            }
        }

        public HttpClient NewClient()
        {
            HttpClient client = new HttpClient(new Admin.Tests.HostRaceRetry()) { BaseAddress = new Uri(BaseUrl) };
            client.DefaultRequestHeaders.Add("Accept-Language", "en-US,en;q=0.9");
            return client;
        }

        /// <summary>
        /// Gets the page, fills the named fields (matched by the end of their form names; the captcha with its shown code) and
        /// clicks the button whose form name ends with <paramref name="button"/>; the response after the redirects.
        /// </summary>
        public static HttpResponseMessage Post(HttpClient client, string url, string button, params string[] nameValues)
        {
            string form = client.GetStringAsync(url).Result;
            var fields = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(form, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                fields[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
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

        public void Dispose()
        {
            Script("stop");
            try
            {
                using (MySqlConnection c = new MySqlConnection(Server))
                {
                    c.Open();
                    new MySqlCommand("DROP DATABASE IF EXISTS " + Db, c).ExecuteNonQuery();
                }
            }
            catch (MySqlException) { }
        }
    }

    [CollectionDefinition("portal")]
    public class PortalCollection : ICollectionFixture<PortalApp> { }
}
