/*
 * Renders a collapsible sidebar menu into the page, built from an LPWASMenuItems set. Initialize
 * must run before Page_Load, which calls Generate. Initialize stores the menu data and the enabled
 * flag, and decides visibility from the session key "ShowLPWASSidebar" unless the caller forces it
 * hidden. Generate builds a div holding two tables with three columns each. The first holds a
 * caption, one link row per item, and a thin separator row after each link. The second is a footer
 * with the user name and version. Generate then swaps this div in as the only content of the
 * control that LPWebFrontend.FindControl returns for this control's ID.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace MelriRa
{
    public class LPWASSidebar : System.Web.UI.UserControl
    {
        /// <summary>
        /// Menu data from Initialize. Generate reads its Header, Count, Get, Username and Version,
        /// so it must be set before Page_Load runs.
        /// </summary>
        LPWASMenuItems items;
        /// <summary>
        /// When true, the outer div gets class "menuhidden" instead of "menu".
        /// </summary>
        bool hidden;
        /// <summary>
        /// Copied onto the Enabled flag of every item link.
        /// </summary>
        bool enabled;

        /// <summary>
        /// Shorthand for links enabled, with visibility left to the session flag.
        /// </summary>
        public void Initialize(LPWASMenuItems items)
        {
            Initialize(items, true, false);
        }

        /// <summary>
        /// An isHidden of true always hides the sidebar. Otherwise the session string decides: only
        /// "false" hides it, and any other value shows it.
        /// </summary>
        public void Initialize(LPWASMenuItems items, bool isEnabled, bool isHidden)
        {
            this.items = items;
            this.enabled = isEnabled;

            if (!isHidden)
            {
                // The session value is compared as a string, so a stored "true", or anything else
                // that is not "false", leaves the sidebar shown.
                if (Session["ShowLPWASSidebar"] != null)
                {
                    hidden = Session["ShowLPWASSidebar"].ToString() == "false";
                }
                else
                {
                    //erstes mal, wird standardmäßig gezeigt!
                    Session.Add("ShowLPWASSidebar", "true");
                    hidden = false;
                }
                // Reads the stored flag again, so hidden always matches the session value,
                // including the "true" just added on a first visit.
                hidden = Session["ShowLPWASSidebar"].ToString() == "false";
            }
            else
            {
                // A forced hide leaves the session flag untouched, so a later call with isHidden
                // false falls back to the stored value.
                hidden = isHidden;
            }
        }

        /// <summary>
        /// Rebuilds the whole sidebar on each call, in this order. The first table gets a spacer
        /// row, the caption, a blank row, and a link row plus gray line for each item. The footer
        /// table gets the user and version rows. Finally an empty script element is added.
        /// </summary>
        public void Generate()
        {
            HtmlGenericControl container = new HtmlGenericControl("div");
            container.ID = "container";
            container.Attributes.Add("name", this.ID + "_container");
            if (hidden)
            {
                container.Attributes.Add("class", "menuhidden");
            }
            else
            {
                container.Attributes.Add("class", "menu");
            }

            // The browser name must equal "ie" or "opera" exactly, ignoring case. Other browsers
            // get no inline style on the container.
            if ((Request.Browser.Browser.ToLower() == "ie") || (Request.Browser.Browser.ToLower() == "opera"))
            {
                container.Attributes.Add("style", "left: 0px; height: 685px;");
            }
            else
            {
            }

            HtmlTable t = new HtmlTable();
            t.CellSpacing = 0;
            t.CellPadding = 0;
            t.ID = "TableSidebar";
            t.Attributes.Add("class", "Sidebar");

            // The first row sets the column widths: 15px gutters on both sides and a middle column
            // for the content.
            HtmlTableRow rowDistance = new HtmlTableRow();
            HtmlTableCell cellLeft = new HtmlTableCell("td");
            cellLeft.Width = "15px";
            rowDistance.Cells.Add(cellLeft);

            HtmlTableCell cellCenter = new HtmlTableCell("td");
            cellCenter.Width = "*%";
            rowDistance.Cells.Add(cellCenter);

            HtmlTableCell cellRight = new HtmlTableCell("td");
            cellRight.Width = "15px";
            rowDistance.Cells.Add(cellRight);


            //Caption
            HtmlTableRow rowCaption = new HtmlTableRow();
            // Content rows follow the same pattern: an empty gutter cell, the content cell, then
            // another empty gutter cell.
            rowCaption.Controls.Add(EmptyCell());
            Label lblCaption = new Label();
            lblCaption.ID = "lblCaption";
            lblCaption.Text = items.Header;
            lblCaption.CssClass = "SidebarCaption";
            lblCaption.Attributes.Add("name", this.ID + "_lblCaption");
            HtmlTableCell cellCaption = new HtmlTableCell("td");
            cellCaption.Controls.Add(lblCaption);
            rowCaption.Cells.Add(cellCaption);
            rowCaption.Cells.Add(EmptyCell());

            t.Rows.Add(rowDistance);
            // Added through Controls rather than Rows, yet still in call order. The 10px spacer
            // lands between the width row and the caption.
            t.Controls.Add(PlaceHolder());
            t.Rows.Add(rowCaption);

            t.Controls.Add(EmptyRow());

            // Each item adds two rows, so n items give 2n rows here. For example, three items give
            // six rows.
            for (int i = 0; i < items.Count; i++)
            {

                //Rows
                HtmlTableRow rowItem = new HtmlTableRow();
                LPWASMenuItem item = items.Get(i);
                HyperLink hlLink = new HyperLink();
                hlLink.Text = item.Text;
                if (item.Url.ToLower().StartsWith("http") || item.Url.ToLower().StartsWith("ftp"))
                {
                    hlLink.NavigateUrl = item.Url;
                }
                else
                {
                    hlLink.NavigateUrl = "../" + item.Url;
                }
                hlLink.CssClass = item.CssClass;
                hlLink.Target = item.Target;
                hlLink.Enabled = enabled;
                HtmlTableCell cellItem = new HtmlTableCell("td");
                cellItem.Controls.Add(hlLink);
                rowItem.Cells.Add(EmptyCell());
                rowItem.Cells.Add(cellItem);
                rowItem.Cells.Add(EmptyCell());

                t.Rows.Add(rowItem);

                t.Rows.Add(GrayRow());
            }

            t.Controls.Add(PlaceHolder());

            //Footer
            container.Controls.Add(t);

            // The footer div gets its own three-column table with the same width row, so its
            // columns line up with the menu above.
            HtmlGenericControl subcontainer = new HtmlGenericControl("div");

            t = new HtmlTable();
            t.CellPadding = 0;
            t.CellSpacing = 0;
            subcontainer.Attributes.Add("class", "SidebarFooter");

            rowDistance = new HtmlTableRow();
            cellLeft = new HtmlTableCell("td");
            cellLeft.Width = "15px";
            rowDistance.Cells.Add(cellLeft);

            cellCenter = new HtmlTableCell("td");
            cellCenter.Width = "*%";
            rowDistance.Cells.Add(cellCenter);

            cellRight = new HtmlTableCell("td");
            cellRight.Width = "15px";
            rowDistance.Cells.Add(cellRight);

            t.Rows.Add(rowDistance);
            t.Controls.Add(PlaceHolder());

            HtmlTableRow rowUser = new HtmlTableRow();
            rowUser.Cells.Add(EmptyCell());
            HtmlTableCell cellUser = new HtmlTableCell("td");
            cellUser.VAlign = "bottom";
            Label lblUser = new Label();
            lblUser.ID = "lblUsername";
            lblUser.Text = items.Username;
            lblUser.CssClass = "UserInfo";
            cellUser.Controls.Add(lblUser);
            rowUser.Cells.Add(cellUser);
            rowUser.Cells.Add(EmptyCell());
            t.Rows.Add(rowUser);

            HtmlTableRow rowVersion = new HtmlTableRow();
            rowVersion.Cells.Add(EmptyCell());
            HtmlTableCell cellVersion = new HtmlTableCell("td");
            Label lblVersion = new Label();
            lblVersion.ID = "lblVersion";
            lblVersion.Text = items.Version;
            lblVersion.CssClass = "Version";
            cellVersion.Controls.Add(lblVersion);
            rowVersion.Controls.Add(cellVersion);
            rowVersion.Cells.Add(EmptyCell());
            t.Rows.Add(rowVersion);

            subcontainer.Controls.Add(t);

            // Added after the table is placed in subcontainer. It still renders, as the trailing
            // spacer of the same table object.
            t.Controls.Add(PlaceHolder());


            container.Controls.Add(subcontainer);
            container.Controls.Add(FoldExpand());

            // Clears the found control before adding the new div, so repeated calls do not stack
            // copies of the sidebar.
            Control ctSidebar = LPWebFrontend.FindControl(this.Page, this.ID);
            ctSidebar.Controls.Clear();
            ctSidebar.Controls.Add(container);
        }

        /// <summary>
        /// Returns a script element with type and language attributes but no body.
        /// </summary>
        HtmlGenericControl FoldExpand()
        {
            HtmlGenericControl script = new HtmlGenericControl("script");
            script.Attributes.Add("language", "javascript");
            script.Attributes.Add("type", "text/javascript");
            return script;
        }

        /// <summary>
        /// A td holding a non-breaking space, so the cell is not empty when rendered.
        /// </summary>
        HtmlTableCell EmptyCell()
        {
            HtmlTableCell res = new HtmlTableCell("td");
            res.InnerHtml = "&nbsp;";
            return res;
        }

        /// <summary>
        /// A single td spanning all three columns with a fixed height of 10px.
        /// </summary>
        HtmlTableRow PlaceHolder()
        {
            HtmlTableRow res = new HtmlTableRow();
            HtmlTableCell cell = new HtmlTableCell("td");
            cell.ColSpan = 3;
            cell.Height = "10px";
            res.Controls.Add(cell);
            return res;
        }

        /// <summary>
        /// A single td spanning all three columns and holding a non-breaking space. Its height
        /// comes from the text line rather than a fixed value.
        /// </summary>
        HtmlTableRow EmptyRow()
        {
            HtmlTableRow res = new HtmlTableRow();
            HtmlTableCell cell = new HtmlTableCell("td");
            cell.ColSpan = 3;
            cell.InnerHtml = "&nbsp;";
            res.Controls.Add(cell);
            return res;
        }

        /// <summary>
        /// A 2px row whose outer cells have their &amp;nbsp; removed. Only the middle "GrayLine"
        /// cell draws the separator.
        /// </summary>
        HtmlTableRow GrayRow()
        {
            HtmlTableCell fen = new HtmlTableCell("td");
            fen.Attributes.Add("class", "GrayLine");

            HtmlTableRow res = new HtmlTableRow();
            res.Cells.Add(EmptyCell());
            res.Cells[0].InnerHtml = "";
            res.Cells.Add(fen);
            res.Cells.Add(EmptyCell());
            res.Cells[2].InnerHtml = "";
            res.Height = "2px";
            return res;
        }

        /// <summary>
        /// Builds on every load, so Initialize must already have been called by this point.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            Generate();
        }
    }
}
