// Stand-in for AjaxPro.2 (not served): AjaxMethod attribute, HttpSessionStateRequirement, Utility.RegisterTypeForAjax
// and the handler that calls a registered type's [AjaxMethod] methods with JSON in and out, plus the client proxy script.
// web.config: <add verb="POST,GET" path="ajaxpro/*.ashx" type="AjaxPro.AjaxHandlerFactory, AjaxPro.2"/> (httpHandlers / handlers).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AjaxPro
{
    public enum HttpSessionStateRequirement { None, Read, ReadWrite }

    [AttributeUsage(AttributeTargets.Method)]
    public class AjaxMethodAttribute : Attribute
    {
        public AjaxMethodAttribute() { }
        public AjaxMethodAttribute(HttpSessionStateRequirement requireSessionState) { RequireSessionState = requireSessionState; }
        public HttpSessionStateRequirement RequireSessionState { get; }
    }

    public static class Utility
    {
        public const string HandlerPath = "ajaxpro";

        public static void RegisterTypeForAjax(Type type) => RegisterTypeForAjax(type, HttpContext.Current?.Handler as Page);

        // Adds the client core script once and the proxy script of the type to the page.
        public static void RegisterTypeForAjax(Type type, Page page)
        {
            if (page == null) return;
            var cs = page.ClientScript;
            if (!cs.IsClientScriptBlockRegistered(typeof(Utility), "core"))
                cs.RegisterClientScriptBlock(typeof(Utility), "core", CoreScript, true);
            string url = page.ResolveUrl("~/" + HandlerPath + "/" + type.FullName + "," + type.Assembly.GetName().Name + ".ashx");
            cs.RegisterClientScriptInclude(typeof(Utility), type.AssemblyQualifiedName, url);
        }

        // AjaxPro.call(url, method, names, args): the last argument, if a function, receives {value, error};
        // without one the call is synchronous and returns that object.
        internal const string CoreScript =
@"var AjaxPro = window.AjaxPro || { call: function (url, method, names, args) {
  var cb = args.length > names.length && typeof args[args.length - 1] == 'function' ? args[args.length - 1] : null;
  var data = {}; for (var i = 0; i < names.length; i++) data[names[i]] = args[i];
  var x = new XMLHttpRequest(); x.open('POST', url, cb != null);
  x.setRequestHeader('Content-Type', 'application/json; charset=utf-8'); x.setRequestHeader('X-AjaxPro-Method', method);
  var done = function () { var r; try { r = JSON.parse(x.responseText); } catch (e) { r = { value: null, error: { Message: x.responseText } }; } if (cb) cb(r); return r; };
  if (cb) { x.onreadystatechange = function () { if (x.readyState == 4) done(); }; x.send(JSON.stringify(data)); return null; }
  x.send(JSON.stringify(data)); return done(); } };";
    }

    // Handles ajaxpro/<Namespace.Type>,<Assembly>.ashx: GET gives the proxy script, POST with the X-AjaxPro-Method header calls the method.
    public class AjaxHandlerFactory : IHttpHandlerFactory
    {
        public IHttpHandler GetHandler(HttpContext context, string requestType, string url, string pathTranslated)
        {
            Type type = ResolveType(context.Request.Path);
            if (type == null) return null;
            string methodName = context.Request.Headers["X-AjaxPro-Method"];
            MethodInfo method = methodName == null ? null : type.GetMethod(methodName);
            var attr = method?.GetCustomAttribute<AjaxMethodAttribute>();
            if (methodName != null && attr == null) return null;
            switch (attr?.RequireSessionState ?? HttpSessionStateRequirement.None)
            {
                case HttpSessionStateRequirement.ReadWrite: return new SessionHandler(type, method);
                case HttpSessionStateRequirement.Read: return new ReadOnlySessionHandler(type, method);
                default: return new AjaxHandler(type, method);
            }
        }

        public void ReleaseHandler(IHttpHandler handler) { }

        internal static Type ResolveType(string path)
        {
            string name = Path.GetFileNameWithoutExtension(HttpUtility.UrlDecode(path) ?? string.Empty);
            int comma = name.IndexOf(',');
            if (comma < 0) return null;
            string assembly = name.Substring(comma + 1);
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assembly)?.GetType(name.Substring(0, comma))
                   ?? Type.GetType(name, false);
        }
    }

    public class AjaxHandler : IHttpHandler
    {
        private readonly Type type;
        private readonly MethodInfo method;

        public AjaxHandler(Type type, MethodInfo method) { this.type = type; this.method = method; }

        public bool IsReusable => false;

        public void ProcessRequest(HttpContext context)
        {
            if (method == null)
            {
                context.Response.ContentType = "application/x-javascript";
                context.Response.Write(ProxyScript(type, context.Request.Path));
                return;
            }
            context.Response.ContentType = "application/json";
            context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            object value = null;
            object error = null;
            try
            {
                string body;
                using (var r = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
                var args = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
                var pars = method.GetParameters();
                // Arguments are matched to parameters by name and converted with Json.NET, and an
                // absent or null one becomes the type's default. AjaxPro.2 uses its own JSON
                // converters instead, so dates and custom types may not convert the same way.
                var values = pars.Select(p => args[p.Name] == null || args[p.Name].Type == JTokenType.Null
                    ? (p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null)
                    : args[p.Name].ToObject(p.ParameterType)).ToArray();
                object target = method.IsStatic ? null : Activator.CreateInstance(type);
                value = method.Invoke(target, values);
            }
            catch (Exception ex)
            {
                var inner = (ex as TargetInvocationException)?.InnerException ?? ex;
                error = new { inner.Message, Type = inner.GetType().FullName };
            }
            context.Response.Write(JsonConvert.SerializeObject(new { value, error }));
        }

        // Namespace.Class.Method(args..., callback) for each [AjaxMethod] of the type.
        internal static string ProxyScript(Type type, string url)
        {
            var sb = new StringBuilder();
            string path = "window";
            foreach (var part in type.FullName.Split('.'))
            {
                path += "['" + part + "']";
                sb.Append("if (!" + path + ") " + path + " = {};\n");
            }
            foreach (var m in type.GetMethods().Where(m => m.IsDefined(typeof(AjaxMethodAttribute))))
            {
                string names = JsonConvert.SerializeObject(m.GetParameters().Select(p => p.Name));
                sb.Append(path + "['" + m.Name + "'] = function () { return AjaxPro.call('" + HttpUtility.JavaScriptStringEncode(url)
                    + "', '" + m.Name + "', " + names + ", arguments); };\n");
            }
            return sb.ToString();
        }
    }

    public class SessionHandler : AjaxHandler, IRequiresSessionState
    {
        public SessionHandler(Type type, MethodInfo method) : base(type, method) { }
    }

    public class ReadOnlySessionHandler : AjaxHandler, IReadOnlySessionState
    {
        public ReadOnlySessionHandler(Type type, MethodInfo method) : base(type, method) { }
    }
}
