public partial class VideoAdministration
{
    protected global::System.Web.UI.WebControls.Image imgHeader;

    protected global::System.Web.UI.WebControls.Label lblHeader;

    protected global::System.Web.UI.WebControls.Label lblError;

    protected global::System.Web.UI.WebControls.Label lblInfo;

    protected global::System.Web.UI.WebControls.Label lblInformation;

    protected global::DevExpress.Web.ASPxLabel lblObjCount;

    protected global::DevExpress.Web.ASPxLabel lblObjSize;

    protected global::DevExpress.Web.ASPxLabel lblSongsSize;

    protected global::DevExpress.Web.ASPxFileManager ASPxFileManager1;

    public new ASMaster Master
    {
        get
        {
            return ((ASMaster)(base.Master));
        }
    }
}
