// Written for this build from its callers (DeactivateModule and Lookup use the DropDownMultiBox user control but the
// first commit does not hold it): a table of rows with label, text box, image or check box cells (ddmbColumn types);
// typed values post back into the rows, which the view state keeps.
using System.Collections;
using System.Text;
using System.Web;
using System.Web.UI;
using MelriRa;

public class DropDownMultiBox : UserControl
{
    private readonly ArrayList columns = new ArrayList();
    private readonly ArrayList rows = new ArrayList();
    private string html = string.Empty;

    public string HeaderText { get; set; }
    public string HeaderStyle { get; set; }
    public string TableStyle { get; set; }
    public string RowStyle { get; set; }
    public string AlternateRowStyle { get; set; }

    public ArrayList Rows
    {
        get { return rows; }
    }

    public void Clear()
    {
        columns.Clear();
        rows.Clear();
        html = string.Empty;
    }

    public void AddColumn(ddmbColumn column)
    {
        columns.Add(column);
    }

    public void AddColumn(string name, string width, int type, string style, string taginfo)
    {
        columns.Add(new ddmbColumn(name, width, type, style, taginfo));
    }

    public void AddRow(ddmbRow row)
    {
        rows.Add(row);
    }

    public void AddRow(string[] values)
    {
        rows.Add(new ddmbRow(values));
    }

    private string CellName(int row, int col)
    {
        return UniqueID + "$r" + row + "c" + col;
    }

    /// <summary>
    /// Takes the posted values of the text box and check box cells into the rows and builds the table.
    /// </summary>
    public void GenerateMultiBox()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("<table id=\"" + ClientID + "\" style=\"" + HttpUtility.HtmlAttributeEncode(TableStyle) + "\">");
        if (!string.IsNullOrEmpty(HeaderText))
        {
            sb.Append("<tr><th colspan=\"" + columns.Count + "\" style=\"" + HttpUtility.HtmlAttributeEncode(HeaderStyle) + "\">" + HttpUtility.HtmlEncode(HeaderText) + "</th></tr>");
        }
        for (int r = 0; r < rows.Count; r++)
        {
            ddmbRow row = (ddmbRow)rows[r];
            sb.Append("<tr style=\"" + HttpUtility.HtmlAttributeEncode(r % 2 == 0 ? RowStyle : AlternateRowStyle) + "\">");
            for (int c = 0; c < columns.Count && c < row.Values.Length; c++)
            {
                ddmbColumn col = (ddmbColumn)columns[c];
                ddmbValue v = row.Values[c];
                if (Page.IsPostBack && (col.Type == ddmbColumn.Type_TextBox || col.Type == ddmbColumn.Type_CheckBox))
                {
                    string posted = Request.Form[CellName(r, c)];
                    v.Value = col.Type == ddmbColumn.Type_CheckBox ? (posted != null ? "1" : "0") : (posted ?? v.Value);
                }
                sb.Append("<td style=\"width:" + HttpUtility.HtmlAttributeEncode(col.HtmlWidth) + "\">");
                string value = HttpUtility.HtmlAttributeEncode(v.Value);
                switch (col.Type)
                {
                    case ddmbColumn.Type_TextBox:
                        sb.Append("<input type=\"text\" name=\"" + CellName(r, c) + "\" value=\"" + value + "\" style=\"" + HttpUtility.HtmlAttributeEncode(col.Style) + "\" " + col.TagInfo + " />");
                        break;
                    case ddmbColumn.Type_Image:
                        sb.Append("<img src=\"" + value + "\" alt=\"\" />");
                        break;
                    case ddmbColumn.Type_CheckBox:
                        sb.Append("<input type=\"checkbox\" name=\"" + CellName(r, c) + "\"" + (v.Value == "1" ? " checked=\"checked\"" : "") + " />");
                        break;
                    default:
                        sb.Append(HttpUtility.HtmlEncode(v.Value));
                        break;
                }
                sb.Append("</td>");
            }
            sb.Append("</tr>");
        }
        sb.Append("</table>");
        html = sb.ToString();
    }

    // Columns and row values stay in the view state, so a postback finds the rows with the values typed into them
    // (Lookup's save reads them without building the box again).
    protected override object SaveViewState()
    {
        ArrayList cols = new ArrayList();
        foreach (ddmbColumn c in columns)
        {
            cols.Add(new Triplet(new Pair(c.Name, c.HtmlWidth), c.Type, new Pair(c.Style, c.TagInfo)));
        }
        ArrayList values = new ArrayList();
        foreach (ddmbRow r in rows)
        {
            values.Add(System.Array.ConvertAll(r.Values, v => v.Value));
        }
        return new Triplet(base.SaveViewState(), cols, values);
    }

    protected override void LoadViewState(object savedState)
    {
        Triplet state = (Triplet)savedState;
        base.LoadViewState(state.First);
        foreach (Triplet c in (ArrayList)state.Second)
        {
            AddColumn((string)((Pair)c.First).First, (string)((Pair)c.First).Second, (int)c.Second, (string)((Pair)c.Third).First, (string)((Pair)c.Third).Second);
        }
        foreach (string[] values in (ArrayList)state.Third)
        {
            AddRow(values);
        }
        GenerateMultiBox();
    }

    protected override void Render(HtmlTextWriter writer)
    {
        writer.Write(html);
    }
}
