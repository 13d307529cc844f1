/*
 * Drives the AjaxPro handler in-process. A fake worker request posts a JSON body to a path naming
 * AjaxTarget, with the method name in a header, and the reply must carry Join's result. Join's
 * Read session attribute is why the handler must implement IReadOnlySessionState.
 */
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;
using AjaxPro;
using Xunit;

namespace Stubs.Tests
{
    public class AjaxTarget
    {
        [AjaxMethod(HttpSessionStateRequirement.Read)]
        public string Join(string a, string b) => a + "-" + b;
    }

    public class AjaxProTests
    {
        // A POST to the handler path with the method header and a JSON body.
        private class PostRequest : SimpleWorkerRequest
        {
            private readonly byte[] body;
            private readonly string method;

            /// <summary>
            /// Base arguments are the application virtual path, a physical path, the page, an empty
            /// query string and the writer that collects the response.
            /// </summary>
            public PostRequest(string page, string method, string json, TextWriter output) : base("/", Path.GetTempPath(), page, "", output)
            {
                this.method = method;
                body = Encoding.UTF8.GetBytes(json);
            }

            public override string GetHttpVerbName() => "POST";
            public override byte[] GetPreloadedEntityBody() => body;
            public override bool IsEntireEntityBodyIsPreloaded() => true;
            /// <summary>
            /// The method header is answered both by name here and in the enumerated list below, so
            /// either lookup finds it.
            /// </summary>
            public override string GetUnknownRequestHeader(string name) => name == "X-AjaxPro-Method" ? method : null;
            public override string[][] GetUnknownRequestHeaders() => new[] { new[] { "X-AjaxPro-Method", method } };
            /// <summary>
            /// Only content length and type are reported, both describing the preloaded body; every
            /// other known header is absent.
            /// </summary>
            public override string GetKnownRequestHeader(int index) =>
                index == HeaderContentLength ? body.Length.ToString() : index == HeaderContentType ? "application/json" : null;
        }

        [Fact]
        public void HandlerCallsTheAjaxMethodWithJsonArguments()
        {
            var output = new StringWriter();
            var context = new HttpContext(new PostRequest("ajaxpro/Stubs.Tests.AjaxTarget,Stubs.Tests.ashx", "Join", "{\"a\":\"x\",\"b\":\"y\"}", output));
            var handler = new AjaxHandlerFactory().GetHandler(context, "POST", context.Request.Path, null);

            Assert.IsAssignableFrom<System.Web.SessionState.IReadOnlySessionState>(handler);
            handler.ProcessRequest(context);
            // Flush moves the buffered response into output before it is read; "x-y" is Join("x",
            // "y"), bound from the JSON names a and b.
            context.Response.Flush();

            Assert.Contains("\"value\":\"x-y\"", output.ToString());
        }
    }
}
