// Stand-in for the outside SMTP server the portal mails through (EmailSettings.xml: SMTPServer/SMTPPort). It runs on this machine
// only: it offers STARTTLS (the portal always sends over SSL) with the given PKCS#12 certificate, accepts any AUTH LOGIN/PLAIN, and
// stores each mail as a file <n>.eml in the mail folder instead of delivering it.
// Usage: SmtpSink.exe <port> <mail folder> [<certificate.pfx> [pfx password]] (no certificate: no STARTTLS, as the admin app sends).
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace SmtpSink
{
    /// <summary>
    /// Unlike a real mail server, it answers 250 to every command it does not handle, including
    /// MAIL FROM and RCPT TO, and checks no sender, recipient or credential. It listens on loopback
    /// only and serves each connection on its own background thread.
    /// </summary>
    public static class Program
    {
        private static int count;

        public static void Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            string folder = args[1];
            Directory.CreateDirectory(folder);
            var cert = args.Length > 2 ? new X509Certificate2(args[2], args.Length > 3 ? args[3] : string.Empty) : null;
            listener.Start();
            Console.WriteLine("listening on " + args[0]);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client, folder, cert)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client, string folder, X509Certificate2 cert)
        {
            try
            {
                using (client)
                {
                    Stream stream = client.GetStream();
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                    writer.WriteLine("220 localhost SMTP sink");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string cmd = line.ToUpperInvariant();
                        if (cmd.StartsWith("EHLO") || cmd.StartsWith("HELO"))
                            writer.Write("250-localhost\r\n" + (cert != null ? "250-STARTTLS\r\n" : "") + "250-AUTH LOGIN PLAIN\r\n250 OK\r\n");
                        else if (cmd == "STARTTLS")
                        {
                            writer.WriteLine("220 Ready to start TLS");
                            var ssl = new SslStream(stream, false);
                            ssl.AuthenticateAsServer(cert);
                            stream = ssl;
                            reader = new StreamReader(stream, Encoding.ASCII);
                            writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                        }
                        else if (cmd.StartsWith("AUTH LOGIN"))
                        {
                            if (line.Split(' ').Length < 3) { writer.WriteLine("334 VXNlcm5hbWU6"); reader.ReadLine(); }
                            writer.WriteLine("334 UGFzc3dvcmQ6");
                            reader.ReadLine();
                            writer.WriteLine("235 Authenticated");
                        }
                        else if (cmd.StartsWith("AUTH PLAIN"))
                        {
                            if (line.Split(' ').Length < 3) { writer.WriteLine("334 "); reader.ReadLine(); }
                            writer.WriteLine("235 Authenticated");
                        }
                        else if (cmd == "DATA")
                        {
                            writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                            var mail = new StringBuilder();
                            while ((line = reader.ReadLine()) != null && line != ".")
                                mail.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                            // The file name is a UTC timestamp plus a counter shared by all
                            // threads, not a bare number. The text is written to a .part file and
                            // then renamed, so a reader of .eml files never sees a half-written
                            // mail.
                            string name = DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "-" + Interlocked.Increment(ref count) + ".eml";
                            File.WriteAllText(Path.Combine(folder, name + ".part"), mail.ToString());
                            File.Move(Path.Combine(folder, name + ".part"), Path.Combine(folder, name));
                            writer.WriteLine("250 OK stored");
                        }
                        else if (cmd == "QUIT")
                        {
                            writer.WriteLine("221 Bye");
                            return;
                        }
                        else
                            writer.WriteLine("250 OK");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }
    }
}
