/*
 * Shows due notifications one at a time and leaves the page once none are left. The due list
 * (ASNotifications) and the LPWebFrontend are read from the session, and HandleNotifications does
 * all the work. On first load it is called with no id and only shows the head of the list. The OK
 * and Reject buttons post back the id kept in the hidden field, together with a rejected flag.
 * That notification is recorded as seen for the logged-in user, and the list is checked again:
 * either the next head entry is shown, or the user is sent to a stored local origin URL or to
 * Start.aspx.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using SelvaLix.service;
using SelvaLix;
using MelriRa;

public class Notification : ActivationServerPage
{
    private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    protected HtmlForm frmNotification;
    protected Label lblHead;
    protected Label lblBody;
    protected Button btnOk;
    protected Button btnReject;
    protected HiddenField hfNotificationId;

    private LPWebFrontend lpwebfrontend;

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // Stored in a field because HandleNotifications needs its user and language on every
            // postback.
            lpwebfrontend = (MelriRa.LPWebFrontend)Session["LPWebFrontend"];
            IsUserValid(lpwebfrontend, "no");
            if (!IsPostBack)
            {
                // An empty id skips the seen step, so the first display records nothing.
                HandleNotifications(String.Empty, false);
            }
        }
        catch (Exception ex)
        {
            log.Error("Notification.Page_Load causes an exception: ", ex);
        }
    }

    protected void btnOk_Click(object sender, EventArgs e)
    {
        HandleNotifications(hfNotificationId.Value, false);
    }

    protected void btnReject_Click(object sender, EventArgs e)
    {
        HandleNotifications(hfNotificationId.Value, true);
    }

    /// <summary>
    /// An empty id only displays. A non-empty id first records that notification as seen, with
    /// rejected telling OK from Reject. Any exception is only logged.
    /// </summary>
    private void HandleNotifications(String id, Boolean rejected)
    {
        try {
            ASNotifications currentNotifications = Session["DueNotifications"] as ASNotifications;

            if (!String.IsNullOrEmpty(id))
            {
                // After the seen call, the count is read again to decide whether there is another
                // notification to show.
                currentNotifications.NotficationSeen(id, rejected, lpwebfrontend.userloggedin.User, ASConfiguration.ConnectionString);
            }


            if (currentNotifications.Count > 0)
            {
                // Sufficient to show one notification at a time
                ASNotification nextNotification = currentNotifications[0];

                // Set from whichever notification is shown, so the session flag follows the
                // current head of the list.
                Session["IsProductUploadDisabled"] = nextNotification.DisableProjectUpload;

                // Try to show the notification according to the user's selected language
                // but if not present, fallback to english

                if (nextNotification.Languages[SelvaLix.Impl.LanguageCollection.Languages[lpwebfrontend.Language].Code] != null)
                {
                    lblHead.Text = nextNotification.Languages[SelvaLix.Impl.LanguageCollection.Languages[lpwebfrontend.Language].Code].Title;
                    lblBody.Text = nextNotification.Languages[SelvaLix.Impl.LanguageCollection.Languages[lpwebfrontend.Language].Code].NotificationText;
                }
                else
                {
                    // So just show the english one
                    lblHead.Text = nextNotification.Languages["en"].Title;
                    lblBody.Text = nextNotification.Languages["en"].NotificationText;
                }

                // Only the exact value "rejectable" shows the Reject button; any other ShowType
                // hides it.
                if (nextNotification.ShowType == "rejectable")
                {
                    btnReject.Style.Add(HtmlTextWriterStyle.Display, "inherit");
                }
                else
                {
                    // Default is not rejectable
                    btnReject.Style.Add(HtmlTextWriterStyle.Display, "none");
                }

                // The shown notification's id goes into the hidden field so the next OK or Reject
                // click posts back the id of the notification the user saw.
                hfNotificationId.Value = nextNotification.Id;
            }
            else
            {
                // No notifications left: go back to the page stored in Session["OriginURL"],
                // otherwise to the start page.
                object returnObject = Session["OriginURL"];
                // The stored URL is used only if it is non-null, non-empty and passes
                // IsLocalRedirect against the current request URL; otherwise the user goes to
                // Start.aspx.
                if (returnObject != null && !String.IsNullOrEmpty(returnObject.ToString()) && MelriRa.WebFormLogin.IsLocalRedirect(Request.Url, returnObject.ToString()))
                {
                    // Removed before redirecting, so a stored origin URL is used for one return
                    // only.
                    Session.Remove("OriginURL");
                    Response.Redirect(returnObject.ToString());
                } else {
                    Response.Redirect("Start.aspx");
                }
            }
        } catch (Exception ex) {
            log.Error("Notification.HandleNotifications cause an exception:", ex);
        }
    }
}
