// Stand-in for DevExpress ASPxGridViewExporter (not served): writes the grid's visible data columns as .xlsx through MiniExcel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using DevExpress.XtraPrinting;
using MiniExcelLibs;

namespace DevExpress.Web
{
    public class ASPxGridViewExporter : Control
    {
        public string GridViewID { get; set; }

        // The grid named by GridViewID anywhere on the page (e.g. inside the tabs of a page control), as DevExpress finds it.
        private ASPxGridView Grid => (NamingContainer?.FindControl(GridViewID) ?? FindIn(Page)) as ASPxGridView;

        private Control FindIn(Control parent)
        {
            if (parent == null) return null;
            foreach (Control c in parent.Controls)
            {
                if (c.ID == GridViewID && c is ASPxGridView) return c;
                Control found = FindIn(c);
                if (found != null) return found;
            }
            return null;
        }

        // Header row of captions, then one row per grid row: display text (after CustomColumnDisplayText) for text mode, else the value.
        public void WriteXlsx(Stream stream, XlsxExportOptionsEx options)
        {
            var grid = Grid;
            var columns = grid.Columns.OfType<GridViewDataColumn>().Where(c => c.Visible && !string.IsNullOrEmpty(c.FieldName)).ToList();
            var rows = new List<Dictionary<string, object>>();
            for (int i = 0; i < grid.VisibleRowCount; i++)
            {
                var row = new Dictionary<string, object>();
                foreach (var c in columns)
                {
                    string key = c.Caption ?? c.FieldName;
                    while (row.ContainsKey(key)) key += " ";
                    object value = grid.GetRowValues(i, c.FieldName);
                    row[key] = options?.TextExportMode == TextExportMode.Text ? grid.DisplayText(c, i, value) : (value is DBNull ? null : value);
                }
                rows.Add(row);
            }
            string sheet = string.IsNullOrEmpty(options?.SheetName) ? "Sheet1" : options.SheetName;
            if (rows.Count == 0) rows.Add(columns.ToDictionary(c => c.Caption ?? c.FieldName, c => (object)null));
            stream.SaveAs(rows, sheetName: sheet);
        }

        public void WriteXlsxToResponse(string fileName, bool saveAsFile, XlsxExportOptionsEx options)
        {
            var response = HttpContext.Current.Response;
            var ms = new MemoryStream();
            WriteXlsx(ms, options);
            response.Clear();
            response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            response.AddHeader("Content-Disposition", (saveAsFile ? "attachment" : "inline") + "; filename=\"" + fileName + ".xlsx\"");
            response.BinaryWrite(ms.ToArray());
            response.Flush();
            response.SuppressContent = true;
            response.End();
        }
    }
}
