// Written for this build from its callers (29 pages use it as their master; the first commit does not hold it):
// the master page with the tabulators, the sidebar, the toolbar action field and the AjaxPro registrations.
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using MelriRa;

public class ASMaster : MasterPage
{
    /// <summary>
    /// The themes pages choose; Key (1) and Normal (2) are the ones most pages set by number.
    /// </summary>
    public enum Themes
    {
        Key = 1, Normal = 2, NormalNoSidebar, Classic, ContentPage, Black, LICENSE, CONTENT_ENTRY, PORTAL,
        AWOW_Violet, Jobs, utilitarian, aluminized
    }

    protected HtmlGenericControl masterBody;
    protected HtmlForm form1;
    protected HiddenField hfBtnAction;
    protected LPWASTabulators LPWASTabulators1;
    protected LPWASSidebar LPWASSidebar1;
    protected ContentPlaceHolder MainContent;

    public int Theme { get; set; } = (int)Themes.Normal;

    /// <summary>
    /// Whether the tabs and the menu are links (the menu script in the markup reads it).
    /// </summary>
    public bool TabsEnabled { get; private set; } = true;

    /// <summary>
    /// The toolbar action posted back by ASMasterAction('save'|'cancel'|...) in the browser; pages reset it to "".
    /// </summary>
    public string BtnAction
    {
        get { return hfBtnAction.Value; }
        set { hfBtnAction.Value = value; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        LPWebFrontend lpwebfrontend = Session["LPWebFrontend"] as LPWebFrontend;
        if (lpwebfrontend == null || lpwebfrontend.userloggedin == null)
        {
            Response.Redirect("Login.aspx?timeout=true");
            return;
        }
        if (!(Page is ActivationServerPage))
        {
            lpwebfrontend.userloggedin.timeoutSessionIfNec(Session, Request, Response);
            // pages without the base page's check (Start) route a pending two-factor setup or agreement the same way
            if (lpwebfrontend.IsTwoFactorAuthRequired)
            {
                Response.Redirect("TwoFactorAuth.aspx");
            }
            else if (!lpwebfrontend.IsMasterSubscriptionAgreementAgreed)
            {
                Response.Redirect("MasterSubscriptionAgreement.aspx");
            }
        }

        if (string.IsNullOrEmpty(lpwebfrontend.ReportsMenu.Header))
        {
            lpwebfrontend.ReloadMenues();
        }
        // ChangePassword switches the links off while a password change is required
        TabsEnabled = Session["EnableLPWASTabs"] as string != "false";
        LPWASSidebar1.Initialize(lpwebfrontend.ReportsMenu, Session["EnableLPWASSidebar"] as string != "false", Theme == (int)Themes.NormalNoSidebar);

        string page = System.IO.Path.GetFileName(Request.Path).ToLower();
        if (page.StartsWith("manage") || page.StartsWith("edit"))
        {
            LPWASTabulators1.Initialize(LPWASTabulators.Scope_ViewAndModify, TabsEnabled);
        }
        else if (page.StartsWith("tools"))
        {
            LPWASTabulators1.Initialize(LPWASTabulators.Scope_Tools, TabsEnabled);
        }
        else
        {
            LPWASTabulators1.Initialize(LPWASTabulators.Scope_Report, TabsEnabled);
        }
    }

    protected void Page_PreRender(object sender, EventArgs e)
    {
        masterBody.Attributes["class"] = "theme-" + ((Themes)Theme).ToString();
    }
}
