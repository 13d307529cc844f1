// Control fields of TwoFactorAuthenticationSignIn.aspx, which the code uses and nothing declares.
namespace BririFen
{
    public partial class TwoFactorAuthenticationSignIn
    {
        protected global::DevExpress.Web.ASPxLabel lblHeader;
        protected global::DevExpress.Web.ASPxTextBox txtTFACode;
        protected global::DevExpress.Web.ASPxButton btnTFA;
        protected global::DevExpress.Web.ASPxButton btnResendCode;
        protected global::System.Web.UI.WebControls.Literal ErrorMessage;
        protected global::System.Web.UI.WebControls.Literal InfoMessage;
    }
}
