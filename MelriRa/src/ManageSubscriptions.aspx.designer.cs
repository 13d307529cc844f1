// Written for this build: the controls ManageSubscriptions.aspx.cs uses that the first commit declares nowhere.
public partial class ManageSubscriptions
{
    protected global::DevExpress.Web.ASPxFormLayout FormLayout;
    protected global::DevExpress.Web.ASPxComboBox searchTypeComboBox;
    protected global::DevExpress.Web.ASPxTextBox subscriptionIDTextBox;
    protected global::DevExpress.Web.ASPxButton btnGetSubscription;
    protected global::DevExpress.Web.ASPxButton btnAddSubscription;
    protected global::DevExpress.Web.ASPxButton btnAddHosting;
    protected global::DevExpress.Web.ASPxLabel ErrorMessage;
    protected global::DevExpress.Web.ASPxLabel InfoMessage;
    protected global::DevExpress.Web.ASPxGridView gridSubscription;
    protected global::DevExpress.Web.ASPxGridView gridSubscriptionDetails;
}
