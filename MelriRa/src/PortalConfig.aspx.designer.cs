// Written for this build: the controls PortalConfig.aspx.cs uses that the first commit declares nowhere.
public partial class PortalConfig
{
    protected global::DevExpress.Web.ASPxPageControl portalConfigTabs;
    protected global::DevExpress.Web.ASPxGridView dxProductConfigurations;
    protected global::System.Web.UI.WebControls.SqlDataSource DataSouceForProductConfigurations;
    protected global::DevExpress.Web.ASPxGridView dxDownloadLinks;
    protected global::DevExpress.Web.ASPxGridView dxLanguages;
    protected global::System.Web.UI.WebControls.DropDownList ddlDLProjects;
    protected global::System.Web.UI.WebControls.DropDownList ddlLanguages;
    protected global::System.Web.UI.WebControls.DropDownList ddlPwdExpiryPeriod;
    protected global::System.Web.UI.WebControls.DropDownList ddlLogoSize;
    protected global::System.Web.UI.WebControls.CheckBox chkAllowAddKeys;
    protected global::System.Web.UI.WebControls.CheckBox chkEnableCustomerPortal;
    protected global::System.Web.UI.WebControls.CheckBox chkAllowLinkedEmails;
    protected global::System.Web.UI.WebControls.TextBox tbLogoEmail;
    protected global::System.Web.UI.WebControls.TextBox tbOpenTicket;
    protected global::System.Web.UI.WebControls.TextBox tbOnlineHelp;
    protected global::System.Web.UI.WebControls.TextBox tbContactUs;
    protected global::System.Web.UI.WebControls.HyperLink hlPortalUrl;
    protected global::System.Web.UI.WebControls.HyperLink hlPortalUrlLogin;
    protected global::System.Web.UI.WebControls.HyperLink hlPortalSignUpUrl;
    protected global::System.Web.UI.WebControls.HyperLink hlChangeAvatar;
    protected global::System.Web.UI.WebControls.Image logoImage;
    protected global::System.Web.UI.WebControls.Label lblError;
    protected global::System.Web.UI.WebControls.Label lblInfo;
    protected global::System.Web.UI.WebControls.Label lblInformation;
    protected global::System.Web.UI.WebControls.Label lblAppConfigCp;
    protected global::System.Web.UI.WebControls.Label lblDLSelectProject;
    protected global::System.Web.UI.WebControls.Label lblDLInfo;
    protected global::System.Web.UI.WebControls.Label lblSaveAppConfig;
    protected global::System.Web.UI.WebControls.Label lblLogoEmail;
    protected global::System.Web.UI.WebControls.Label lblLogoSize;
    protected global::System.Web.UI.WebControls.Label lblUpdateLogoInfo;
    protected global::System.Web.UI.WebControls.Label lblOnlineHelp;
    protected global::System.Web.UI.WebControls.Label lblOpenTicket;
    protected global::System.Web.UI.WebControls.Label lblContactUs;
    protected global::System.Web.UI.WebControls.Label lblLanguages;
    protected global::System.Web.UI.WebControls.Label lblLanguageInfo;
    protected global::System.Web.UI.WebControls.Label lblPortalUrl;
    protected global::System.Web.UI.WebControls.Label lblRestart;
    protected global::System.Web.UI.WebControls.Label lblPwdExpiryPeriod;
}
