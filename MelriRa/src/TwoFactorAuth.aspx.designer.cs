public partial class TwoFactorAuth
{
    protected global::System.Web.UI.WebControls.Image imgHeader;
    protected global::System.Web.UI.WebControls.Label lblHeader;
    protected global::System.Web.UI.WebControls.Label lblError;
    protected global::System.Web.UI.WebControls.Label lblInfo;
    protected global::System.Web.UI.WebControls.Label lblInformation;
    protected global::System.Web.UI.WebControls.Label lblDwonloadlnk;
    protected global::System.Web.UI.WebControls.HyperLink hlGoogleAuthDwnld;
    protected global::System.Web.UI.WebControls.Label lblSetupQRCode;
    protected global::System.Web.UI.WebControls.Image imgQrCode;
    protected global::System.Web.UI.WebControls.Label lblManualCode;
    protected global::System.Web.UI.WebControls.Label lblManualSetupCode;
    protected global::System.Web.UI.WebControls.Label lblValidateInformation;
    protected global::System.Web.UI.WebControls.Label lblValidateCode;
    protected global::System.Web.UI.WebControls.TextBox txtCode;
    protected global::System.Web.UI.WebControls.Label lblValidateButton;
    protected global::System.Web.UI.WebControls.Label lblValidationResult;
    protected global::System.Web.UI.WebControls.HiddenField hfSecretAccessKey;
}
