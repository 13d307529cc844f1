/*
 * Shows search help text in the session's language plus a link to the online help. It needs the
 * session's LPWebFrontend; without it the user is sent to the login page with a timeout flag. The
 * labels are refilled on every request, postbacks included. The link's target depends on
 * ASConfiguration.IsMME.
 */
using ActivationServer.AppCode.helper;
using SelvaLix.Impl;
using SelvaLix.service;
using ASServerConf_2016;
using MelriRa;
using System;
using System.Web.SessionState;
using System.Reflection;


public partial class SearchHelpInfo : ActivationServerPage
{

    /// <summary>
    /// Session object whose Language picks every text shown on this page.
    /// </summary>
    private LPWebFrontend lpwebfrontend;

    static private log4net.ILog log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
    
    protected void Page_Load(object sender, EventArgs e)
    {
        lpwebfrontend = (LPWebFrontend) Session["LPWebFrontend"];
        // Without the session object the redirect is issued and the return stops the label code
        // from using a null reference.
        if (lpwebfrontend == null)
        {
            Response.Redirect("Login.aspx?timeout=true");
            return;
        }
        // Each label gets one text-pool entry for the session language; lblBody3 takes Notice2 and
        // lblContainsHelp takes Notice3, so the label names do not follow the entry order.
        lblHead.Text         = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)CI.Enumerations.LTextPool.ltpInfo);
        lblBody.Text         = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)CI.Enumerations.LTextPool.ltpSearchHelpInfo);
        lblBody1.Text        = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)CI.Enumerations.LTextPool.ltpSearchHelpInfoNotice);
        lblBody2.Text        = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)CI.Enumerations.LTextPool.ltpSearchHelpInfoNotice1);
        lblBody3.Text        = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)CI.Enumerations.LTextPool.ltpSearchHelpInfoNotice2);
        lblContainsHelp.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)CI.Enumerations.LTextPool.ltpSearchHelpInfoNotice3);
        lblBody4.Text        = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)CI.Enumerations.LTextPool.ltpSearchHelpInfoNotice4);
        hlHelp.Text          = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)CI.Enumerations.LTextPool.ltpSearchHelpInfoNotice5);

        // The two targets differ only in one path segment; IsMME picks between them on every
        // request.
        hlHelp.NavigateUrl = ASConfiguration.IsMME ?
                                        "http://help.example/onlinehelp/lpmme/was/admin/6.0/help2000/tab_-_home.html" :
                                        "http://help.example/onlinehelp/lp/was/admin/6.0/help2000/tab_-_home.html";
    }



}

public partial class SearchHelpInfo {
    /// <summary>
    /// Controls bound by name to the page markup; the hyperlink gets both its text and its target
    /// in Page_Load.
    /// </summary>
    protected global::System.Web.UI.HtmlControls.HtmlForm frmSearchHelp;
    
    protected global::System.Web.UI.WebControls.Label lblHead;
    
    protected global::System.Web.UI.WebControls.Label lblBody;
    
    protected global::System.Web.UI.WebControls.Label lblBody1;
    
    protected global::System.Web.UI.WebControls.Label lblBody2;
    
    protected global::System.Web.UI.WebControls.Label lblContainsHelp;
    
    protected global::System.Web.UI.WebControls.Label lblBody3;
    
    protected global::System.Web.UI.WebControls.HyperLink hlHelp;
    
    protected global::System.Web.UI.WebControls.Label lblBody4;
    
    protected global::System.Web.UI.WebControls.HiddenField hfNotificationId;
}
