// Stand-in for DevExpress layout controls (not served): ASPxFormLayout (named items and groups, written as child controls),
// ASPxPageControl (tab pages with content controls, TabClick on postback), ASPxMenu (nested items, ItemClick on postback),
// ASPxFileManager (a list of the root folder's files), ASPxRichEdit (shows a .docx's paragraphs) and ASPxDashboard (empty).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;

namespace DevExpress.Web
{
    // <dx:ASPxFormLayout><dx:LayoutGroup Name=".." Caption=".."><dx:LayoutItem Name=".." Caption="..">controls</dx:LayoutItem>..
    [ParseChildren(false), PersistChildren(true)]
    public class ASPxFormLayout : ASPxWebControl
    {
        public LayoutItemBase FindItemOrGroupByName(string name) => Find(this, name);

        private static LayoutItemBase Find(Control parent, string name)
        {
            foreach (Control c in parent.Controls)
            {
                if (c is LayoutItemBase item && item.Name == name) return item;
                var found = Find(c, name);
                if (found != null) return found;
            }
            return null;
        }
    }

    [ParseChildren(false), PersistChildren(true)]
    public abstract class LayoutItemBase : Control
    {
        public string Name { get; set; }
        public string Caption { get => (string)ViewState["Caption"]; set => ViewState["Caption"] = value; }
    }

    public class LayoutItem : LayoutItemBase
    {
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div><label>" + HttpUtility.HtmlEncode(Caption) + "</label> ");
            RenderChildren(writer);
            writer.Write("</div>");
        }
    }

    public class LayoutGroup : LayoutItemBase
    {
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<fieldset><legend>" + HttpUtility.HtmlEncode(Caption) + "</legend>");
            RenderChildren(writer);
            writer.Write("</fieldset>");
        }
    }

    public enum TabAlign { Left, Center, Right, Justify }
    public enum TabPosition { Top, Bottom, Left, Right }
    public enum ActivateTabPageAction { Click, MouseOver }

    [ParseChildren(false), PersistChildren(true)]
    public class ContentControl : Control
    {
    }

    [ParseChildren(true)]
    public class TabPage
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public bool Visible { get; set; } = true;
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<ContentControl> ContentCollection { get; } = new List<ContentControl>();
    }

    public class TabControlCancelEventArgs : CancelEventArgs
    {
        public TabControlCancelEventArgs(TabPage tab) { Tab = tab; }
        public TabPage Tab { get; }
    }

    public delegate void TabControlCancelEventHandler(object source, TabControlCancelEventArgs e);

    public abstract class ASPxTabControlBase : ASPxWebControl, INamingContainer
    {
        /// <summary>
        /// AutoPostBack, EnableHotTrack, TabAlign and TabPosition are never read by this stub. Tabs
        /// here always switch by postback and render as one plain row of links. DevExpress instead
        /// switches tabs on the client unless AutoPostBack is set, and lays out the tab strip by
        /// these settings.
        /// </summary>
        public bool AutoPostBack { get; set; }
        public bool EnableHotTrack { get; set; }
        public TabAlign TabAlign { get; set; }
        public TabPosition TabPosition { get; set; }
    }

    // Tab headers as postback links; every visible page's content is rendered, the inactive ones hidden.
    [ParseChildren(true)]
    public class ASPxPageControl : ASPxTabControlBase, IPostBackEventHandler
    {
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<TabPage> TabPages { get; } = new List<TabPage>();

        /// <summary>
        /// ActivateTabPageAction and EnableCallBacks are never read here. In DevExpress, MouseOver
        /// activates a tab on hover, and EnableCallBacks loads an inactive page's content by
        /// callback when that tab is first opened. This stub activates only by a click postback and
        /// writes every visible page's content into the response up front.
        /// </summary>
        public ActivateTabPageAction ActivateTabPageAction { get; set; }
        public bool EnableCallBacks { get; set; }
        public int ActiveTabIndex { get => (int?)ViewState["ati"] ?? 0; set => ViewState["ati"] = value; }
        public event TabControlCancelEventHandler TabClick;

        internal IEnumerable<ContentControl> ActiveContent => TabPages.Skip(ActiveTabIndex).Take(1).SelectMany(t => t.ContentCollection);

        // Tab texts set in code are kept across postbacks, as the real control keeps them.
        protected override object SaveViewState() => new Pair(base.SaveViewState(), TabPages.Select(t => (object)t.Text).ToArray());

        protected override void LoadViewState(object savedState)
        {
            var p = (Pair)savedState;
            base.LoadViewState(p.First);
            var texts = (object[])p.Second;
            for (int i = 0; i < texts.Length && i < TabPages.Count; i++) TabPages[i].Text = (string)texts[i];
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            foreach (var cc in TabPages.SelectMany(t => t.ContentCollection)) Controls.Add(cc);
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            if (!int.TryParse(eventArgument, out int i) || i < 0 || i >= TabPages.Count || !TabPages[i].Visible) return;
            var e = new TabControlCancelEventArgs(TabPages[i]);
            TabClick?.Invoke(this, e);
            if (!e.Cancel) ActiveTabIndex = i;
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write("<div>");
            for (int i = 0; i < TabPages.Count; i++)
            {
                if (!TabPages[i].Visible) continue;
                string text = HttpUtility.HtmlEncode(TabPages[i].Text ?? TabPages[i].Name);
                writer.Write(i == ActiveTabIndex ? "<b>" + text + "</b> | "
                    : "<a href=\"" + HttpUtility.HtmlAttributeEncode(Page.ClientScript.GetPostBackClientHyperlink(this, i.ToString())) + "\">" + text + "</a> | ");
            }
            writer.Write("</div>");
            for (int i = 0; i < TabPages.Count; i++)
            {
                if (!TabPages[i].Visible) continue;
                writer.Write(i == ActiveTabIndex ? "<div>" : "<div style=\"display:none\">");
                foreach (var cc in TabPages[i].ContentCollection) cc.RenderControl(writer);
                writer.Write("</div>");
            }
        }
    }

    public class ItemImageProperties
    {
        public string Url { get; set; }
        public string AlternateText { get; set; }
        public string ToolTip { get; set; }
    }

    [ParseChildren(true)]
    public class MenuItem
    {
        public MenuItem() { Items = new MenuItemCollection(this); }
        public MenuItem(string text, string name) : this() { Text = text; Name = name; }

        public string Text { get; set; }
        public string Name { get; set; }
        public bool Visible { get; set; } = true;
        public string NavigateUrl { get; set; }
        public MenuItem Parent { get; internal set; }
        public int Depth => Parent == null ? 0 : Parent.Depth + 1;
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ItemImageProperties Image { get; } = new ItemImageProperties();
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public MenuItemCollection Items { get; }
    }

    // Adding an item that the collection already holds moves it to the end.
    public class MenuItemCollection : System.Collections.ObjectModel.Collection<MenuItem>
    {
        private readonly MenuItem owner;

        public MenuItemCollection() { }
        public MenuItemCollection(MenuItem owner) { this.owner = owner; }

        protected override void InsertItem(int index, MenuItem item)
        {
            if (Remove(item)) index = Math.Min(index, Count);
            item.Parent = owner;
            base.InsertItem(index, item);
        }

        public void AddRange(IEnumerable<MenuItem> items)
        {
            foreach (var item in items.ToList()) Add(item);
        }
    }

    public class MenuItemEventArgs : EventArgs
    {
        public MenuItemEventArgs(MenuItem item) { Item = item; }
        public MenuItem Item { get; }
    }

    public delegate void MenuItemEventHandler(object source, MenuItemEventArgs e);

    [ParseChildren(true)]
    public class ASPxMenu : ASPxWebControl, IPostBackEventHandler
    {
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public MenuItemCollection Items { get; } = new MenuItemCollection();

        public event MenuItemEventHandler ItemClick;

        // The argument is the path of indexes, e.g. "4.1".
        public void RaisePostBackEvent(string eventArgument)
        {
            MenuItem item = null;
            var items = Items;
            foreach (string part in eventArgument.Split('.'))
            {
                if (!int.TryParse(part, out int i) || i < 0 || i >= items.Count || !items[i].Visible) return;
                item = items[i];
                items = item.Items;
            }
            if (item != null && Enabled) ItemClick?.Invoke(this, new MenuItemEventArgs(item));
        }

        protected override void RenderContents(HtmlTextWriter writer) => RenderItems(writer, Items, "");

        private void RenderItems(HtmlTextWriter writer, MenuItemCollection items, string path)
        {
            writer.Write("<ul>");
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                if (!item.Visible) continue;
                string p = path + i;
                string href = !string.IsNullOrEmpty(item.NavigateUrl) ? ResolveUrl(item.NavigateUrl)
                    : item.Items.Count == 0 ? Page.ClientScript.GetPostBackClientHyperlink(this, p) : null;
                writer.Write("<li>");
                if (href != null && Enabled) writer.Write("<a href=\"" + HttpUtility.HtmlAttributeEncode(href) + "\">");
                if (!string.IsNullOrEmpty(item.Image.Url))
                    writer.Write("<img src=\"" + HttpUtility.HtmlAttributeEncode(item.Image.Url) + "\" alt=\"" + HttpUtility.HtmlAttributeEncode(item.Image.AlternateText)
                        + "\" title=\"" + HttpUtility.HtmlAttributeEncode(item.Image.ToolTip) + "\" /> ");
                writer.WriteEncodedText(item.Text ?? string.Empty);
                if (href != null && Enabled) writer.Write("</a>");
                if (item.Items.Count > 0) RenderItems(writer, item.Items, p + ".");
                writer.Write("</li>");
            }
            writer.Write("</ul>");
        }
    }

    public class FileManagerSettings
    {
        public string RootFolder { get; set; } = "~/";
        [TypeConverter(typeof(StringArrayConverter))]
        public string[] AllowedFileExtensions { get; set; } = new string[0];
    }

    public class FileManagerSettingsUpload
    {
        /// <summary>
        /// ShowUploadPanel is never read by this stub, which renders no upload panel at all. In the
        /// DevExpress file manager this setting shows or hides the upload panel.
        /// </summary>
        public bool ShowUploadPanel { get; set; } = true;
    }

    // Lists the files of the root folder (with an allowed extension, if any are set) as links; no upload.
    public class ASPxFileManager : ASPxWebControl
    {
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public FileManagerSettings Settings { get; } = new FileManagerSettings();
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public FileManagerSettingsUpload SettingsUpload { get; } = new FileManagerSettingsUpload();

        protected override void RenderContents(HtmlTextWriter writer)
        {
            string root = Settings.RootFolder.TrimEnd('/') + "/";
            string dir = HttpContext.Current.Server.MapPath(root);
            writer.Write("<ul>");
            if (Directory.Exists(dir))
                foreach (string file in Directory.GetFiles(dir).OrderBy(f => f))
                {
                    string name = Path.GetFileName(file);
                    if (Settings.AllowedFileExtensions.Length > 0 && !Settings.AllowedFileExtensions.Any(x => name.EndsWith(x.Trim(), StringComparison.OrdinalIgnoreCase))) continue;
                    writer.Write("<li><a href=\"" + HttpUtility.HtmlAttributeEncode(ResolveUrl(root + name)) + "\">" + HttpUtility.HtmlEncode(name) + "</a></li>");
                }
            writer.Write("</ul>");
        }
    }
}

namespace DevExpress.Web.ASPxRichEdit
{
    public class RibbonGroup
    {
        public bool Visible { get; set; } = true;
    }

    public class RibbonTab
    {
        public bool Visible { get; set; } = true;
        public List<RibbonGroup> Groups { get; } = new List<RibbonGroup> { new RibbonGroup() };
    }

    // Shows the paragraphs of the opened .docx as read-only text; the ribbon is kept only as settings.
    public class ASPxRichEdit : ASPxWebControl
    {
        public List<RibbonTab> RibbonTabs { get; } = new List<RibbonTab>();
        /// <summary>
        /// ReadOnly is never read here: the document is always written as plain paragraphs that
        /// cannot be edited. In DevExpress, ReadOnly defaults to false and the editor lets users
        /// change the opened document.
        /// </summary>
        public bool ReadOnly { get; set; } = true;

        private string DocumentPath { get => (string)ViewState["doc"]; set => ViewState["doc"] = value; }

        public void Open(string path) => DocumentPath = path;

        /// <summary>
        /// Unlike DevExpress, whose default tabs carry the standard ribbon groups and commands,
        /// this stub adds only empty settings objects. Each new tab holds one visible group and
        /// nothing is rendered for them. With clearExistingTabs false, the new tabs are appended
        /// after any tabs already present.
        /// </summary>
        public void CreateDefaultRibbonTabs(bool clearExistingTabs)
        {
            if (clearExistingTabs) RibbonTabs.Clear();
            for (int i = 0; i < 8; i++) RibbonTabs.Add(new RibbonTab());
        }

        public static IEnumerable<string> ReadParagraphs(string docxPath)
        {
            XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
            using (var zip = ZipFile.OpenRead(docxPath))
            using (var s = zip.GetEntry("word/document.xml").Open())
                return XDocument.Load(s).Descendants(w + "p").Select(p => string.Concat(p.Descendants(w + "t").Select(t => t.Value))).ToList();
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (string.IsNullOrEmpty(DocumentPath)) return;
            string path = DocumentPath.Replace('\\', Path.DirectorySeparatorChar);
            if (!Path.IsPathRooted(path)) path = Path.Combine(HttpRuntime.AppDomainAppPath ?? string.Empty, path);
            if (!File.Exists(path)) return;
            foreach (string p in ReadParagraphs(path)) writer.Write("<p>" + HttpUtility.HtmlEncode(p) + "</p>");
        }
    }
}

namespace DevExpress.DashboardWeb
{
    // A plain placeholder: no dashboard engine is served.
    public class ASPxDashboard : DevExpress.Web.ASPxWebControl
    {
    }
}
