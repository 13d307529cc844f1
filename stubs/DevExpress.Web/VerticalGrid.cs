// Stand-in for DevExpress ASPxVerticalGrid (not served): one table row per field (caption, then one cell per record),
// the data-item template, record values by index, JSProperties and custom callbacks as postbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web
{
    [ParseChildren(true)]
    public class VerticalGridDataRow
    {
        public string FieldName { get; set; }
        public string Caption { get; set; }
        public bool Visible { get; set; } = true;
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public EditPropertiesBase PropertiesEdit { get; } = new EditPropertiesBase();
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(VerticalGridDataItemTemplateContainer))]
        public ITemplate DataItemTemplate { get; set; }
    }

    public class VerticalGridRowCollection : List<VerticalGridDataRow>
    {
    }

    public class VerticalGridTemplates
    {
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(VerticalGridDataItemTemplateContainer))]
        public ITemplate DataItem { get; set; }
    }

    public class VerticalGridDataItemTemplateContainer : Control, INamingContainer, IDataItemContainer
    {
        public VerticalGridDataItemTemplateContainer(ASPxVerticalGrid grid, VerticalGridDataRow row, int visibleIndex, object dataItem)
        {
            Grid = grid; Row = row; VisibleIndex = visibleIndex; DataItem = dataItem;
        }

        public ASPxVerticalGrid Grid { get; }
        public VerticalGridDataRow Row { get; }
        public int VisibleIndex { get; }
        public object DataItem { get; }
        public int DataItemIndex => VisibleIndex;
        public int DisplayIndex => VisibleIndex;
    }

    public class ASPxVerticalGridCustomCallbackEventArgs : EventArgs
    {
        public ASPxVerticalGridCustomCallbackEventArgs(string parameters) { Parameters = parameters; }
        public string Parameters { get; }
    }

    public delegate void ASPxVerticalGridCustomCallbackEventHandler(object sender, ASPxVerticalGridCustomCallbackEventArgs e);

    [ParseChildren(true)]
    public class ASPxVerticalGrid : ASPxDataWebControl
    {
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public VerticalGridRowCollection Rows { get; } = new VerticalGridRowCollection();

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public VerticalGridTemplates Templates { get; } = new VerticalGridTemplates();

        public string KeyFieldName { get; set; }
        public int VisibleRecordCount => DataItems.Count;
        public event ASPxVerticalGridCustomCallbackEventHandler CustomCallback;

        protected override IEnumerable<string> CachedFields =>
            Rows.Select(r => r.FieldName).Concat(new[] { KeyFieldName }).Where(f => !string.IsNullOrEmpty(f));

        public object GetRecordValues(int visibleIndex, params string[] fieldNames) => GetValues(visibleIndex, fieldNames);

        protected override void CreateContent()
        {
            var table = new Table { ID = "t" };
            Controls.Add(table);
            foreach (var row in Rows.Where(r => r.Visible))
            {
                var tr = new TableRow();
                table.Rows.Add(tr);
                tr.Cells.Add(new CaptionCell { Row = row });
                for (int i = 0; i < DataItems.Count; i++)
                {
                    var cell = new TableCell();
                    tr.Cells.Add(cell);
                    var template = row.DataItemTemplate ?? Templates.DataItem;
                    if (template == null)
                    {
                        cell.Text = HttpUtility.HtmlEncode(row.PropertiesEdit.Format(GetValue(DataItems[i], row.FieldName)));
                        continue;
                    }
                    var container = new VerticalGridDataItemTemplateContainer(this, row, i, DataItems[i]);
                    template.InstantiateIn(container);
                    cell.Controls.Add(container);
                    container.DataBind();
                }
            }
        }

        // The caption is read when the row renders: pages set it after DataBind.
        private class CaptionCell : TableHeaderCell
        {
            public VerticalGridDataRow Row;
            protected override void RenderContents(HtmlTextWriter writer) => writer.Write(HttpUtility.HtmlEncode(Row.Caption ?? Row.FieldName));
        }

        /// <summary>
        /// A custom callback arrives here as a full page postback that carries the "CB" command.
        /// DevExpress sends it as an out-of-band callback that refreshes only the grid. Setting
        /// RequiresRebind lets values changed by the handler show in the grid that is rendered
        /// afterwards.
        /// </summary>
        protected override void HandlePostBack(string command, string argument)
        {
            if (command != "CB") return;
            CustomCallback?.Invoke(this, new ASPxVerticalGridCustomCallbackEventArgs(argument));
            RequiresRebind = true;
        }
    }
}
