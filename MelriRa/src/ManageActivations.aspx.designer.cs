// Written for this build: the controls the ManageActivations partials use but do not declare (the first commit
// holds no designer file for the page).
public partial class ManageActivations
{
    protected global::System.Web.UI.WebControls.Label lblHeader;
    protected global::System.Web.UI.WebControls.Label lblError;
    protected global::System.Web.UI.WebControls.Label lblStatus;
    protected global::System.Web.UI.WebControls.HiddenField hfUserName;
    protected global::System.Web.UI.WebControls.Button btnGenExport;
    protected global::DevExpress.Web.ASPxGridViewExporter gridExport;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divActivations;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divLicenceFiles;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divRequests;
    protected global::DevExpress.Web.ASPxPageControl keyListTabPage;
    protected global::DevExpress.Web.ASPxPageControl licenseFilesTabControl;
    protected global::DevExpress.Web.ASPxPageControl transactionsTabPage;
    protected global::DevExpress.Web.ASPxGridView gvKeylist;
    protected global::DevExpress.Web.ASPxGridView gvKeyListExtended;
    protected global::DevExpress.Web.ASPxGridView gvMassLockKey;
    protected global::DevExpress.Web.ASPxGridView gvOnlineChecks;
    protected global::DevExpress.Web.ASPxGridView gvMassDeleteKey;
    protected global::DevExpress.Web.ASPxGridView gvKeyIDUsage;
    protected global::DevExpress.Web.ASPxGridView gvLicenseFiles;
    protected global::DevExpress.Web.ASPxGridView gvLicenseFilesExtended;
    protected global::DevExpress.Web.ASPxGridView gvRequests;
    protected global::DevExpress.Web.ASPxGridView gvMetricsTransactions;
    protected global::DevExpress.Web.ASPxGridView gvLicenseTransactions;
    protected global::DevExpress.Web.ASPxTextBox txtOnlineCheckVal;
    protected global::DevExpress.Web.ASPxTextBox txtKeyIdUsageVal;
    protected global::System.Web.UI.WebControls.SqlDataSource SqlDataSourceForKeyList;
    protected global::System.Web.UI.WebControls.SqlDataSource SqlDataSourceForLicenseFiles;
    protected global::System.Web.UI.WebControls.SqlDataSource SqlDataSourceForRequests;
}
