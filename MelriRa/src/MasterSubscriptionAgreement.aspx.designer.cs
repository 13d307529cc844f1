public partial class MasterSubscriptionAgreement
{
    protected global::System.Web.UI.WebControls.Image imgHeader;
    protected global::System.Web.UI.WebControls.Label lblHeader;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl dvAccptnc;
    protected global::System.Web.UI.WebControls.Label lblAccpetanceMsg;
    protected global::System.Web.UI.WebControls.HyperLink hlMasterAgreement;
    protected global::System.Web.UI.HtmlControls.HtmlButton btnNextTop;
    protected global::System.Web.UI.WebControls.Label lblNextTop;
    protected global::System.Web.UI.WebControls.Label lblError;
    protected global::System.Web.UI.WebControls.Label lblInfo;
    protected global::System.Web.UI.WebControls.Label lblInformation;
    protected global::DevExpress.Web.ASPxRichEdit.ASPxRichEdit ASPxRichEdit1;
    protected global::System.Web.UI.WebControls.CheckBox chkAuthorizeUser;
    protected global::System.Web.UI.WebControls.CheckBox chkAgree;
    protected global::System.Web.UI.WebControls.Label lblDaysLeft;
    protected global::System.Web.UI.HtmlControls.HtmlButton btnSave;
    protected global::System.Web.UI.WebControls.Label lblSave;
    protected global::System.Web.UI.HtmlControls.HtmlButton btnCancel;
    protected global::System.Web.UI.WebControls.Label lblCancel;
    protected global::System.Web.UI.HtmlControls.HtmlButton btnNext;
    protected global::System.Web.UI.WebControls.Label lblNext;
}
