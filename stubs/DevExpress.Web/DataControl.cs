// Stand-in for DevExpress data-bound controls (not served): the shared data fetch of ASPxGridView and ASPxVerticalGrid
// (DataSource or DataSourceID, BeforePerformDataSelect), the row values by index, custom callbacks as postbacks.
// Rows bound from DataSource are kept in the view state (the fields of CachedFields), as the real controls keep them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web
{
    public abstract class ASPxDataWebControl : ASPxWebControl, INamingContainer, IPostBackEventHandler
    {
        private List<object> rows;
        private bool bound;
        protected bool RequiresRebind;

        public object DataSource { get; set; }
        public string DataSourceID { get; set; }
        public event EventHandler BeforePerformDataSelect;

        // The fields whose values the rows keep across postbacks.
        protected abstract IEnumerable<string> CachedFields { get; }

        // Rows of the last fetch (DataRowView, objects, or the rows kept in the view state), in visible order.
        protected List<object> DataItems
        {
            get
            {
                if (rows == null) rows = Fetch();
                return rows;
            }
        }

        protected IDataSource FindDataSource()
        {
            if (string.IsNullOrEmpty(DataSourceID)) return null;
            for (Control c = NamingContainer; c != null; c = c.NamingContainer)
                if (c.FindControl(DataSourceID) is IDataSource ds) return ds;
            return Page?.FindControl(DataSourceID) as IDataSource;
        }

        private List<object> Fetch()
        {
            BeforePerformDataSelect?.Invoke(this, EventArgs.Empty);
            IEnumerable data = null;
            var ds = FindDataSource();
            if (ds != null) ds.GetView(string.Empty).Select(DataSourceSelectArguments.Empty, d => data = d);
            else
            {
                object src = DataSource;
                if (src is DataSet set) src = set.Tables.Count > 0 ? set.Tables[0] : null;
                if (src is IListSource ls) src = ls.GetList();
                data = src as IEnumerable ?? ViewState["rows"] as IEnumerable;
            }
            return data == null ? new List<object>() : data.Cast<object>().ToList();
        }

        public static object GetValue(object item, string field)
        {
            if (item == null || string.IsNullOrEmpty(field)) return null;
            if (item is DataRowView drv) return drv.Row.Table.Columns.Contains(field) ? drv[field] : null;
            if (item is Hashtable kept) return kept[field];
            return DataBinder.Eval(item, field);
        }

        protected object GetValues(int index, string[] fields)
        {
            if (index < 0 || index >= DataItems.Count) return null;
            object item = DataItems[index];
            if (fields.Length == 1) return GetValue(item, fields[0]);
            return fields.Select(f => GetValue(item, f)).ToArray();
        }

        public override void DataBind()
        {
            OnDataBinding(EventArgs.Empty);
            rows = Fetch();
            if (FindDataSource() == null && DataSource != null)
                ViewState["rows"] = new ArrayList(rows.Select(r => new Hashtable(CachedFields.Distinct().ToDictionary(f => f, f => GetValue(r, f)))).ToList());
            bound = true;
            RequiresRebind = false;
            Controls.Clear();
            CreateContent();
        }

        protected abstract void CreateContent();

        protected override void CreateChildControls() { }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!bound && Shown()) DataBind();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if ((!bound || RequiresRebind) && Shown()) DataBind();
        }

        // Only what is rendered is bound: not a hidden control, nor one on a tab page that is not active.
        private bool Shown()
        {
            for (Control c = this; c.Parent != null; c = c.Parent)
                if (c.Parent is ASPxPageControl tabs && !tabs.ActiveContent.Contains(c)) return false;
            return Visible;
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            int bar = eventArgument.IndexOf('|');
            HandlePostBack(bar < 0 ? eventArgument : eventArgument.Substring(0, bar), bar < 0 ? string.Empty : eventArgument.Substring(bar + 1));
        }

        protected abstract void HandlePostBack(string command, string argument);

        protected string PostBackHref(string argument) => Page.ClientScript.GetPostBackClientHyperlink(this, argument);

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            RenderClientObject(writer, "CB|");
        }
    }
}
