// Stand-in for AjaxControlToolkit (not served): CalendarExtender and FilteredTextBoxExtender as plain extenders.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
    public abstract class ExtenderControlBase : Control
    {
        public string TargetControlID { get; set; }

        protected TextBox Target => NamingContainer?.FindControl(TargetControlID ?? string.Empty) as TextBox;
    }

    // Shows the expected date format as the target text box's tooltip (no pop-up calendar).
    public class CalendarExtender : ExtenderControlBase
    {
        public string Format { get; set; }

        protected override void OnPreRender(System.EventArgs e)
        {
            base.OnPreRender(e);
            var t = Target;
            if (t != null && string.IsNullOrEmpty(t.ToolTip)) t.ToolTip = Format;
        }
    }

    // Filtering is left to the server-side checks of the page.
    public class FilteredTextBoxExtender : ExtenderControlBase
    {
    }
}
