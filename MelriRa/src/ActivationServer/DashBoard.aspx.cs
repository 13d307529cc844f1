/*
 * Code-behind for the dashboard page; its load handler logs any exception and, if no frontend
 * object is held, sends the user to the login page.
 */
using System;
using System.Web.UI;
using System.Web;
using DevExpress.DashboardWeb;
using DevExpress.DashboardCommon;
using System.Web.UI.WebControls;
using System.Xml.XPath;
using DevExpress.DashboardCommon.DataProcessing;
using System.Reflection;

namespace ActivationServer
{
	public partial class DashBoard : System.Web.UI.Page
	{
        private MelriRa.LPWebFrontend lpwebfrontend;
        /// <summary>
        /// Logger named after the declaring type and shared by every instance of the page.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		protected void Page_Load(object sender, EventArgs e)
		{
            try
            {
            }
            catch (Exception ex)
            {
                log.Error("Dashboard.Page_Load causes an exception: ", ex);
                if (lpwebfrontend == null)
                    Response.Redirect("Login.aspx");
            }
		}
	}
}
