// Written for this build: the controls UpdateSubscription.aspx.cs uses that the first commit declares nowhere.
public partial class UpdateSubscription
{
    public new ASMaster Master
    {
        get { return (ASMaster)base.Master; }
    }

    protected global::DevExpress.Web.ASPxTextBox subscriptionIDTextBox;
    protected global::DevExpress.Web.ASPxComboBox currentproductIdComboBox;
    protected global::DevExpress.Web.ASPxComboBox productIdComboBox;
    protected global::DevExpress.Web.ASPxComboBox discountIdComboBox;
    protected global::DevExpress.Web.ASPxButton btnChange;
    protected global::DevExpress.Web.ASPxGridView gridSubscriptionDetails;
    protected global::System.Web.UI.WebControls.Literal ErrorMessage;
    protected global::System.Web.UI.WebControls.Literal InfoMessage;
}
