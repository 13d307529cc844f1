namespace BririFen
{
    public partial class ActivateLicense
    {
        protected global::DevExpress.Web.ASPxLabel lblHeader;

        protected global::DevExpress.Web.ASPxLabel lblHelpLnk;

        protected global::DevExpress.Web.ASPxHyperLink lnkHelpLink;

        protected global::DevExpress.Web.ASPxFormLayout FormLayout;

        protected global::DevExpress.Web.ASPxTextBox projectNameTextBox;

        protected global::DevExpress.Web.ASPxTextBox serialNumberTextBox;

        protected global::DevExpress.Web.ASPxTextBox EmailTextBox;

        protected global::DevExpress.Web.ASPxTextBox customerNameTextBox;

        protected global::DevExpress.Web.ASPxTextBox SystemIDTextBox;

        protected global::DevExpress.Web.ASPxButton btnAltInstCode;

        protected global::DevExpress.Web.ASPxButton btnSave;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divCreatedKey;

        protected global::DevExpress.Web.ASPxLabel lblKeyHeader;

        protected global::DevExpress.Web.ASPxLabel lblKeys;

        protected global::DevExpress.Web.ASPxLabel lblCopyKeyText;

        protected global::System.Web.UI.WebControls.Literal ErrorMessage;

        protected global::System.Web.UI.WebControls.Literal InfoMessage;
    }
}
