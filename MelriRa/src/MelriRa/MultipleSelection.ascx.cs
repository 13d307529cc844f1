// Written for this build from its caller (FormMultipleSelection): the user control listing the rows of
// Session["MultipleSelection_Data"] as check boxes in MultiSelection, after one that checks or clears all of them;
// rows found in Session["MultipleSelection_CheckData"] for the settings' category start checked.
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace MelriRa
{
    /// <summary>
    /// Builds the check boxes again on every load, with ids cbAll, then cb0, cb1 and so on by row
    /// index.
    /// </summary>
    public class MultipleSelection : UserControl
    {
        protected Panel pnlSelection;

        public Panel MultiSelection
        {
            get { return pnlSelection; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            clMultipleSelection settings = Session["MultipleSelectionSettings"] as clMultipleSelection;
            DataTable data = Session["MultipleSelection_Data"] as DataTable;
            DataTable check = Session["MultipleSelection_CheckData"] as DataTable;
            // Nothing is added without settings or data. The check table is optional.
            if (settings == null || data == null)
            {
                return;
            }
            CheckBox all = new CheckBox { ID = "cbAll", Text = "All" };
            // The "All" box works only in the browser, through multipleSelectionSetAll; it has no
            // server handler.
            all.Attributes["onclick"] = "multipleSelectionSetAll(this.checked)";
            pnlSelection.Controls.Add(all);
            // On postback the boxes are recreated with the same ids, so the posted states map back
            // by row position as long as the row order is unchanged.
            for (int i = 0; i < data.Rows.Count; i++)
            {
                string value = data.Rows[i][settings.RequestedField].ToString();
                string text = value;
                foreach (DataColumn column in data.Columns)
                {
                    // The label is the requested value followed by " - " and each other non-empty
                    // column, in column order. For example, "A1" with Name "Alpha" and an empty
                    // Note gives "A1 - Alpha".
                    if (column.ColumnName != settings.RequestedField && data.Rows[i][column] != DBNull.Value && data.Rows[i][column].ToString() != "")
                    {
                        text += " - " + data.Rows[i][column];
                    }
                }
                CheckBox box = new CheckBox { ID = "cb" + i, Text = text, CssClass = "MultipleSelectionItem" };
                // Preselection happens only on the first load; on postback the posted check state
                // stays.
                if (!IsPostBack && check != null && check.Columns.Contains(settings.RequestedField))
                {
                    foreach (DataRow row in check.Rows)
                    {
                        // The category is ignored when CategoryField is empty or absent from the
                        // check table. A matching value alone then checks the box.
                        if (row[settings.RequestedField].ToString() == value
                            && (string.IsNullOrEmpty(settings.CategoryField) || !check.Columns.Contains(settings.CategoryField) || row[settings.CategoryField].ToString() == settings.Category))
                        {
                            box.Checked = true;
                        }
                    }
                }
                // The break comes before every box, including the first, which puts it below the
                // "All" box.
                pnlSelection.Controls.Add(new LiteralControl("<br />"));
                pnlSelection.Controls.Add(box);
            }
        }
    }
}
