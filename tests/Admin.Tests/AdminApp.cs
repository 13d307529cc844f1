using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using MySql.Data.MySqlClient;
using Xunit;

// One collection at a time, and no thread limit: the tests block on HTTP calls, which with a limited
// synchronization context could wait on each other for good.
[assembly: CollectionBehavior(DisableTestParallelization = true, MaxParallelThreads = -1)]

namespace Admin.Tests
{
    /// <summary>
    /// The admin app started by scripts/start-admin.sh on a database of its own, stopped and dropped afterwards.
    /// </summary>
    public sealed class AdminApp : IDisposable
    {
        private const string Server = "Server=127.0.0.1;Port=3306;Uid=as3;Pwd=as3;SslMode=None;"
            + "CommandInterceptors=PelteLinMySQL.NET.MariaDbCollationInterceptor,PelteLin.NET;";
        public const string AdminPassword = "Start#2026";

        private readonly Dictionary<string, string> env = new Dictionary<string, string>();
        private readonly string root;
        public string Db { get; } = "admintest_" + Guid.NewGuid().ToString("N").Substring(0, 12);
        public string BaseUrl { get; }
        public string HttpsUrl { get; }
        /// <summary>
        /// The web root of this run (the app's files linked into the scratch folder).
        /// </summary>
        public string WebRoot => Path.Combine(env["ADMIN_RUN"], "www");

        public AdminApp()
        {
            root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "AS3.sln")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            int port = FreePort();
            env["AS3_DB"] = Db;
            env["ADMIN_PORT"] = port.ToString();
            env["ADMIN_FCGI_PORT"] = FreePort().ToString();
            env["ADMIN_RUN"] = Path.Combine(Path.GetTempPath(), "as3-admin-test-" + port);
            env["SKIP_BUILD"] = "1"; // the test build builds 001 first (project reference)
            BaseUrl = "http://127.0.0.1:" + port + "/";
            int httpsPort = FreePort();
            env["ADMIN_HTTPS_PORT"] = httpsPort.ToString();
            env["ADMIN_SMTP"] = "0"; // tests that read mails or call the billing service start the stand-ins themselves
            env["ADMIN_BILLING"] = "0";
            HttpsUrl = "https://127.0.0.1:" + httpsPort + "/";
            string output = Script("");
            if (!output.Contains(BaseUrl + "Login.aspx"))
            {
                Dispose();
                throw new InvalidOperationException("start-admin.sh failed: " + output);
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
            ProcessStartInfo psi = new ProcessStartInfo("bash", "scripts/start-admin.sh " + args)
            {
                WorkingDirectory = root,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            foreach (KeyValuePair<string, string> kv in env)
            {
                psi.EnvironmentVariables[kv.Key] = kv.Value;
            }
            using (Process p = Process.Start(psi))
            {
                string err = p.StandardError.ReadToEndAsync().Result;
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output + err;
            }
        }

        public void Exec(string sql, params object[] values)
        {
            using (MySqlConnection c = new MySqlConnection(Server + "Database=" + Db + ";"))
            {
                c.Open();
                MySqlCommand cmd = new MySqlCommand(sql, c);
                for (int i = 0; i < values.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                }
                cmd.ExecuteNonQuery();
            }
        }

        public string Scalar(string sql, params object[] values)
        {
            using (MySqlConnection c = new MySqlConnection(Server + "Database=" + Db + ";"))
            {
                c.Open();
                MySqlCommand cmd = new MySqlCommand(sql, c);
                for (int i = 0; i < values.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                }
                return System.Convert.ToString(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// A browser with its own session cookie and languages.
        /// </summary>
        public HttpClient NewClient()
        {
            HttpClient client = new HttpClient(new HostRaceRetry()) { BaseAddress = new Uri(BaseUrl) };
            client.DefaultRequestHeaders.Add("Accept-Language", "en-US,en;q=0.9");
            return client;
        }

        /// <summary>
        /// Posts the login form as the browser does; the response after the redirects.
        /// </summary>
        public static HttpResponseMessage Login(HttpClient client, string user, string password)
        {
            string form = client.GetStringAsync("Login.aspx").Result;
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(form, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
            {
                fields[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
            }
            fields["tbUsername"] = user;
            fields["tbPassword"] = password;
            fields["Login"] = "Login";
            return client.PostAsync("Login.aspx", new FormUrlEncodedContent(fields)).Result;
        }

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

    [CollectionDefinition("admin")]
    public class AdminCollection : ICollectionFixture<AdminApp> { }
}
