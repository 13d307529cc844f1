public partial class AddHostingSubscription
{
    protected global::DevExpress.Web.ASPxButton btnGetSubscription;

    protected global::DevExpress.Web.ASPxFormLayout FormLayout;

    protected global::DevExpress.Web.ASPxTextBox subscriptionIDTextBox;

    protected global::DevExpress.Web.ASPxComboBox productIdComboBox;

    protected global::DevExpress.Web.ASPxComboBox discountIdComboBox;

    protected global::DevExpress.Web.ASPxButton btnAddSubscription;

    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divgridSubscriptionResult;

    protected global::DevExpress.Web.ASPxGridView gridSubscriptionDetails;

    protected global::System.Web.UI.WebControls.Literal ErrorMessage;

    protected global::System.Web.UI.WebControls.Literal InfoMessage;
}
