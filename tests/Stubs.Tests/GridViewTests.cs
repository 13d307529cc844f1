/*
 * Builds an ASPxGridView over a three-row DataTable inside a minimal page and fake HTTP context.
 * The tests then exercise binding, paging, display text and the delete command through postback
 * event strings. With a page size of 2, page 0 shows Ids 1 and 2 and page 1 shows Id 3.
 */
using System.Data;
using System.IO;
using System.Web;
using System.Web.UI;
using DevExpress.Web;
using Xunit;

namespace Stubs.Tests
{
    public class GridViewTests
    {
        private class TestPage : Page
        {
            /// <summary>
            /// Left empty so the grid renders outside a server form, which the base check would
            /// otherwise reject.
            /// </summary>
            public override void VerifyRenderingInServerForm(Control control) { }
        }

        private static ASPxGridView NewGrid()
        {
            // Gives the runtime application paths and HttpContext.Current a request and response,
            // so the grid can run outside a hosted site.
            System.AppDomain.CurrentDomain.SetData(".appVPath", "/");
            System.AppDomain.CurrentDomain.SetData(".appPath", Path.GetTempPath());
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            var table = new DataTable();
            table.Columns.Add("Id", typeof(int));
            table.Columns.Add("Name", typeof(string));
            table.Rows.Add(1, "Alpha");
            // The null Name is stored as DBNull, which the first test's display-text handler turns
            // into "(none)".
            table.Rows.Add(2, null);
            table.Rows.Add(3, "Gamma");
            var grid = new ASPxGridView { ID = "grid", DataSource = table, KeyFieldName = "Id" };
            grid.Columns.Add(new GridViewDataColumn("Name", "Customer"));
            grid.SettingsPager.PageSize = 2;
            new TestPage().Controls.Add(grid);
            return grid;
        }

        private static string Render(Control c)
        {
            var sw = new StringWriter();
            c.RenderControl(new HtmlTextWriter(sw));
            return sw.ToString();
        }

        [Fact]
        public void BindsPagesAndAppliesDisplayText()
        {
            var grid = NewGrid();
            grid.CustomColumnDisplayText += (s, e) => { if (e.Value is System.DBNull) e.DisplayText = "(none)"; };
            grid.DataBind();

            string first = Render(grid);
            Assert.Equal(3, grid.VisibleRowCount);
            // Visible indexes count across pages: index 2 is Gamma although its page is not yet
            // shown.
            Assert.Equal("Gamma", grid.GetRowValues(2, "Name"));
            Assert.Contains("Customer", first);
            Assert.Contains("Alpha", first);
            Assert.Contains("(none)", first);
            Assert.DoesNotContain("Gamma", first);

            ((IPostBackEventHandler)grid).RaisePostBackEvent("Page|1");
            grid.DataBind();
            string second = Render(grid);
            Assert.Equal(1, grid.PageIndex);
            Assert.Contains("Gamma", second);
            Assert.DoesNotContain("Alpha", second);
        }

        [Fact]
        public void DeleteButtonPassesRowKeysToRowDeleting()
        {
            var grid = NewGrid();
            grid.Columns.Add(new GridViewCommandColumn { ShowDeleteButton = true });
            object key = null;
            // Cancelling stops the delete going further once the key is captured.
            grid.RowDeleting += (s, e) => { key = e.Keys["Id"]; e.Cancel = true; };
            grid.DataBind();

            ((IPostBackEventHandler)grid).RaisePostBackEvent("Delete|1");

            // "Delete|1" targets visible index 1, the second row, whose key is Id 2.
            Assert.Equal(2, key);
        }
    }
}
