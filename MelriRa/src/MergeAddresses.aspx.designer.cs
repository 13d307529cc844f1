public partial class MergeAddresses
{
    protected global::System.Web.UI.HtmlControls.HtmlButton btnManageAddress;
    protected global::System.Web.UI.WebControls.HyperLink hlManageAddress;
    protected global::System.Web.UI.WebControls.Label lblError;
    protected global::System.Web.UI.WebControls.Label lblGridHeader;
    protected global::DevExpress.Web.ASPxButton mergeButton;
    protected global::DevExpress.Web.ASPxButton resetButton;
    protected global::DevExpress.Web.ASPxVerticalGrid grid;
    protected global::System.Web.UI.WebControls.SqlDataSource SqlDataSourceForManageCustomers;
    protected global::System.Web.UI.WebControls.HiddenField hfMode;
}
