using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Xunit;

// One collection at a time, and no thread limit: the tests block on HTTP calls, which with a limited
// synchronization context could wait on each other for good.
[assembly: CollectionBehavior(DisableTestParallelization = true, MaxParallelThreads = -1)]

namespace Admin.Tests
{
    /// <summary>
    /// The admin app started by scripts/start-admin.sh on a database of its own, stopped and dropped afterwards.
    /// </summary>
    public sealed class AdminApp : ScriptedApp
    {
        public const string AdminPassword = "Start#2026";

        public string HttpsUrl { get; }
        /// <summary>
        /// The web root of this run (the app's files linked into the scratch folder).
        /// </summary>
        public string WebRoot => Path.Combine(env["ADMIN_RUN"], "www");

        public AdminApp() : base("start-admin.sh", "admintest_")
        {
            int port = FreePort();
            env["ADMIN_PORT"] = port.ToString();
            env["ADMIN_FCGI_PORT"] = FreePort().ToString();
            env["ADMIN_RUN"] = Path.Combine(Path.GetTempPath(), "as3-admin-test-" + port);
            env["SKIP_BUILD"] = "1"; // the test build builds MelriRa first (project reference)
            BaseUrl = "http://127.0.0.1:" + port + "/";
            int httpsPort = FreePort();
            env["ADMIN_HTTPS_PORT"] = httpsPort.ToString();
            env["ADMIN_SMTP"] = "0"; // tests that read mails or call the billing service start the stand-ins themselves
            env["ADMIN_BILLING"] = "0";
            HttpsUrl = "https://127.0.0.1:" + httpsPort + "/";
            Start();
        }

        public string Scalar(string sql, params object[] values)
        {
            return System.Convert.ToString(ExecuteScalar(sql, values));
        }

        /// <summary>
        /// A browser logged in as the admin.
        /// </summary>
        public HttpClient LoggedIn()
        {
            HttpClient client = NewClient();
            Login(client, "admin", AdminPassword);
            return client;
        }

        /// <summary>
        /// Posts the login form as the browser does; the response after the redirects.
        /// </summary>
        public static HttpResponseMessage Login(HttpClient client, string user, string password)
        {
            string form = client.GetStringAsync("Login.aspx").Result;
            Dictionary<string, string> fields = HiddenFields(form);
            fields["tbUsername"] = user;
            fields["tbPassword"] = password;
            fields["Login"] = "Login";
            return client.PostAsync("Login.aspx", new FormUrlEncodedContent(fields)).Result;
        }
    }

    [CollectionDefinition("admin")]
    public class AdminCollection : ICollectionFixture<AdminApp> { }
}
