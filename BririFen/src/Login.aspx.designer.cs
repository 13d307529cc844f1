namespace BririFen
{
    public partial class Login
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm LoginForm;
        protected global::DevExpress.Web.ASPxGlobalEvents GlobalEvents;
        protected global::DevExpress.Web.ASPxLabel lblHeader;
        protected global::DevExpress.Web.ASPxComboBox drpLanguageHome;
        protected global::DevExpress.Web.ASPxPageControl LoginFormTabs;
        protected global::DevExpress.Web.ContentControl ccLogin;
        protected global::DevExpress.Web.ASPxFormLayout LoginFormLayout;
        protected global::DevExpress.Web.ASPxTextBox txtEmail;
        protected global::DevExpress.Web.ASPxTextBox txtPassword;
        protected global::DevExpress.Web.ASPxCheckBox chkRememberMe;
        protected global::DevExpress.Web.ASPxButton btnLogin;
        protected global::DevExpress.Web.ASPxButton btnLoginWithSalesforce;
        protected global::DevExpress.Web.ContentControl ccRegister;
        protected global::DevExpress.Web.ASPxFormLayout FormLayout;
        protected global::DevExpress.Web.ASPxTextBox firstNameTextBox;
        protected global::DevExpress.Web.ASPxTextBox lastNameTextBox;
        protected global::DevExpress.Web.ASPxTextBox companyNameTextBox;
        protected global::DevExpress.Web.ASPxComboBox languageComboBox;
        protected global::DevExpress.Web.ASPxComboBox timezoneComboBox;
        protected global::DevExpress.Web.ASPxComboBox dateFormatComboBox;
        protected global::DevExpress.Web.ASPxTextBox eMailTextBox;
        protected global::DevExpress.Web.ASPxTextBox passwordTextBox;
        protected global::DevExpress.Web.ASPxRatingControl ratingControl;
        protected global::DevExpress.Web.ASPxLabel ratingLabel;
        protected global::DevExpress.Web.ASPxTextBox confirmPasswordTextBox;
        protected global::DevExpress.Web.ASPxCheckBox chkTFA;
        protected global::DevExpress.Web.ASPxCaptcha captcha;
        protected global::DevExpress.Web.ASPxButton btnRegister;
        protected global::DevExpress.Web.ContentControl ccForgot;
        protected global::DevExpress.Web.ASPxFormLayout ForgotFormLayout;
        protected global::DevExpress.Web.ASPxTextBox txtForgotEmail;
        protected global::DevExpress.Web.ASPxButton btnForgotPwd;
        protected global::DevExpress.Web.ContentControl ccAccountConfirm;
        protected global::DevExpress.Web.ASPxFormLayout AccountConfirmLayout;
        protected global::DevExpress.Web.ASPxTextBox txtAccountConfirm;
        protected global::DevExpress.Web.ASPxButton btnAccountConfirm;
        protected global::System.Web.UI.WebControls.Literal ErrorMessage;
        protected global::System.Web.UI.WebControls.Literal SuccessMsg;
        protected global::DevExpress.Web.ASPxLabel version;
    }
}
