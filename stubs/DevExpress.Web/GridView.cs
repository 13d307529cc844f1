// Stand-in for DevExpress ASPxGridView (not served), rendered through System.Web's GridView: columns by field name and caption,
// paging, selection, display-text / cell / row / button events, data-item and edit-item templates, a plain edit form
// (Keys / NewValues, RowUpdating / RowInserting / RowDeleting), JSProperties, and custom callbacks as postbacks.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Utils;
using DevExpress.Web.Data;

namespace DevExpress.Web
{
    public enum ColumnFilterMode { Value, DisplayText }
    public enum GridCommandButtonRenderMode { Default, Link, Button, Image }
    public enum ColumnCommandButtonType { Edit, New, Delete, Select, Update, Cancel, ClearFilter, ApplyFilter, SelectCheckbox }

    public class GridViewCellStyle
    {
        public DefaultBoolean Wrap { get; set; } = DefaultBoolean.Default;
    }

    public class GridViewColumn
    {
        public string Name { get; set; }
        public string Caption { get; set; }
        public bool Visible { get; set; } = true;
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewCellStyle CellStyle { get; } = new GridViewCellStyle();
    }

    public class GridViewDataColumnSettings
    {
        /// <summary>
        /// This stub only stores filter mode, sort mode and header filter, and its grid never sorts
        /// or filters, while the library's grid sorts on header clicks and shows header filters
        /// when they are allowed.
        /// </summary>
        public ColumnFilterMode FilterMode { get; set; }
        public DevExpress.XtraGrid.ColumnSortMode SortMode { get; set; }
        public DefaultBoolean AllowHeaderFilter { get; set; } = DefaultBoolean.Default;
    }

    public class EditPropertiesBase
    {
        public string DisplayFormatString { get; set; }

        public string Format(object value)
        {
            if (value == null || value is DBNull) return string.Empty;
            if (string.IsNullOrEmpty(DisplayFormatString)) return Convert.ToString(value);
            return string.Format(DisplayFormatString.Contains("{0") ? DisplayFormatString : "{0:" + DisplayFormatString + "}", value);
        }
    }

    public class GridColumnEditFormSettings
    {
        public DefaultBoolean Visible { get; set; } = DefaultBoolean.Default;
    }

    [ParseChildren(true)]
    public class GridViewDataColumn : GridViewColumn
    {
        public GridViewDataColumn() { }
        public GridViewDataColumn(string fieldName, string caption) { FieldName = fieldName; Caption = caption; }

        public string FieldName { get; set; } = string.Empty;
        public bool ReadOnly { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewDataColumnSettings Settings { get; } = new GridViewDataColumnSettings();
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public EditPropertiesBase PropertiesEdit { get; } = new EditPropertiesBase();
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridColumnEditFormSettings EditFormSettings { get; } = new GridColumnEditFormSettings();
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridViewDataItemTemplateContainer))]
        public ITemplate DataItemTemplate { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridViewEditItemTemplateContainer))]
        public ITemplate EditItemTemplate { get; set; }
    }

    public class GridViewCommandColumnCustomButton
    {
        public string ID { get; set; }
        public string Text { get; set; }
    }

    [ParseChildren(true)]
    public class GridViewCommandColumn : GridViewColumn
    {
        public bool ShowEditButton { get; set; }
        public bool ShowDeleteButton { get; set; }
        public bool ShowNewButtonInHeader { get; set; }
        public bool ShowSelectCheckbox { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<GridViewCommandColumnCustomButton> CustomButtons { get; } = new List<GridViewCommandColumnCustomButton>();
    }

    public class GridViewColumnCollection : List<GridViewColumn>
    {
        public GridViewColumn this[string name] =>
            this.FirstOrDefault(c => (c as GridViewDataColumn)?.FieldName == name) ?? this.FirstOrDefault(c => c.Name == name || c.Caption == name);
    }

    public class GridViewDataColumnCollection : List<GridViewDataColumn>
    {
        public GridViewDataColumn this[string fieldName] => this.FirstOrDefault(c => c.FieldName == fieldName);
    }

    public class ASPxGridViewPagerSettings
    {
        public int PageSize { get; set; } = 10;
        public bool Visible { get; set; } = true;
    }

    public class ASPxGridViewSettings
    {
        /// <summary>
        /// This stub never reads either flag, so no filter row or group panel is drawn, unlike the
        /// library, which shows them when they are set.
        /// </summary>
        public bool ShowFilterRow { get; set; }
        public bool ShowGroupPanel { get; set; }
    }

    public class ASPxGridViewSearchPanelSettings
    {
        /// <summary>
        /// This stub ignores this setting and renders no search panel, while the library shows one
        /// when Visible is true.
        /// </summary>
        public bool Visible { get; set; }
    }

    public class ASPxGridViewTextSettings
    {
        public string Title { get; set; }
        public string ConfirmDelete { get; set; }
        public string PopupEditFormCaption { get; set; }
    }

    public class GridViewCommandButtonSettings
    {
        public GridViewCommandButtonSettings(string text) { Text = text; }
        public string Text { get; set; }
        public GridCommandButtonRenderMode RenderMode { get; set; }
    }

    public class ASPxGridViewCommandButtonSettings
    {
        [PersistenceMode(PersistenceMode.InnerProperty)] public GridViewCommandButtonSettings EditButton { get; } = new GridViewCommandButtonSettings("Edit");
        [PersistenceMode(PersistenceMode.InnerProperty)] public GridViewCommandButtonSettings CancelButton { get; } = new GridViewCommandButtonSettings("Cancel");
        [PersistenceMode(PersistenceMode.InnerProperty)] public GridViewCommandButtonSettings UpdateButton { get; } = new GridViewCommandButtonSettings("Update");
        [PersistenceMode(PersistenceMode.InnerProperty)] public GridViewCommandButtonSettings DeleteButton { get; } = new GridViewCommandButtonSettings("Delete");
        [PersistenceMode(PersistenceMode.InnerProperty)] public GridViewCommandButtonSettings NewButton { get; } = new GridViewCommandButtonSettings("New");
    }

    // Selected rows by visible index; kept in the grid's view state.
    public class GridViewSelection
    {
        /// <summary>
        /// This stub keeps the selection by visible index, so a selected row stays tied to its
        /// position when the data changes, while the library tracks selected rows by their
        /// KeyFieldName values.
        /// </summary>
        internal readonly SortedSet<int> Indices = new SortedSet<int>();
        public int Count => Indices.Count;
        public void UnselectAll() => Indices.Clear();
        public void SelectRow(int visibleIndex) => Indices.Add(visibleIndex);
        public bool IsRowSelected(int visibleIndex) => Indices.Contains(visibleIndex);
    }

    public class GridViewDataItemTemplateContainer : Control, INamingContainer, IDataItemContainer
    {
        public GridViewDataItemTemplateContainer(ASPxGridView grid, GridViewDataColumn column, int visibleIndex, object dataItem)
        {
            Grid = grid; Column = column; VisibleIndex = visibleIndex; DataItem = dataItem;
        }

        public ASPxGridView Grid { get; }
        public GridViewDataColumn Column { get; }
        public int VisibleIndex { get; }
        public object DataItem { get; }
        public string Text => Column.PropertiesEdit.Format(ASPxDataWebControl.GetValue(DataItem, Column.FieldName));
        public int DataItemIndex => VisibleIndex;
        public int DisplayIndex => VisibleIndex;
    }

    public class GridViewEditItemTemplateContainer : GridViewDataItemTemplateContainer
    {
        public GridViewEditItemTemplateContainer(ASPxGridView grid, GridViewDataColumn column, int visibleIndex, object dataItem)
            : base(grid, column, visibleIndex, dataItem) { }
    }

    public class ASPxGridViewColumnDisplayTextEventArgs : EventArgs
    {
        public ASPxGridViewColumnDisplayTextEventArgs(GridViewDataColumn column, int visibleIndex, object value)
        {
            Column = column; VisibleIndex = visibleIndex; Value = value; DisplayText = column.PropertiesEdit.Format(value);
        }
        public GridViewDataColumn Column { get; }
        public int VisibleIndex { get; }
        public object Value { get; }
        public string DisplayText { get; set; }
    }

    public class ASPxGridViewCustomCallbackEventArgs : EventArgs
    {
        public ASPxGridViewCustomCallbackEventArgs(string parameters) { Parameters = parameters; }
        public string Parameters { get; }
    }

    public class ASPxGridViewCustomButtonEventArgs : EventArgs
    {
        public string ButtonID { get; internal set; }
        public int VisibleIndex { get; internal set; }
        public string Text { get; set; }
        public DefaultBoolean Visible { get; set; } = DefaultBoolean.Default;
    }

    public class ASPxGridViewCustomButtonCallbackEventArgs : EventArgs
    {
        public ASPxGridViewCustomButtonCallbackEventArgs(string buttonID, int visibleIndex) { ButtonID = buttonID; VisibleIndex = visibleIndex; }
        public string ButtonID { get; }
        public int VisibleIndex { get; }
    }

    public class ASPxGridViewCommandButtonEventArgs : EventArgs
    {
        public ColumnCommandButtonType ButtonType { get; internal set; }
        public int VisibleIndex { get; internal set; }
        public string Text { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class ASPxGridViewTableDataCellEventArgs : EventArgs
    {
        public GridViewDataColumn DataColumn { get; internal set; }
        public int VisibleIndex { get; internal set; }
        public TableCell Cell { get; internal set; }
        public object CellValue { get; internal set; }
    }

    public class ASPxGridViewTableRowEventArgs : EventArgs
    {
        public int VisibleIndex { get; internal set; }
        public TableRow Row { get; internal set; }
    }

    public delegate void ASPxGridViewColumnDisplayTextEventHandler(object sender, ASPxGridViewColumnDisplayTextEventArgs e);
    public delegate void ASPxGridViewCustomCallbackEventHandler(object sender, ASPxGridViewCustomCallbackEventArgs e);
    public delegate void ASPxGridViewCustomButtonEventHandler(object sender, ASPxGridViewCustomButtonEventArgs e);
    public delegate void ASPxGridViewCustomButtonCallbackEventHandler(object sender, ASPxGridViewCustomButtonCallbackEventArgs e);
    public delegate void ASPxGridViewCommandButtonEventHandler(object sender, ASPxGridViewCommandButtonEventArgs e);
    public delegate void ASPxGridViewTableDataCellEventHandler(object sender, ASPxGridViewTableDataCellEventArgs e);
    public delegate void ASPxGridViewTableRowEventHandler(object sender, ASPxGridViewTableRowEventArgs e);

    [ParseChildren(true)]
    public class ASPxGridView : ASPxDataWebControl, IPostBackDataHandler
    {
        private GridView inner;
        private Control editForm;

        public string KeyFieldName { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewColumnCollection Columns { get; } = new GridViewColumnCollection();

        public GridViewDataColumnCollection DataColumns
        {
            get { var c = new GridViewDataColumnCollection(); c.AddRange(Columns.OfType<GridViewDataColumn>()); return c; }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)] public ASPxGridViewSettings Settings { get; } = new ASPxGridViewSettings();
        [PersistenceMode(PersistenceMode.InnerProperty)] public ASPxGridViewPagerSettings SettingsPager { get; } = new ASPxGridViewPagerSettings();
        [PersistenceMode(PersistenceMode.InnerProperty)] public ASPxGridViewSearchPanelSettings SettingsSearchPanel { get; } = new ASPxGridViewSearchPanelSettings();
        [PersistenceMode(PersistenceMode.InnerProperty)] public ASPxGridViewTextSettings SettingsText { get; } = new ASPxGridViewTextSettings();
        [PersistenceMode(PersistenceMode.InnerProperty)] public ASPxGridViewCommandButtonSettings SettingsCommandButton { get; } = new ASPxGridViewCommandButtonSettings();
        public GridViewSelection Selection { get; } = new GridViewSelection();

        public int PageIndex
        {
            get => (int?)ViewState["pi"] ?? 0;
            set { ViewState["pi"] = value; RequiresRebind = true; }
        }

        private int EditingIndex { get => (int?)ViewState["ei"] ?? -1; set => ViewState["ei"] = value; }
        private bool IsNewRowEditing { get => (bool?)ViewState["new"] ?? false; set => ViewState["new"] = value; }
        private int PageSize => SettingsPager.PageSize > 0 ? SettingsPager.PageSize : int.MaxValue;
        private int PageStart => Math.Min(PageIndex, Math.Max(0, (VisibleRowCount - 1) / PageSize)) * PageSize;

        public int VisibleRowCount => DataItems.Count;
        public int PageCount => (VisibleRowCount + PageSize - 1) / PageSize;

        public event ASPxGridViewColumnDisplayTextEventHandler CustomColumnDisplayText;
        public event ASPxGridViewCustomCallbackEventHandler CustomCallback;
        public event ASPxGridViewCustomButtonEventHandler CustomButtonInitialize;
        public event ASPxGridViewCustomButtonCallbackEventHandler CustomButtonCallback;
        public event ASPxGridViewCommandButtonEventHandler CommandButtonInitialize;
        public event ASPxGridViewTableDataCellEventHandler HtmlDataCellPrepared;
        public event ASPxGridViewTableRowEventHandler HtmlRowCreated;
        public event ASPxDataUpdatingEventHandler RowUpdating;
        public event ASPxDataInsertingEventHandler RowInserting;
        public event ASPxDataDeletingEventHandler RowDeleting;
        public event ASPxDataInitNewRowEventHandler InitNewRow;
        public event ASPxStartRowEditingEventHandler StartRowEditing;

        internal string DisplayText(GridViewDataColumn column, int visibleIndex, object value)
        {
            var e = new ASPxGridViewColumnDisplayTextEventArgs(column, visibleIndex, value);
            CustomColumnDisplayText?.Invoke(this, e);
            return e.DisplayText;
        }

        public object GetRowValues(int visibleIndex, params string[] fieldNames) => GetValues(visibleIndex, fieldNames);

        public object GetRowValuesByKeyValue(object keyValue, params string[] fieldNames) =>
            GetValues(DataItems.FindIndex(r => Convert.ToString(GetValue(r, KeyFieldName)) == Convert.ToString(keyValue)), fieldNames);

        public List<object> GetSelectedFieldValues(params string[] fieldNames) =>
            Selection.Indices.Where(i => i < VisibleRowCount).Select(i => GetValues(i, fieldNames)).ToList();

        public void CancelEdit()
        {
            EditingIndex = -1;
            IsNewRowEditing = false;
            RequiresRebind = true;
        }

        public Control FindEditRowCellTemplateControl(GridViewDataColumn column, string id) =>
            editForm?.FindControl("ef" + Columns.IndexOf(column))?.FindControl(id);

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page?.RegisterRequiresPostBack(this);
        }

        protected override IEnumerable<string> CachedFields =>
            DataColumns.Select(c => c.FieldName).Concat((KeyFieldName ?? string.Empty).Split(';')).Where(f => !string.IsNullOrEmpty(f));

        // The selection, and the column captions, page size and title set in code, are kept across postbacks.
        protected override object SaveViewState() => new Triplet(base.SaveViewState(), Selection.Indices.ToArray(),
            new object[] { Columns.Select(c => (object)c.Caption).ToArray(), SettingsPager.PageSize, SettingsText.Title });

        protected override void LoadViewState(object savedState)
        {
            var t = (Triplet)savedState;
            base.LoadViewState(t.First);
            Selection.Indices.UnionWith((int[])t.Second);
            var kept = (object[])t.Third;
            var captions = (object[])kept[0];
            for (int i = 0; i < captions.Length && i < Columns.Count; i++) Columns[i].Caption = (string)captions[i];
            SettingsPager.PageSize = (int)kept[1];
            SettingsText.Title = (string)kept[2];
        }

        // The check boxes of the shown page replace the selection of that page.
        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            if (ViewState["sel"] is Pair shown)
            {
                Selection.Indices.RemoveWhere(i => i >= (int)shown.First && i < (int)shown.First + (int)shown.Second);
                foreach (string v in postCollection.GetValues(UniqueID + "$sel") ?? new string[0])
                    if (int.TryParse(v, out int i)) Selection.Indices.Add(i);
            }
            return false;
        }

        public void RaisePostDataChangedEvent() { }

        protected override void CreateContent()
        {
            int start = PageStart;
            inner = new GridView { ID = "g", AutoGenerateColumns = false, EnableViewState = false, ShowHeaderWhenEmpty = true };
            // This stub shows the title whenever it is set, while the library shows it only when
            // Settings.ShowTitlePanel is also true.
            if (!string.IsNullOrEmpty(SettingsText.Title)) inner.Caption = HttpUtility.HtmlEncode(SettingsText.Title);
            foreach (var col in Columns.Where(c => c.Visible)) inner.Columns.Add(new Field(this, col, start));
            inner.RowCreated += (s, e) =>
            {
                // In this stub only data rows raise HtmlRowCreated, and the arguments carry no row
                // type, while the library raises it for every row it creates, with a RowType to
                // tell the rows apart.
                if (e.Row.RowType == DataControlRowType.DataRow)
                    HtmlRowCreated?.Invoke(this, new ASPxGridViewTableRowEventArgs { VisibleIndex = start + e.Row.RowIndex, Row = e.Row });
            };
            Controls.Add(inner);
            inner.DataSource = DataItems.Skip(start).Take(PageSize).ToList();
            inner.DataBind();
            bool showSelection = Columns.OfType<GridViewCommandColumn>().Any(c => c.Visible && c.ShowSelectCheckbox);
            ViewState["sel"] = showSelection ? new Pair(start, inner.Rows.Count) : null;
            if (SettingsPager.Visible && PageCount > 1)
            {
                var pager = new Panel { ID = "p" };
                for (int p = 0; p < PageCount; p++)
                {
                    if (p * PageSize == start) pager.Controls.Add(new LiteralControl("<b>" + (p + 1) + "</b> "));
                    else pager.Controls.Add(new HyperLink { Text = (p + 1).ToString(), NavigateUrl = PostBackHref("Page|" + p) });
                    pager.Controls.Add(new LiteralControl(" "));
                }
                Controls.Add(pager);
            }
            editForm = null;
            // This stub adds the edit form after the grid and the pager, while the library's
            // default editing mode shows it in place of the edited row.
            if (EditingIndex >= 0 || IsNewRowEditing) CreateEditForm();
        }

        // A plain form below the grid: a caption and a text box (or the edit-item template) per data column, then Update / Cancel.
        private void CreateEditForm()
        {
            object item = IsNewRowEditing ? null : (EditingIndex < DataItems.Count ? DataItems[EditingIndex] : null);
            var form = new Panel { ID = "ef" };
            editForm = form;
            Controls.Add(form);
            if (!string.IsNullOrEmpty(SettingsText.PopupEditFormCaption))
                form.Controls.Add(new LiteralControl("<div>" + HttpUtility.HtmlEncode(SettingsText.PopupEditFormCaption) + "</div>"));
            var table = new Table();
            form.Controls.Add(table);
            foreach (var col in Columns.OfType<GridViewDataColumn>())
            {
                bool shown = col.EditFormSettings.Visible == DefaultBoolean.True
                             || (col.EditFormSettings.Visible == DefaultBoolean.Default && col.Visible && !col.ReadOnly);
                if (!shown) continue;
                var row = new TableRow();
                table.Rows.Add(row);
                row.Cells.Add(new TableCell { Text = HttpUtility.HtmlEncode(col.Caption ?? col.FieldName) });
                var cell = new TableCell();
                row.Cells.Add(cell);
                var container = new GridViewEditItemTemplateContainer(this, col, IsNewRowEditing ? -1 : EditingIndex, item) { ID = "ef" + Columns.IndexOf(col) };
                cell.Controls.Add(container);
                if (col.EditItemTemplate != null) col.EditItemTemplate.InstantiateIn(container);
                else container.Controls.Add(new TextBox { ID = "tb", Text = Convert.ToString(GetValue(item, col.FieldName)) });
                container.DataBind();
            }
            form.Controls.Add(CommandButton(SettingsCommandButton.UpdateButton, "Update", null));
            form.Controls.Add(new LiteralControl(" "));
            form.Controls.Add(CommandButton(SettingsCommandButton.CancelButton, "Cancel", null));
        }

        private Control CommandButton(GridViewCommandButtonSettings settings, string argument, string confirm)
        {
            string href = PostBackHref(argument);
            if (settings?.RenderMode == GridCommandButtonRenderMode.Button)
                return new LiteralControl("<input type=\"button\" value=\"" + HttpUtility.HtmlAttributeEncode(settings.Text) + "\" onclick=\""
                    + HttpUtility.HtmlAttributeEncode((confirm == null ? "" : "if (!confirm('" + HttpUtility.JavaScriptStringEncode(confirm) + "')) return; ") + href.Substring("javascript:".Length)) + "\" />");
            // In this stub the Default, Link and Image modes all render a text link, while the
            // library shows an image in Image mode.
            var link = new HyperLink { Text = HttpUtility.HtmlEncode(settings?.Text), NavigateUrl = href };
            if (confirm != null) link.Attributes["onclick"] = "return confirm('" + HttpUtility.JavaScriptStringEncode(confirm) + "');";
            return link;
        }

        private bool CommandButtonVisible(ColumnCommandButtonType type, int visibleIndex, ref string text)
        {
            var e = new ASPxGridViewCommandButtonEventArgs { ButtonType = type, VisibleIndex = visibleIndex, Text = text };
            CommandButtonInitialize?.Invoke(this, e);
            text = e.Text;
            return e.Visible;
        }

        private bool CustomButtonVisible(GridViewCommandColumnCustomButton button, int visibleIndex, out string text)
        {
            var e = new ASPxGridViewCustomButtonEventArgs { ButtonID = button.ID, VisibleIndex = visibleIndex, Text = button.Text };
            CustomButtonInitialize?.Invoke(this, e);
            text = e.Text;
            return e.Visible != DefaultBoolean.False;
        }

        private OrderedDictionary KeysOf(int visibleIndex)
        {
            var keys = new OrderedDictionary();
            foreach (string k in (KeyFieldName ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                keys[k] = GetRowValues(visibleIndex, k);
            return keys;
        }

        private OrderedDictionary ValuesOf(int visibleIndex)
        {
            var values = new OrderedDictionary();
            foreach (var col in Columns.OfType<GridViewDataColumn>().Where(c => !string.IsNullOrEmpty(c.FieldName)))
                values[col.FieldName] = GetRowValues(visibleIndex, col.FieldName);
            return values;
        }

        protected override void HandlePostBack(string command, string argument)
        {
            int.TryParse(argument.Split('|').Last(), out int index);
            string text = null;
            switch (command)
            {
                case "Page":
                    PageIndex = index;
                    break;
                case "CB":
                    CustomCallback?.Invoke(this, new ASPxGridViewCustomCallbackEventArgs(argument));
                    RequiresRebind = true;
                    break;
                case "Custom":
                    string id = argument.Split('|')[0];
                    var button = Columns.OfType<GridViewCommandColumn>().SelectMany(c => c.CustomButtons).FirstOrDefault(b => b.ID == id);
                    if (button != null && CustomButtonVisible(button, index, out text))
                        CustomButtonCallback?.Invoke(this, new ASPxGridViewCustomButtonCallbackEventArgs(id, index));
                    RequiresRebind = true;
                    break;
                case "Edit":
                    if (!CommandButtonVisible(ColumnCommandButtonType.Edit, index, ref text)) break;
                    var start = new ASPxStartRowEditingEventArgs(KeysOf(index));
                    StartRowEditing?.Invoke(this, start);
                    if (!start.Cancel) { EditingIndex = index; IsNewRowEditing = false; }
                    RequiresRebind = true;
                    break;
                case "New":
                    if (!CommandButtonVisible(ColumnCommandButtonType.New, -1, ref text)) break;
                    // This stub does not use the values an InitNewRow handler puts into NewValues:
                    // the new-row form is built from a null item, so its text boxes start empty.
                    // The library fills the new row's editors from NewValues.
                    var init = new ASPxDataInitNewRowEventArgs();
                    InitNewRow?.Invoke(this, init);
                    EditingIndex = -1;
                    IsNewRowEditing = true;
                    RequiresRebind = true;
                    break;
                case "Cancel":
                    CancelEdit();
                    break;
                case "Delete":
                    if (!CommandButtonVisible(ColumnCommandButtonType.Delete, index, ref text)) break;
                    var del = new ASPxDataDeletingEventArgs(KeysOf(index), ValuesOf(index));
                    RowDeleting?.Invoke(this, del);
                    if (!del.Cancel) FindDataSource()?.GetView(string.Empty).Delete(del.Keys, del.Values, (n, ex) => ex == null);
                    RequiresRebind = true;
                    break;
                case "Update":
                    SaveEditForm();
                    break;
            }
        }

        private void SaveEditForm()
        {
            var newValues = new OrderedDictionary();
            foreach (var col in Columns.OfType<GridViewDataColumn>())
                if (FindEditRowCellTemplateControl(col, "tb") is TextBox tb && !string.IsNullOrEmpty(col.FieldName)) newValues[col.FieldName] = tb.Text;
            var view = FindDataSource()?.GetView(string.Empty);
            bool cancel;
            if (IsNewRowEditing)
            {
                var e = new ASPxDataInsertingEventArgs(newValues);
                RowInserting?.Invoke(this, e);
                cancel = e.Cancel;
                if (!cancel) view?.Insert(newValues, (n, ex) => ex == null);
            }
            else
            {
                int index = EditingIndex;
                var e = new ASPxDataUpdatingEventArgs(KeysOf(index), ValuesOf(index), newValues);
                RowUpdating?.Invoke(this, e);
                cancel = e.Cancel;
                if (!cancel) view?.Update(e.Keys, newValues, e.OldValues, (n, ex) => ex == null);
            }
            if (!cancel) CancelEdit();
            RequiresRebind = true;
        }

        // Captions set after DataBind still reach the header, as they do in DevExpress.
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (inner?.HeaderRow == null) return;
            var shown = Columns.Where(c => c.Visible).ToList();
            for (int i = 0; i < shown.Count && i < inner.HeaderRow.Cells.Count; i++)
                if (inner.HeaderRow.Cells[i].Controls.Count == 0)
                    inner.HeaderRow.Cells[i].Text = HttpUtility.HtmlEncode(shown[i].Caption ?? (shown[i] as GridViewDataColumn)?.FieldName);
        }

        // One GridView field per visible column: data cells show the display text or the data-item template,
        // command cells the selection box and the Edit / Delete / custom buttons (New in the header).
        private class Field : DataControlField
        {
            private readonly ASPxGridView grid;
            private readonly GridViewColumn column;
            private readonly int start;

            public Field(ASPxGridView grid, GridViewColumn column, int start)
            {
                this.grid = grid; this.column = column; this.start = start;
                HeaderText = HttpUtility.HtmlEncode(column.Caption ?? (column as GridViewDataColumn)?.FieldName);
                if (column.CellStyle.Wrap == DefaultBoolean.False) ItemStyle.Wrap = false;
            }

            protected override DataControlField CreateField() => new Field(grid, column, start);

            public override void InitializeCell(DataControlFieldCell cell, DataControlCellType cellType, DataControlRowState rowState, int rowIndex)
            {
                base.InitializeCell(cell, cellType, rowState, rowIndex);
                var command = column as GridViewCommandColumn;
                if (cellType == DataControlCellType.Header && command != null && command.ShowNewButtonInHeader)
                {
                    string text = grid.SettingsCommandButton.NewButton.Text;
                    if (grid.CommandButtonVisible(ColumnCommandButtonType.New, -1, ref text))
                        cell.Controls.Add(grid.CommandButton(new GridViewCommandButtonSettings(text) { RenderMode = grid.SettingsCommandButton.NewButton.RenderMode }, "New", null));
                }
                if (cellType != DataControlCellType.DataCell) return;
                int index = start + rowIndex;
                if (command != null) InitializeCommandCell(cell, command, index);
                else if (column is GridViewDataColumn data) InitializeDataCell(cell, data, index);
            }

            private void InitializeDataCell(DataControlFieldCell cell, GridViewDataColumn data, int index)
            {
                object item = grid.DataItems[index];
                object value = GetValue(item, data.FieldName);
                if (data.DataItemTemplate != null)
                {
                    var container = new GridViewDataItemTemplateContainer(grid, data, index, item) { ID = "c" + grid.Columns.IndexOf(data) };
                    data.DataItemTemplate.InstantiateIn(container);
                    cell.Controls.Add(container);
                }
                else
                {
                    cell.Text = HttpUtility.HtmlEncode(grid.DisplayText(data, index, value));
                }
                grid.HtmlDataCellPrepared?.Invoke(grid, new ASPxGridViewTableDataCellEventArgs { DataColumn = data, VisibleIndex = index, Cell = cell, CellValue = value });
            }

            private void InitializeCommandCell(DataControlFieldCell cell, GridViewCommandColumn command, int index)
            {
                var s = grid.SettingsCommandButton;
                if (command.ShowSelectCheckbox)
                    cell.Controls.Add(new LiteralControl("<input type=\"checkbox\" name=\"" + grid.UniqueID + "$sel\" value=\"" + index + "\""
                        + (grid.Selection.IsRowSelected(index) ? " checked=\"checked\"" : "") + " /> "));
                string text = s.EditButton.Text;
                if (command.ShowEditButton && grid.CommandButtonVisible(ColumnCommandButtonType.Edit, index, ref text))
                    Add(cell, grid.CommandButton(new GridViewCommandButtonSettings(text) { RenderMode = s.EditButton.RenderMode }, "Edit|" + index, null));
                text = s.DeleteButton.Text;
                // This stub shows the ConfirmDelete text whenever it is set, while the library
                // asks for confirmation only when SettingsBehavior.ConfirmDelete is also true.
                if (command.ShowDeleteButton && grid.CommandButtonVisible(ColumnCommandButtonType.Delete, index, ref text))
                    Add(cell, grid.CommandButton(new GridViewCommandButtonSettings(text) { RenderMode = s.DeleteButton.RenderMode }, "Delete|" + index, grid.SettingsText.ConfirmDelete));
                foreach (var b in command.CustomButtons)
                    if (grid.CustomButtonVisible(b, index, out text))
                        Add(cell, grid.CommandButton(new GridViewCommandButtonSettings(text), "Custom|" + b.ID + "|" + index, null));
            }

            private static void Add(TableCell cell, Control c)
            {
                cell.Controls.Add(c);
                cell.Controls.Add(new LiteralControl(" "));
            }
        }
    }
}

namespace DevExpress.Web.Data
{
    public class ASPxDataUpdatingEventArgs : CancelEventArgs
    {
        public ASPxDataUpdatingEventArgs(OrderedDictionary keys, OrderedDictionary oldValues, OrderedDictionary newValues)
        {
            Keys = keys; OldValues = oldValues; NewValues = newValues;
        }
        public OrderedDictionary Keys { get; }
        public OrderedDictionary OldValues { get; }
        public OrderedDictionary NewValues { get; }
    }

    public class ASPxDataInsertingEventArgs : CancelEventArgs
    {
        public ASPxDataInsertingEventArgs(OrderedDictionary newValues) { NewValues = newValues; }
        public OrderedDictionary NewValues { get; }
    }

    public class ASPxDataDeletingEventArgs : CancelEventArgs
    {
        public ASPxDataDeletingEventArgs(OrderedDictionary keys, OrderedDictionary values) { Keys = keys; Values = values; }
        public OrderedDictionary Keys { get; }
        public OrderedDictionary Values { get; }
    }

    public class ASPxDataInitNewRowEventArgs : EventArgs
    {
        public OrderedDictionary NewValues { get; } = new OrderedDictionary();
    }

    public class ASPxStartRowEditingEventArgs : CancelEventArgs
    {
        public ASPxStartRowEditingEventArgs(OrderedDictionary editingKeyValue) { EditingKeyValue = editingKeyValue; }
        public OrderedDictionary EditingKeyValue { get; }
    }

    public delegate void ASPxDataUpdatingEventHandler(object sender, ASPxDataUpdatingEventArgs e);
    public delegate void ASPxDataInsertingEventHandler(object sender, ASPxDataInsertingEventArgs e);
    public delegate void ASPxDataDeletingEventHandler(object sender, ASPxDataDeletingEventArgs e);
    public delegate void ASPxDataInitNewRowEventHandler(object sender, ASPxDataInitNewRowEventArgs e);
    public delegate void ASPxStartRowEditingEventHandler(object sender, ASPxStartRowEditingEventArgs e);
}
