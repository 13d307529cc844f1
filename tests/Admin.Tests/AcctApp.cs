using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Admin.Tests
{
    /// <summary>
    /// An admin app of its own (the account tests change the admin's password and two-factor state) and the
    /// SMTP sink on 127.0.0.1:2525 that EmailSettings.xml names, storing mails in a folder.
    /// </summary>
    public sealed class AcctApp : IDisposable
    {
        public AdminApp App { get; } = new AdminApp();
        public string MailDir { get; } = Path.Combine(Path.GetTempPath(), "as3-mails-" + Guid.NewGuid().ToString("N"));
        private readonly Process sink;

        public AcctApp()
        {
            // a second project before the app first reads its projects (the user tests assign two)
            App.Exec("INSERT INTO tblProject (Projectname, Projectdesc, Active) VALUES ('SecondProject', 'Second project', 1)");
            string config = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)));
            string exe = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "SmtpSink", "bin", config, "net48", "SmtpSink.exe");
            sink = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" 2525 \"" + MailDir + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            sink.StandardOutput.ReadLine();
        }

        /// <summary>
        /// The text of the first mail to the address that arrives within 20 s.
        /// </summary>
        public string WaitForMail(string to)
        {
            for (int i = 0; i < 40; i++)
            {
                string mail = Directory.GetFiles(MailDir, "*.eml").Select(File.ReadAllText).FirstOrDefault(m => m.Contains("To: " + to));
                if (mail != null) return mail;
                Thread.Sleep(500);
            }
            return null;
        }

        /// <summary>
        /// Posts the page's form back with its fields, the master's toolbar action and the given values.
        /// </summary>
        public static string Post(HttpClient client, string url, string html, string action, params string[] values)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(html, "<input[^>]*type=\"(?:hidden|text|password)\"[^>]*>"))
            {
                string name = Regex.Match(m.Value, "name=\"([^\"]+)\"").Groups[1].Value;
                fields[name] = WebUtility.HtmlDecode(Regex.Match(m.Value, "value=\"([^\"]*)\"").Groups[1].Value);
            }
            fields["ctl00$hfBtnAction"] = action;
            for (int i = 0; i < values.Length; i += 2)
            {
                fields[values[i]] = values[i + 1];
            }
            return client.PostAsync(url, new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result;
        }

        public static string Span(string html, string id)
        {
            return WebUtility.HtmlDecode(Regex.Match(html, "id=\"[^\"]*" + id + "\"[^>]*>([^<]*)<").Groups[1].Value);
        }

        public void Dispose()
        {
            try { sink.Kill(); } catch (InvalidOperationException) { }
            App.Dispose();
        }
    }

    [CollectionDefinition("acct")]
    public class AcctCollection : ICollectionFixture<AcctApp> { }
}
