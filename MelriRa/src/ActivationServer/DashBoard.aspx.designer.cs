namespace ActivationServer
{
    public partial class DashBoard
    {
        protected global::DevExpress.DashboardWeb.ASPxDashboard ASPxDashboard4;

        protected global::System.Web.UI.WebControls.HiddenField hfTotalHostingUsageTransactions;
    }
}
