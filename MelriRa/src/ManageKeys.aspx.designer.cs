public partial class ManageKeys
{
    protected global::System.Web.UI.WebControls.Label lblInformation;

    protected global::DevExpress.Web.ASPxGridView dxManageKeys;

    protected global::System.Web.UI.WebControls.Literal ErrorMessage;

    protected global::System.Web.UI.WebControls.Literal InfoMessage;

    protected global::System.Web.UI.WebControls.HiddenField hfPrimaryEmail;
}
