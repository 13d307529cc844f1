/*
 * Master page for the mobile view that only declares the form and its head, featured and main
 * placeholders; its load handler does nothing.
 */
using System;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace BririFen
{
    public class Site_Mobile : System.Web.UI.MasterPage
    {
        protected ContentPlaceHolder HeadContent;
        protected HtmlForm form1;
        protected ContentPlaceHolder FeaturedContent;
        protected ContentPlaceHolder MainContent;

        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
