// Control fields of AddSerialNumber.aspx, which the code uses and nothing declares.
namespace BririFen
{
    public partial class AddSerialNumber
    {
        protected global::DevExpress.Web.ASPxLabel lblHeader;
        protected global::DevExpress.Web.ASPxTextBox txtSerialNumber;
        protected global::DevExpress.Web.ASPxButton btnAddSerialNumber;
        protected global::System.Web.UI.WebControls.Literal ErrorMessage;
        protected global::System.Web.UI.WebControls.Literal InfoMessage;
    }
}
