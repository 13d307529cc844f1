// Stand-in for the maker's register server (the SOAP service lpws.asmx that CPConfiguration asks
// with ChkLic). It runs on this machine only and, as the project rules require, refuses every
// licence: ChkLic answers {"ChkLicError":3015,"Users":0,"CPPck":""} (key not known), every other
// operation a SOAP fault. Usage: RegisterServer.exe [prefix], default
// http://127.0.0.1:8093/00000000/ ; the web.config setting RegisterServerURL then is
// <prefix>lpws.asmx.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace RegisterServer
{
    public static class Program
    {
        private const string Ns = "http://www.mirage-systems.de/";

        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8093/00000000/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Register server stand-in listening on " + prefix);
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                try
                {
                    string action = (ctx.Request.Headers["SOAPAction"] ?? "").Trim('"');
                    using (StreamReader r = new StreamReader(ctx.Request.InputStream))
                    {
                        r.ReadToEnd();
                    }
                    Answer(ctx.Response, action == Ns + "ChkLic"
                        ? "<ChkLicResponse xmlns=\"" + Ns + "\"><ChkLicResult>{\"ChkLicError\":3015,\"Users\":0,\"CPPck\":\"\"}</ChkLicResult></ChkLicResponse>"
                        : "<soap:Fault><faultcode>soap:Client</faultcode><faultstring>Refused</faultstring></soap:Fault>",
                        action == Ns + "ChkLic" ? 200 : 500);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                }
            }
        }

        private static void Answer(HttpListenerResponse resp, string body, int status)
        {
            byte[] b = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + body + "</soap:Body></soap:Envelope>");
            resp.StatusCode = status;
            resp.ContentType = "text/xml; charset=utf-8";
            resp.ContentLength64 = b.Length;
            resp.OutputStream.Write(b, 0, b.Length);
            resp.Close();
        }
    }
}
