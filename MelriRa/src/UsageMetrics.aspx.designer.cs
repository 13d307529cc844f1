// Written for this build: the controls UsageMetrics.aspx.cs uses that the first commit declares nowhere.
public partial class UsageMetrics
{
    public new ASMaster Master
    {
        get { return (ASMaster)base.Master; }
    }

    protected global::System.Web.UI.WebControls.Image imgPageLoading;
    protected global::System.Web.UI.WebControls.Label lblHeader;
    protected global::System.Web.UI.WebControls.Label lblAnalyticsHeader;
    protected global::System.Web.UI.WebControls.Label lblCustomMetrics;
    protected global::System.Web.UI.WebControls.Label headOS;
    protected global::System.Web.UI.WebControls.Label headPT;
    protected global::System.Web.UI.WebControls.Label headMEM;
    protected global::System.Web.UI.WebControls.Label headSR;
    protected global::System.Web.UI.WebControls.Label headUL;
    protected global::System.Web.UI.WebControls.Label headHL;
    protected global::System.Web.UI.WebControls.Label lblNoData;
    protected global::System.Web.UI.WebControls.DropDownList ddlProject;
    protected global::System.Web.UI.WebControls.DropDownList ddlSignals;
    protected global::System.Web.UI.WebControls.DropDownList ddlDuration;
    protected global::System.Web.UI.WebControls.HiddenField hfLanguage;
    protected global::System.Web.UI.WebControls.HiddenField hfUserId;
    protected global::System.Web.UI.WebControls.Label lblError;
    protected global::System.Web.UI.WebControls.Label lblInfo;
}
