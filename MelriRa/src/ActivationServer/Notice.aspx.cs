/*
 * Runs the page that shows, creates, edits and deletes a single notice attached to an activation,
 * storing notices in MySQL through NoticeService. Page_Load checks access for the session user. On
 * the first request it copies the notice id, activation id and referring URL into hidden fields
 * and fills the labels and text box. On postback it dispatches on the master page's BtnAction to
 * save, cancel or delete. The hidden fields carry state between requests. Each database method
 * opens its own connection and closes it in finally. After a successful save or delete,
 * lbCancel_Click redirects back to the referrer when it is local, or else to the activation list.
 */
using System;
using AjaxPro;
using DevExpress.Web;
using MelriRa;
using MySql.Data.MySqlClient;
using SelvaLix;
using SelvaLix.collection;
using SelvaLix.dataintegration.license;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.QueryObject;
using SelvaLix.Domain.Services;
using SelvaLix.Impl;
using SelvaLix.Util;
using SelvaLix.service;
using System.Data.SqlTypes;


namespace ActivationServer{
    public  class NoticePage : ActivationServerPage {

        private LPWebFrontend lpwebfrontend;
            
        /// <summary>
        /// The logger is named after the declaring type, found by reflection.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private NoticeService _noticeService;

        protected System.Web.UI.WebControls.Image imgHeader;
        protected System.Web.UI.WebControls.Label lblHeader;
        protected System.Web.UI.WebControls.Label lblInformation;
        protected System.Web.UI.WebControls.Label lblError;
        protected System.Web.UI.WebControls.Label lblInfo;
        protected System.Web.UI.WebControls.Label lblNotice;
        protected System.Web.UI.WebControls.TextBox tbNotice;
        protected System.Web.UI.WebControls.Label lblCreated;
        protected System.Web.UI.WebControls.Label lblCreatedTxt;
        protected System.Web.UI.WebControls.Label lblCreatedBy;
        protected System.Web.UI.WebControls.Label lblCreatedByTxt;
        protected System.Web.UI.WebControls.Label lblModified;
        protected System.Web.UI.WebControls.Label lblModifiedTxt;
        protected System.Web.UI.WebControls.Label lblModifiedBy;
        protected System.Web.UI.WebControls.Label lblModifiedByTxt;
        protected System.Web.UI.WebControls.Label lblSave;
        protected System.Web.UI.WebControls.Label lblCancel;
        protected System.Web.UI.HtmlControls.HtmlButton btnDelete;
        protected System.Web.UI.WebControls.Label lblDelete;
        protected System.Web.UI.WebControls.HiddenField hfNoticeId;
        protected System.Web.UI.WebControls.HiddenField hfActivationId;
        protected System.Web.UI.WebControls.HiddenField hfURLReferer;
        protected System.Web.UI.WebControls.HiddenField hfDeleteQuestion;

        private void FillLabels()
        {
            log.Debug("Notice.FillLabels called");
            // All texts are looked up by numeric ID in the session user's language.
            lblHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 26);
            lblInformation.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 736);
            lblNotice.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 735);
            lblCreated.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 89);
            lblCreatedBy.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 90);
            lblModified.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 91);
            lblModifiedBy.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 92);
            lblSave.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 72);
            lblDelete.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 236);
            lblCancel.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 34);
            // The delete confirmation text is placed in a hidden field so client script can read
            // it.
            hfDeleteQuestion.Value = LanguageCollection.getTextForID(lpwebfrontend.Language, 737);
        }

        private void FillTextboxes()
        {
            log.Debug("Notice.FillTextboxes called");
            // LoadNotice returns null for a new notice or on a load error, so every field then
            // stays empty.
            Notice notice = LoadNotice();

            if (notice != null)
            {
                tbNotice.Text = notice.Text;
                // Created is formatted as a "yyyy-MM-dd HH:mm:ss" string before the display
                // conversion.
                lblCreatedTxt.Text = lpwebfrontend.DataManipulation.DateTime.DB2DisplayValue(notice.Created.ToString("yyyy-MM-dd HH:mm:ss"), string.Empty);
                lblCreatedByTxt.Text = lpwebfrontend.DataManipulation.CreatedBy.DB2DisplayValue(notice.CreatedBy, string.Empty);

                // The modified date is shown only if it is later than the smallest SQL Server
                // datetime value, which this check treats as never modified.
                if (notice.Modified > SqlDateTime.MinValue.Value)
                {
                    lblModifiedTxt.Text = lpwebfrontend.DataManipulation.DateTime.DB2DisplayValue(notice.Modified.ToString("yyyy-MM-dd HH:mm:ss"), string.Empty);
                }
                lblModifiedByTxt.Text = lpwebfrontend.DataManipulation.ModifiedBy.DB2DisplayValue(notice.ModifiedBy, string.Empty);

                // Url Referer für updates speichern
                if (string.IsNullOrEmpty(hfURLReferer.Value)) {
                    hfURLReferer.Value = "EditKey.aspx?MKWebRF_idWASActivation=" + notice.idxWASActivation.ToString();
                }
            }
        }

        private Notice LoadNotice()
        {
            MySqlConnection conn = null;
            try
            {
                log.Debug("Notice.LoadNotice called");
                // A missing id or "-1" means a new notice and returns null without touching the
                // database.
                if (!string.IsNullOrEmpty(hfNoticeId.Value) && hfNoticeId.Value != "-1")
                {
                    conn = new MySqlConnection(ASConfiguration.ConnectionString);
                    _noticeService = new NoticeService(conn);

                    conn.Open();

                    // A non-numeric id makes Convert.ToInt32 throw; the catch logs it and returns
                    // null.
                    return _noticeService.Load(Convert.ToInt32(hfNoticeId.Value, 10));
                }

                return null;
            }
            catch (Exception e)
            {
                log.Error("Notice.LoadNotice caused an exception: ", e);
                return null;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        private void Save()
        {
            MySqlConnection conn = null;

            try
            {
                conn = new MySqlConnection(ASConfiguration.ConnectionString);
                _noticeService = new NoticeService(conn);

                conn.Open();

                // LoadNotice assigns _noticeService a new service on its own connection and closes
                // that connection in its finally block before returning; the Save call below uses
                // whichever instance the field holds at that point.
                Notice notice = LoadNotice();
                if (notice == null)
                {
                    notice = new Notice();
                    // The activation id comes from the query string via hfActivationId; if it is
                    // empty or non-numeric, the catch shows the save error.
                    notice.idxWASActivation = Convert.ToInt32(hfActivationId.Value, 10);
                }

                notice.Text = tbNotice.Text;

                // A positive idNotice marks an existing record, so only ModifiedBy is set;
                // otherwise only CreatedBy is set.
                if (notice.idNotice > 0)
                {
                    notice.ModifiedBy = lpwebfrontend.userloggedin.DBName;
                }
                else
                {
                    notice.CreatedBy = lpwebfrontend.userloggedin.DBName;
                }

                if (_noticeService.Save(notice))
                {
                    // On success the page leaves through the same redirect as Cancel.
                    lbCancel_Click(null,null);
                }
                else
                {
                    lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 738);
                    lblError.Visible = true;
                }
            }
            catch (Exception ex)
            {
                log.Error("Notice.Save caused an exception: ", ex);
                lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 738);
                lblError.Visible = true;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        private void Delete()
        {
            MySqlConnection conn = null;

            try
            {
                conn = new MySqlConnection(ASConfiguration.ConnectionString);
                _noticeService = new NoticeService(conn);

                conn.Open();

                Notice notice = new Notice();
                // Only the id is filled in, because deletion needs nothing else.
                notice.idNotice = Convert.ToInt32(hfNoticeId.Value, 10);
                if (_noticeService.Delete(notice))
                {
                    lbCancel_Click(null, null);
                }
                else
                {
                    lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 740);
                    lblError.Visible = true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions here are only logged; unlike a false result from Delete, they show no
                // error text.
                log.Error("Notice.Delete caused an exception: ", ex);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            log.Debug("Notice.Page_Load called");
            
			Type ajaxPageType = typeof (ModuleView);
            // Registers ModuleView with AjaxPro so its methods can be called from client script on
            // this page.
            Utility.RegisterTypeForAjax(ajaxPageType);

            bool accessOk = true;

            // The front-end context comes from session; the access check and every label lookup
            // depend on it.
            this.lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];

            lblError.Visible = false;
            lblInfo.Visible = false;

            if (accessOk)
            {
                // The user must pass the "vam" check, or the request is redirected to the start
                // page.
                accessOk = IsUserValid(lpwebfrontend, "vam");
            }

            log.Info("Notice.aspx");
            if (accessOk)
            {
                Master.Theme = (int)ASMaster.Themes.Classic;
                if (!IsPostBack)
                {
                    hfNoticeId.Value = Request.Params["MKWebRF_idNotice"];
                    hfActivationId.Value = Request.Params["idWASActivation"];
                    // A referrer pointing at Notice.aspx itself is not stored, so a reload cannot
                    // make Cancel return to this page.
                    if (Request.UrlReferrer != null && !Request.UrlReferrer.ToString().Contains("Notice.aspx"))
                    {
                        hfURLReferer.Value = Request.UrlReferrer.ToString();
                    }

                    // Delete is hidden for a new notice, i.e. when the id is missing or "-1".
                    if (string.IsNullOrEmpty(hfNoticeId.Value) || hfNoticeId.Value == "-1")
                    {
                        btnDelete.Visible = false;
                    }

                    FillLabels();
                    FillTextboxes();
                }
                else
                {
                    // The master page sets BtnAction from its toolbar buttons; only "save",
                    // "cancel" and "delete" do anything here.
                    switch (Master.BtnAction)
                    {
                        case "save":
                            lbSave_Click(sender, e);
                            break;
                        case "cancel":
                            lbCancel_Click(sender, e);
                            break;
                        case "delete":
                            Delete();
                            break;
						default:
							break;
                    }
                    // The action is reset to empty once it has been handled.
                    Master.BtnAction = string.Empty;
                }

            }
            else
            {
                log.Debug("Access Denied!");
                Response.Redirect("Start.aspx?access=denied");
            }
        }

        protected void lbSave_Click(object sender, EventArgs e)
        {
            log.Debug("Notice.Save called");
            Save();
        }

        protected void lbCancel_Click(object sender, EventArgs e)
        {
            log.Debug("Notice.Cancel called");

            if (string.IsNullOrEmpty(hfURLReferer.Value) || hfURLReferer.Value.Contains("Notice.aspx") || !IsLocalUrl(hfURLReferer.Value))
            {
                Response.Redirect("ManageActivations.aspx?showgrid=activations");
            }
            else
            {
                Response.Redirect(hfURLReferer.Value);
            }
        }
        
        /// <summary>
        /// Relative URLs pass unless they begin with "//", "/\" or "\", which browsers treat as
        /// pointing at another host. Absolute URLs must be http or https on the current request's
        /// host, e.g. "/ManageActivations.aspx" passes and "//other.host/x" does not.
        /// </summary>
        private bool IsLocalUrl(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out uri))
            {
                return false;
            }
            if (uri.IsAbsoluteUri)
            {
                return (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                    && string.Equals(uri.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
            }
            return !url.StartsWith("//") && !url.StartsWith("/\\") && !url.StartsWith("\\");
        }

        /// <summary>
        /// Hides the base Master with a typed ASMaster; the cast throws if the page has a different
        /// master page.
        /// </summary>
        public new ASMaster Master {
            get { return (ASMaster) base.Master; }
        }
    }
}
