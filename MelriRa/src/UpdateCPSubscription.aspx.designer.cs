public partial class UpdateCPSubscription
{
    protected global::DevExpress.Web.ASPxButton btnGetSubscription;
    protected global::DevExpress.Web.ASPxFormLayout FormLayout;
    protected global::DevExpress.Web.ASPxTextBox subscriptionIDTextBox;
    protected global::DevExpress.Web.ASPxComboBox currentproductIdComboBox;
    protected global::DevExpress.Web.ASPxComboBox productIdComboBox;
    protected global::DevExpress.Web.ASPxComboBox discountIdComboBox;
    protected global::DevExpress.Web.ASPxButton btnChange;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divgridSubscriptionResult;
    protected global::DevExpress.Web.ASPxGridView gridSubscriptionDetails;
    protected global::System.Web.UI.WebControls.Literal ErrorMessage;
    protected global::System.Web.UI.WebControls.Literal InfoMessage;
}
