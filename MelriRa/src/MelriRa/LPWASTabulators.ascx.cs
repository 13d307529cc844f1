/*
 * Renders the top tab bar and header links for a logged-in session. Page_Load takes the
 * LPWebFrontend object from the session key "LPWebFrontend" and calls Generate, then fills the
 * help link, the logout text and the user name. Generate builds tab tables styled by the scope
 * that Initialize set. It then clears divTabs and fills it with a list entry holding the Reports
 * link and a submenu. The submenu content is the ASMenu structure, serialized to JSON and embedded
 * inside a div with id "menuJson". Logout_Click empties and abandons the session before
 * redirecting to Login.aspx.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;


using System.Web.Script.Serialization;

using log4net;
using System.Reflection;


namespace MelriRa
{
    public class LPWASTabulators : System.Web.UI.UserControl
    {
        /// <summary>
        /// One static logger for the class, named after the declaring type.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Scope values 0–2 select which tab gets the active cell classes, the bottom-bar class
        /// and, on IE, the background image.
        /// </summary>
        public const int Scope_Report = 0;
        public const int Scope_ViewAndModify = 1;
        public const int Scope_Tools = 2;

        /// <summary>
        /// Defaults to 0, which is Scope_Report, if Initialize is never called.
        /// </summary>
        int scope;
        bool enabled;
        /// <summary>
        /// Assigned in Page_Load before Generate runs. Generate reads its Language and ReportsMenu,
        /// so Generate cannot run before this is set.
        /// </summary>
        LPWebFrontend lpwebfrontend;

        /// <summary>
        /// Filled by ASP.NET from the controls with these IDs in the control's markup.
        /// </summary>
        protected HtmlGenericControl divTabs;
        protected Label lblUsername;
        protected HtmlGenericControl tblTabs;
        protected HyperLink hlHelp;
        protected LinkButton lbLogout;
        protected HtmlGenericControl divTabBottom;

        /// <summary>
        /// Shorthand for Initialize(scope, true), which keeps the tab links enabled.
        /// </summary>
        public void Initialize(int scope)
        {
            Initialize(scope, true);
        }

        public void Initialize(int scope, bool enabled)
        {
            this.scope = scope;
            this.enabled = enabled;

        }

        /// <summary>
        /// isIE only controls whether tblTabs gets a background image chosen by scope. Everything
        /// else is built the same way for all browsers.
        /// </summary>
        public void Generate(bool isIE)
        {

            //Begin Container
            HtmlGenericControl container = new HtmlGenericControl("div");
            container.ID = "container";
            container.Attributes.Add("name", this.ID + "_container");


            //Top Tabs
            HtmlTable tabs = new HtmlTable();
            tabs.Height = "3%";
            tabs.CellPadding = 0;
            tabs.CellSpacing = 0;
            tabs.BgColor = "#ffffff";
            tabs.Attributes.Add("style", "margin:0px;");
            tabs.Border = 0;

            HtmlTableRow rowTabs = new HtmlTableRow();
            rowTabs.Height = "25px";
            rowTabs.Height = "3%";
            HtmlTableCell cellMarginLeft = new HtmlTableCell("td");
            cellMarginLeft.Height = "3%";
            cellMarginLeft.InnerHtml = "&nbsp;";
            rowTabs.Controls.Add(cellMarginLeft);

            // Each tab is a 10px left-edge cell followed by a cell holding the link. Both switch
            // to the scope-specific classes when that tab is active.
            HtmlTableCell cellTabReport1 = new HtmlTableCell("td");
            cellTabReport1.Width = "10px";
            if (scope == Scope_Report)
            {
                cellTabReport1.Attributes.Add("class", "TabLeftReport");
            }
            else
            {
                cellTabReport1.Attributes.Add("class", "TabLeft");
            }
            cellTabReport1.InnerHtml = "&nbsp;";
            rowTabs.Controls.Add(cellTabReport1);

            HtmlTableCell cellTabReport2 = new HtmlTableCell("td");
            if (scope == Scope_Report)
            {
                cellTabReport2.Attributes.Add("class", "TabRightReport");
            }
            else
            {
                cellTabReport2.Attributes.Add("class", "TabRight");
            }
            cellTabReport2.InnerHtml = "&nbsp;";
            HyperLink hlReports = new HyperLink();
            hlReports.ID = "HyperLinkReports";
            hlReports.CssClass = "TabLink";
            hlReports.NavigateUrl = "../Reports.aspx";
            // The tab label is looked up by numeric text ID in the session's language.
            hlReports.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 33);
            hlReports.Enabled = enabled;
            cellTabReport2.Controls.Add(hlReports);
            // Each Blank read creates a new element. That is required here, because one control
            // instance can only sit in one parent once.
            cellTabReport2.Controls.Add(Blank);
            cellTabReport2.Controls.Add(Blank);
            cellTabReport2.Controls.Add(Blank);

            rowTabs.Controls.Add(cellTabReport2);

            HtmlTableCell cellTabView1 = new HtmlTableCell("td");
            cellTabView1.Width = "10px";
            if (scope == Scope_ViewAndModify)
            {
                cellTabView1.Attributes.Add("class", "TabLeftView");
            }
            else
            {
                cellTabView1.Attributes.Add("class", "TabLeft");
            }
            cellTabView1.InnerHtml = "&nbsp;";
            rowTabs.Controls.Add(cellTabView1);

            HtmlTableCell cellTabView2 = new HtmlTableCell("td");
            if (scope == Scope_ViewAndModify)
            {
                cellTabView2.Attributes.Add("class", "TabRightView");
            }
            else
            {
                cellTabView2.Attributes.Add("class", "TabRight");
            }
            cellTabView2.InnerHtml = "&nbsp;";
            HyperLink hlViewModify = new HyperLink();
            hlViewModify.ID = "HyperLinkViewAndModify";
            hlViewModify.CssClass = "TabLink";
            hlViewModify.NavigateUrl = "../ManageActivations.aspx";
            hlViewModify.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 26);
            hlViewModify.Enabled = enabled;

            rowTabs.Controls.Add(cellTabView2);

            HtmlTableCell cellTabTools1 = new HtmlTableCell("td");
            cellTabTools1.Width = "10px";
            if (scope == Scope_Tools)
            {
                cellTabTools1.Attributes.Add("class", "TabLeftTools");
            }
            else
            {
                cellTabTools1.Attributes.Add("class", "TabLeft");
            }
            cellTabTools1.InnerHtml = "&nbsp;";
            rowTabs.Controls.Add(cellTabTools1);

            HtmlTableCell cellTabTools2 = new HtmlTableCell("td");
            if (scope == Scope_Tools)
            {
                cellTabTools2.Attributes.Add("class", "TabRightTools");
            }
            else
            {
                // The last tab uses "TabLast" instead of "TabRight" when it is inactive.
                cellTabTools2.Attributes.Add("class", "TabLast");
            }
            cellTabTools2.InnerHtml = "&nbsp;";
            HyperLink hlTools = new HyperLink();
            hlTools.ID = "HyperLinkTools";
            hlTools.CssClass = "TabLink";
            hlTools.NavigateUrl = "../Tools.aspx";
            hlTools.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 28);
            hlTools.Enabled = enabled;
            cellTabTools2.Controls.Add(hlTools);
            cellTabTools2.Controls.Add(Blank);
            cellTabTools2.Controls.Add(Blank);
            cellTabTools2.Controls.Add(Blank);

            rowTabs.Controls.Add(cellTabTools2);

            HtmlTableCell cellMarginRight = new HtmlTableCell("td");
            cellMarginRight.Width = "*%";
            cellMarginRight.InnerHtml = "&nbsp;";
            rowTabs.Controls.Add(cellMarginRight);

            tabs.Controls.Add(rowTabs);
            container.Controls.Add(tabs);

            //Table for bottom-bar of tabs
            HtmlTable tBottom = new HtmlTable();
            tBottom.Width = "100%";
            tBottom.CellPadding = 0;
            tBottom.CellSpacing = 0;
            tBottom.BgColor = "#ffffff";
            tBottom.Attributes.Add("style", "margin:0px;");
            tBottom.Border = 0;

            rowTabs = new HtmlTableRow();
            HtmlTableCell cellStretch = new HtmlTableCell("td");
            cellStretch.Width = "100%";
            cellStretch.Height = "2%";
            cellStretch.InnerHtml = "&nbsp;";
            // A scope outside 0–2 matches no case, so the bottom cell gets no class.
            switch (scope)
            {
                case Scope_Report: cellStretch.Attributes.Add("class", "TabBottomReport"); break;
                case Scope_ViewAndModify: cellStretch.Attributes.Add("class", "TabBottomView"); break;
                case Scope_Tools: cellStretch.Attributes.Add("class", "TabBottomTools"); break;
            }

            // As with the bottom bar, a scope outside 0–2 adds no background image.
            if (isIE)
            {
				switch (scope)
				{
					case Scope_Report: tblTabs.Style.Add(HtmlTextWriterStyle.BackgroundImage, "url(pagecontent/img/tabs/tabs_report_back.jpg)"); break;
					case Scope_ViewAndModify: tblTabs.Style.Add(HtmlTextWriterStyle.BackgroundImage, "url(pagecontent/img/tabs/tabs_view_back.jpg)"); break;
					case Scope_Tools: tblTabs.Style.Add(HtmlTextWriterStyle.BackgroundImage, "url(pagecontent/img/tabs/tabs_tools_back.jpg)"); break;
				}
            }

            rowTabs.Controls.Add(cellStretch);
            tBottom.Controls.Add(rowTabs);

            // Only the direct children of container are affected. At this point that is just the
            // tabs table.
            for (int i = 0; i < container.Controls.Count; i++)
            {
                container.Controls[i].EnableViewState = false;
            }

            // The clear ensures divTabs holds only the menu built below, whatever the markup or an
            // earlier call left in it.
            divTabs.Controls.Clear();

            HtmlGenericControl mainMenu = new HtmlGenericControl("li");
            mainMenu.Attributes.Add("class", "mainMenu");
            mainMenu.Controls.Add(hlReports);
            divTabs.Controls.Add(mainMenu);


            FillSubmenuItems(lpwebfrontend.ReportsMenu, mainMenu);
        }

        /// <summary>
        /// Every get returns a new &lt;b&gt; element holding a non-breaking space.
        /// </summary>
        HtmlGenericControl Blank
        {
            get
            {
                HtmlGenericControl res = new HtmlGenericControl("b");
                res.InnerHtml = "&nbsp;";
                return res;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];
            // Any browser name that contains "ie", ignoring case, counts as IE. Note this is a
            // substring check, unlike the exact match the sidebar uses.
            Generate((Request.Browser.Browser.ToLower().IndexOf("ie") == -1) ? false : true);

            //Help-Link
            hlHelp.Target = "_blank";
			hlHelp.CssClass = "HeaderLink";
			hlHelp.NavigateUrl = LPWebFrontend.HelpLink;
            hlHelp.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 285);

            lbLogout.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 152);

            // Joins the first and last names with a space. If both are empty, the result is " ".
            lblUsername.Text = lpwebfrontend.userloggedin.User.FirstName + " " + lpwebfrontend.userloggedin.User.LastName;

            // The trimmed check catches that " " case. For example, FirstName "" and LastName ""
            // fall back to Username.
            if (string.IsNullOrEmpty(lblUsername.Text.Trim()))
            {
                lblUsername.Text = lpwebfrontend.userloggedin.User.Username;
            }
        }

        /// <summary>
        /// Clear drops every session item, including "LPWebFrontend", and Abandon ends the session.
        /// The redirect then sends the browser to Login.aspx, relative to the current page.
        /// </summary>
        protected void Logout_Click(object sender, EventArgs e)
        {
            log.Debug("Logout");
            Session.Clear();
            Session.Abandon();

            Response.Redirect("Login.aspx");
        }

        /// <summary>
        /// Wraps the list from MenuItemsToHtmlList in a div and appends it to the given container,
        /// after whatever the container already holds.
        /// </summary>
        protected void FillSubmenuItems(LPWASMenuItems items, HtmlGenericControl container)
        {
            HtmlGenericControl div = new HtmlGenericControl("div");
            HtmlGenericControl mainItems = MenuItemsToHtmlList(items);
            div.Controls.Add(mainItems);

            container.Controls.Add(div);
        }

        /// <summary>
        /// The result is a ul with one li. That li contains a div with id "menuJson" holding the
        /// ASMenu's menu, built from the session's language and logged-in user.
        /// </summary>
        protected HtmlGenericControl MenuItemsToHtmlList(LPWASMenuItems items)
        {
            HtmlGenericControl listContainer = new HtmlGenericControl("ul");
            HtmlGenericControl listItem = new HtmlGenericControl("li");

            //Lieber via JSON - die Aufwand ist sonst zu hoch.

            ASMenu menu = new ASMenu(lpwebfrontend.Language, lpwebfrontend.userloggedin);
            JavaScriptSerializer oSerializer = new JavaScriptSerializer();
            // JavaScriptSerializer writes the public properties and fields of menu.menu as JSON
            // text.
            string sJSON = oSerializer.Serialize(menu.menu);
            listContainer.Controls.Clear();

            // The JSON goes in as raw InnerHtml, so a script can read it back from the element
            // with id "menuJson".
            listItem.InnerHtml = "<div id=\"menuJson\">" + sJSON + "</div>";

            listContainer.Controls.Add(listItem);
            return listContainer;
        }



    }
}
