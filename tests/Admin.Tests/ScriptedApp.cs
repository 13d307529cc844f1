using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using MySql.Data.MySqlClient;

// Shared by the admin and the portal tests (Portal.Tests links this file).
namespace Admin.Tests
{
    /// <summary>
    /// A web app started by one of the scripts in scripts/ on a database of its own, the settings passed to the script as
    /// environment variables; stopped by the same script and the database dropped afterwards.
    /// </summary>
    public abstract class ScriptedApp : IDisposable
    {
        private const string Server = "Server=127.0.0.1;Port=3306;Uid=as3;Pwd=as3;SslMode=None;"
            + "CommandInterceptors=PelteLinMySQL.NET.MariaDbCollationInterceptor,PelteLin.NET;";

        protected readonly Dictionary<string, string> env = new Dictionary<string, string>();
        private readonly string root;
        private readonly string script;
        public string Db { get; }
        public string ConnStr => Server + "Database=" + Db + ";";
        public string BaseUrl { get; protected set; }

        /// <param name="script">The script's file name in scripts/.</param>
        /// <param name="dbPrefix">The start of the database's name (a random part follows).</param>
        protected ScriptedApp(string script, string dbPrefix)
        {
            this.script = script;
            Db = dbPrefix + Guid.NewGuid().ToString("N").Substring(0, 12);
            root = Root();
            env["AS3_DB"] = Db;
        }

        /// <summary>The folder of AS3.sln.</summary>
        public static string Root()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "AS3.sln")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            return root;
        }

        /// <summary>The hidden fields of a Web Forms page (view state, event target and the like), values decoded.</summary>
        public static Dictionary<string, string> HiddenFields(string html)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(html,
                "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
            {
                fields[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
            }
            return fields;
        }

        protected static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Runs the script with the settings in env; throws with its output when the app does not then answer at BaseUrl.
        /// </summary>
        protected void Start()
        {
            string output = Script("");
            if (!output.Contains(BaseUrl + "Login.aspx"))
            {
                Dispose();
                throw new InvalidOperationException(script + " failed: " + output);
            }
        }

        private string Script(string args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("bash", "scripts/" + script + " " + args)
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
            WithCommand(sql, values, cmd => cmd.ExecuteNonQuery());
        }

        /// <summary>
        /// The first column of the first row as MySql.Data gives it (null when there is no row).
        /// </summary>
        public object ExecuteScalar(string sql, params object[] values)
        {
            return WithCommand(sql, values, cmd => cmd.ExecuteScalar());
        }

        /// <summary>
        /// The statement on the app's database, the values as @p0, @p1, ...
        /// </summary>
        private T WithCommand<T>(string sql, object[] values, Func<MySqlCommand, T> run)
        {
            using (MySqlConnection c = new MySqlConnection(ConnStr))
            {
                c.Open();
                MySqlCommand cmd = new MySqlCommand(sql, c);
                for (int i = 0; i < values.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                }
                return run(cmd);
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
}
