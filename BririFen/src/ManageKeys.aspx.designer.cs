namespace BririFen
{
    public partial class ManageKeys
    {
        protected global::DevExpress.Web.ASPxLabel lblHeader;

        protected global::DevExpress.Web.ASPxGridView dxManageKeys;

        protected global::DevExpress.Web.GridViewCommandColumnCustomButton Deactivate;

        protected global::DevExpress.Web.GridViewCommandColumnCustomButton Activate;

        protected global::DevExpress.Web.GridViewCommandColumnCustomButton DownloadLink;

        protected global::System.Web.UI.WebControls.Literal ErrorMessage;

        protected global::System.Web.UI.WebControls.Literal InfoMessage;
    }
}
