public partial class SSOResponse
{
    protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

    protected global::System.Web.UI.HtmlControls.HtmlForm form1;

    protected global::System.Web.UI.WebControls.Literal ErrorMessage;

    protected global::System.Web.UI.WebControls.Literal InfoMessage;
}
