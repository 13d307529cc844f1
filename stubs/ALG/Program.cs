// Stand-in for the maker's key generator ALG, which LPWASALGInterface starts as
// <GeneratorPath><GeneratorApp> -o order.xml -c config.xml -xk keyfile -l logfile [-xml yes] -tck ticket.
// It reads the LP-Order it is given and writes the key file the server reads: with -xml yes an
// algoutput-style XML of ActKey elements, otherwise one key per line (UTF-7). Each key is a digest
// of the order's product, registration and installation code, the config file and the key's
// number, so the same order gives the same keys; they are not keys of the maker's products.
// Exit codes as the server maps them: 7 order unreadable, 10 output failed, 12 wrong arguments.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace ALG
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Dictionary<string, string> a = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                a[args[i].ToLower()] = args[i + 1];
            }
            if (!a.ContainsKey("-o") || !a.ContainsKey("-xk"))
            {
                return 12;
            }
            XmlDocument order = new XmlDocument();
            order.XmlResolver = null;
            try
            {
                order.Load(a["-o"]);
            }
            catch (Exception)
            {
                return 7;
            }
            string product = Text(order, "//Product/ProductID");
            if (product.Length == 0)
            {
                return 7;
            }
            int count;
            if (!int.TryParse(Text(order, "//OrderInformation/NoOfKeys"), out count) || count < 1)
            {
                count = 1;
            }
            string config = a.ContainsKey("-c") && File.Exists(a["-c"]) ? File.ReadAllText(a["-c"]) : "";
            string input = string.Join("|", product, Text(order, "//Product/Days"), Text(order, "//Product/ValidUntilDay"),
                Text(order, "//Product/WebActivation"), Text(order, "//Registration/RegistrationName"),
                Text(order, "//Registration/CopyProtection"), Text(order, "//Registration/InstallationCode"), config);
            try
            {
                bool xml = a.ContainsKey("-xml") && a["-xml"].ToLower() == "yes";
                StringBuilder sb = new StringBuilder();
                if (xml)
                {
                    sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?><ALGOutput>");
                }
                for (int k = 1; k <= count; k++)
                {
                    string key = MakeKey(input + "|" + k);
                    if (xml)
                    {
                        sb.Append("<ActKey><ModuleID>").Append(Escape(product)).Append("</ModuleID><Modulename>")
                          .Append(Escape(product)).Append("</Modulename><TheKey>").Append(key)
                          .Append("</TheKey><KeyType>").Append(Text(order, "//Registration/CopyProtection") == "0" ? "0" : "1")
                          .Append("</KeyType></ActKey>");
                    }
                    else
                    {
                        sb.Append(key).Append("\r\n");
                    }
                }
                if (xml)
                {
                    sb.Append("</ALGOutput>");
                }
                File.WriteAllText(a["-xk"], sb.ToString(), xml ? Encoding.UTF8 : Encoding.UTF7);
                if (a.ContainsKey("-l"))
                {
                    File.AppendAllText(a["-l"], DateTime.Now.ToString("s") + " " + count + " key(s) for " + product + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                return 10;
            }
            return 0;
        }

        private static string Text(XmlDocument d, string xpath)
        {
            XmlNode n = d.SelectSingleNode(xpath);
            return n == null ? "" : n.InnerText.Trim();
        }

        private static string Escape(string s)
        {
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        // 25 base-32 characters of a SHA-256 digest, in groups of five.
        private static string MakeKey(string input)
        {
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            byte[] h;
            using (SHA256 sha = SHA256.Create())
            {
                h = sha.ComputeHash(Encoding.UTF8.GetBytes(input));
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < 25; i++)
            {
                if (i > 0 && i % 5 == 0)
                {
                    sb.Append('-');
                }
                sb.Append(chars[h[i] % 32]);
            }
            return sb.ToString();
        }
    }
}
