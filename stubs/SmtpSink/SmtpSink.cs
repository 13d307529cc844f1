// Stand-in for an outside SMTP server (the admin app's mail host, EmailSettings.xml -> 127.0.0.1:2525): accepts every
// message without authentication and stores each as <n>.eml in a folder.  Usage: SmtpSink.exe <port> <folder>
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SmtpSink
{
    public static class Program
    {
        private static int count;

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 2525;
            string folder = args.Length > 1 ? args[1] : "mails";
            Directory.CreateDirectory(folder);
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SMTP sink on 127.0.0.1:" + port + " -> " + Path.GetFullPath(folder));
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client, folder)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client, string folder)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            using (StreamReader reader = new StreamReader(stream, Encoding.ASCII))
            using (StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                writer.WriteLine("220 localhost SMTP sink");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string verb = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                    if (verb == "DATA")
                    {
                        writer.WriteLine("354 end with <CRLF>.<CRLF>");
                        StringBuilder mail = new StringBuilder();
                        while ((line = reader.ReadLine()) != null && line != ".")
                        {
                            mail.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                        }
                        string name = Path.Combine(folder, DateTime.UtcNow.Ticks + "_" + Interlocked.Increment(ref count) + ".eml");
                        File.WriteAllText(name + ".tmp", mail.ToString());
                        File.Move(name + ".tmp", name);
                        writer.WriteLine("250 stored");
                    }
                    else if (verb == "QUIT")
                    {
                        writer.WriteLine("221 bye");
                        return;
                    }
                    else
                    {
                        writer.WriteLine("250 OK");
                    }
                }
            }
        }
    }
}
