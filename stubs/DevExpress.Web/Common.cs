// Stand-in for DevExpress (not served): the enums and option objects the code sets, the namespaces it imports,
// and ASPxWebControl, the base of the stand-in controls (Theme, JSProperties, client object, RedirectOnCallback).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Newtonsoft.Json;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }
}

namespace DevExpress.Data { internal static class NamespaceMarker { } }
namespace DevExpress.Data.Filtering { internal static class NamespaceMarker { } }
namespace DevExpress.Data.Helpers { internal static class NamespaceMarker { } }
namespace DevExpress.Web.Internal { internal static class NamespaceMarker { } }
namespace DevExpress.DashboardCommon { internal static class NamespaceMarker { } }
namespace DevExpress.DashboardCommon.DataProcessing { internal static class NamespaceMarker { } }

namespace DevExpress.XtraGrid
{
    public enum ColumnSortMode { Default, Value, DisplayText }
}

namespace DevExpress.Export
{
    public enum ExportType { Default, DataAware, WYSIWYG }
}

namespace DevExpress.XtraPrinting
{
    public enum TextExportMode { Value, Text }
    public enum XlsxExportMode { SingleFile, SingleFilePageByPage, DifferentFiles }

    public class XlsxExportOptionsEx
    {
        public DevExpress.Export.ExportType ExportType { get; set; }
        public TextExportMode TextExportMode { get; set; }
        public DevExpress.Utils.DefaultBoolean AllowSortingAndFiltering { get; set; }
        public XlsxExportMode ExportMode { get; set; }
        public string SheetName { get; set; }
    }
}

namespace DevExpress.Web
{
    public class ClientSideEvents
    {
        public string Init { get; set; }
        public string CheckedChanged { get; set; }
        public string EndCallback { get; set; }
    }

    public class ASPxWebControl : WebControl
    {
        public ASPxWebControl() : base(HtmlTextWriterTag.Div) { }

        public string Theme { get; set; }
        public string ClientInstanceName { get; set; }
        public Dictionary<string, object> JSProperties { get; } = new Dictionary<string, object>();

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ClientSideEvents ClientSideEvents { get; } = new ClientSideEvents();

        // Custom callbacks are postbacks here, so a redirect is a plain one (ending the request without an abort).
        public static void RedirectOnCallback(string url)
        {
            HttpContext.Current.Response.Redirect(url, false);
            HttpContext.Current.ApplicationInstance?.CompleteRequest();
        }

        // Script of the client object: JSProperties as fields, PerformCallback(arg) posting back, EndCallback run after a postback.
        protected void RenderClientObject(HtmlTextWriter writer, string performCallbackPrefix)
        {
            if (Page == null) return;
            string name = string.IsNullOrEmpty(ClientInstanceName) ? ClientID : ClientInstanceName;
            // PerformCallback here posts the whole page back, with the prefix and the argument
            // joined as the event argument. A DevExpress callback is sent without a postback, so
            // here the full page lifecycle runs for every call.
            string post = Page.ClientScript.GetPostBackEventReference(this, "@@").Replace("'@@'", "'" + performCallbackPrefix + "' + a");
            writer.Write("<script type=\"text/javascript\">window['" + name + "'] = Object.assign(" + JsonConvert.SerializeObject(JSProperties)
                + ", { PerformCallback: function (a) { " + post + "; } });");
            if (Page.IsPostBack && !string.IsNullOrEmpty(ClientSideEvents.EndCallback))
                writer.Write("(" + ClientSideEvents.EndCallback + ")(window['" + name + "'], {});");
            writer.Write("</script>");
        }
    }
}
