namespace BririFen
{
    public partial class UserProfile
    {
        protected global::DevExpress.Web.ASPxLabel lblHeader;

        protected global::DevExpress.Web.ASPxFormLayout FormLayout;

        protected global::System.Web.UI.WebControls.HyperLink hlChangeAvatar;

        protected global::System.Web.UI.WebControls.Image userImage;

        protected global::DevExpress.Web.ASPxTextBox txtEmail;

        protected global::DevExpress.Web.ASPxTextBox firstNameTextBox;

        protected global::DevExpress.Web.ASPxTextBox lastNameTextBox;

        protected global::DevExpress.Web.ASPxTextBox companyNameTextBox;

        protected global::DevExpress.Web.ASPxComboBox languageComboBox;

        protected global::DevExpress.Web.ASPxComboBox themeComboBox;

        protected global::DevExpress.Web.ASPxComboBox timezoneComboBox;

        protected global::DevExpress.Web.ASPxComboBox dateFormatComboBox;

        protected global::DevExpress.Web.ASPxCheckBox chkTFA;

        protected global::DevExpress.Web.ASPxButton btnSave;

        protected global::System.Web.UI.WebControls.Literal ErrorMessage;

        protected global::System.Web.UI.WebControls.Literal InfoMessage;
    }
}
