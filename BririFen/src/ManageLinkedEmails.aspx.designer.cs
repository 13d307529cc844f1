namespace BririFen
{
    public partial class ManageLinkedEmails
    {
        protected global::DevExpress.Web.ASPxLabel lblHeader;

        protected global::DevExpress.Web.ASPxGridView dxManageUsers;

        protected global::DevExpress.Web.GridViewCommandColumnCustomButton ResentEmail;

        protected global::System.Web.UI.WebControls.SqlDataSource SqlDataSourceForManageUsers;

        protected global::System.Web.UI.WebControls.Literal ErrorMessage;

        protected global::System.Web.UI.WebControls.Literal InfoMessage;
    }
}
