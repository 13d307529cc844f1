public partial class ManageLinkedEmails
{
    protected global::System.Web.UI.WebControls.Label lblInformation;

    protected global::DevExpress.Web.ASPxGridView dxManageUsers;

    protected global::System.Web.UI.WebControls.SqlDataSource SqlDataSourceForManageUsers;

    protected global::System.Web.UI.WebControls.Literal ErrorMessage;

    protected global::System.Web.UI.WebControls.Literal InfoMessage;

    protected global::System.Web.UI.WebControls.HiddenField hfPrimaryEmail;
}
