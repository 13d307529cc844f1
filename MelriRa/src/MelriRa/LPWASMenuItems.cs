// Written for this build from its callers (LPWASSidebar, LPWASTabulators): the menu the sidebar draws.
using System.Collections.Generic;

namespace MelriRa
{
    /// <summary>
    /// One sidebar entry: its text, link, CSS class and link target, all set through the
    /// constructor.
    /// </summary>
    public class LPWASMenuItem
    {
        public string Text { get; set; }
        public string Url { get; set; }
        public string CssClass { get; set; }
        public string Target { get; set; }

        public LPWASMenuItem(string text, string url, string cssClass, string target)
        {
            Text = text;
            Url = url;
            CssClass = cssClass;
            Target = target;
        }
    }

    /// <summary>
    /// An ordered list of menu entries plus header, user name and version strings. The strings
    /// default to empty rather than null.
    /// </summary>
    public class LPWASMenuItems
    {
        private readonly List<LPWASMenuItem> items = new List<LPWASMenuItem>();

        public string Header { get; set; } = "";
        public string Username { get; set; } = "";
        public string Version { get; set; } = "";

        public int Count
        {
            get { return items.Count; }
        }

        public void Add(LPWASMenuItem item)
        {
            items.Add(item);
        }

        /// <summary>
        /// Indexes follow the order of Add calls. An index outside 0 to Count-1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public LPWASMenuItem Get(int index)
        {
            return items[index];
        }
    }
}
