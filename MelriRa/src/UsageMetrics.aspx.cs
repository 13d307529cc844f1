/*
 * Backs the usage metrics page. Page_Load checks the session user's metrics right, and on first
 * load FillForm sets the labels, fills the project, signal and duration lists and restores the
 * user's saved choices. The static WebMethods are called from client script with the session
 * enabled. DetermineModules, DetermineVersions and DetermineCustomMetricsOption each return a
 * hand-built JSON string of options plus a default for one project. StoreSelection writes the
 * client's choices back to the user record. The three Determine methods repeat the access check
 * through MayUseMetrics and return "{}" when access is denied.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using log4net;
using System.Reflection;
using SelvaLix.service;
using SelvaLix.Impl;
using System.Text;
using MySql.Data.MySqlClient;
using System.Data;
using MelriRa;

public partial class UsageMetrics : ActivationServerPage
{
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Read from the session in Page_Load on every request; the static WebMethods cannot use this
    /// field and fetch their own copy from HttpContext.Current.Session.
    /// </summary>
    private LPWebFrontend lpwebfrontend;

    private void FillForm()
    {
        log.Debug("Analytics.FillForm called");

        imgPageLoading.ImageUrl = "pagecontent/img/pageloding.gif";

        lblHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 741);
        lblAnalyticsHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 741);
        lblCustomMetrics.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 753);

        headOS.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 742);
        headPT.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 743);
        headMEM.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 744);
        headSR.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 745);
        headUL.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 746);
        headHL.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 761);

        lblNoData.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 689);

        lpwebfrontend.FillProjectCombo(ddlProject, false, true, true, false, true, lpwebfrontend.userloggedin);
        try
        {
            // Restores the last stored project. Setting SelectedValue to a value that is not in
            // the list throws in WebForms, and the empty catch keeps the default selection, so a
            // stale saved project does not break the form.
            if (!string.IsNullOrEmpty(lpwebfrontend.userloggedin.User.Analytics_Project))
            {
                ddlProject.SelectedValue = lpwebfrontend.userloggedin.User.Analytics_Project;
            }
        }
        catch (Exception)
        {
        }
        // Tooltips are built only when the project list has entries.
        if (ddlProject.Items.Count > 0)
            lpwebfrontend.FillComboToolTip(ddlProject);

        // The lists are cleared before filling so a repeated FillForm call does not duplicate
        // entries; each option's value is a fixed code, with "all" as the last option.
        ddlSignals.Items.Clear();
        ddlSignals.Items.Add(new ListItem((LanguageCollection.getTextForID(lpwebfrontend.Language, 747)), "fist"));
        ddlSignals.Items.Add(new ListItem((LanguageCollection.getTextForID(lpwebfrontend.Language, 748)), "acmm"));
        ddlSignals.Items.Add(new ListItem((LanguageCollection.getTextForID(lpwebfrontend.Language, 749)), "damm"));
        ddlSignals.Items.Add(new ListItem((LanguageCollection.getTextForID(lpwebfrontend.Language, 754)), "eist"));
        ddlSignals.Items.Add(new ListItem((LanguageCollection.getTextForID(lpwebfrontend.Language, 755)), "fivd"));
        ddlSignals.Items.Add(new ListItem((LanguageCollection.getTextForID(lpwebfrontend.Language, 756)), "fiva"));
        ddlSignals.Items.Add(new ListItem((LanguageCollection.getTextForID(lpwebfrontend.Language, 757)), "acam"));
        ddlSignals.Items.Add(new ListItem((LanguageCollection.getTextForID(lpwebfrontend.Language, 758)), "daam"));
        ddlSignals.Items.Add(new ListItem((LanguageCollection.getTextForID(lpwebfrontend.Language, 3078)), "all"));

        ddlDuration.Items.Clear();
        ddlDuration.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 2820), "today"));
        ddlDuration.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 2821), "yesterday"));
        ddlDuration.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 2822), "thisweek"));
        ddlDuration.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 2823), "last7days"));
        ddlDuration.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 2824), "thismonth"));
        ddlDuration.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 2825), "last30days"));
        ddlDuration.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 2826), "lastmonth"));
        ddlDuration.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 2828), "thisyear"));
        ddlDuration.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 2829), "lastyear"));
        ddlDuration.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 2827), "all"));

        try
        {
            // Same guard as for the project: a stored duration that matches no option is ignored
            // and the first entry stays selected.
            if (!string.IsNullOrEmpty(lpwebfrontend.userloggedin.User.Analytics_Duration))
            {
                ddlDuration.SelectedValue = lpwebfrontend.userloggedin.User.Analytics_Duration;
            }
        }
        catch (Exception)
        {
        }

        // Hidden fields carry the language and the numeric user ID into the rendered page.
        hfLanguage.Value = lpwebfrontend.Language;
        hfUserId.Value = lpwebfrontend.userloggedin.User.idUser.ToString();
    }

    /// <summary>
    /// Page_Load's IsUserValid(lpwebfrontend, "met") for the page methods, which have no page to redirect.
    /// </summary>
    private static bool MayUseMetrics(LPWebFrontend lpwebfrontend)
    {
        // Denies access on any null in the chain, on a pending two-factor step, or when the user's
        // Metrics flag is false.
        return lpwebfrontend != null && lpwebfrontend.userloggedin != null && !lpwebfrontend.IsTwoFactorAuthRequired && lpwebfrontend.userloggedin.User.Metrics;
    }

    [System.Web.Services.WebMethod(EnableSession = true)]
    public static string DetermineModules(string project)
    {
        try
        {
            // A static WebMethod has no page instance, so the frontend object comes from the
            // current request's session, which EnableSession makes available.
            LPWebFrontend lpwebfrontend = (LPWebFrontend)HttpContext.Current.Session["LPWebFrontend"];

            if (!MayUseMetrics(lpwebfrontend))
            {
                log.Debug("Access Denied!");
                return "{}";
            }

            StringBuilder sb = new StringBuilder();

            WebProject webProject = ASConfiguration.Projects.getProjectByIdOrDesc(project);

            if (webProject != null)
            {
                string modules = lpwebfrontend.DetermineModules(webProject, new DropDownList(), null, false, false, true);
                // The frontend returns modules as one string; only the part before the first "#"
                // is kept. For example, "Main_?_1;Report_?_2#..." keeps "Main_?_1;Report_?_2".
                modules = modules.Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries)[0];

                string[] arrModules = modules.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

                sb.Append("{\"modules\":[");
                // The list always starts with an entry whose value is "%", followed by the
                // project's modules; the example above adds Main with value 1 and Report with
                // value 2.
                sb.Append("{\"text\":\"" + LanguageCollection.getTextForID(lpwebfrontend.Language, 131) + "\",\"value\":\"%\"}");
                for (int i = 0; i < arrModules.Length; i++)
                {
                    sb.Append(",");
                    // Each entry splits on "_?_" into display text and value; an entry without the
                    // separator makes strModule[1] throw, and the method then returns the
                    // exception message.
                    string[] strModule = arrModules[i].Split(new string[] { "_?_" }, StringSplitOptions.RemoveEmptyEntries);

                    sb.Append("{\"text\":\"" + strModule[0] + "\",\"value\":\"" + strModule[1] + "\"}");
                }

                // The default is the user's stored module, even if that module is no longer in the
                // list.
                sb.Append("],\"default\":\"" + lpwebfrontend.userloggedin.User.Analytics_Module + "\"}");
            }
            else
            {
                sb.Append("{}");
            }

            return sb.ToString();
        }
        catch (Exception ex)
        {
            log.Error("Analytics.DetermineModules caused an exception:", ex);

            // On failure the caller gets the plain exception message rather than JSON.
            return ex.Message;
        }
    }

    [System.Web.Services.WebMethod(EnableSession = true)]
    public static string DetermineVersions(string project)
    {
        MySqlConnection conn = null;

        try
        {
            LPWebFrontend lpwebfrontend = (LPWebFrontend)HttpContext.Current.Session["LPWebFrontend"];

            if (!MayUseMetrics(lpwebfrontend))
            {
                log.Debug("Access Denied!");
                return "{}";
            }

            StringBuilder sb = new StringBuilder();

            WebProject webProject = ASConfiguration.Projects.getProjectByIdOrDesc(project);

            if (webProject != null)
            {

                // A new connection is opened on each call and closed in the finally block, whether
                // the query succeeds or throws.
                conn = new MySqlConnection(ASConfiguration.ConnectionString);
                conn.Open();
                // The project name is bound as a parameter but compared with LIKE, so wildcard
                // characters in it widen the match; DISTINCT gives one row per non-null version.
                MySqlCommand cmd = new MySqlCommand("SELECT DISTINCT AppVersion FROM tblWASRequest WHERE AppVersion IS NOT NULL AND Projectname like @project", conn);
                cmd.Parameters.AddWithValue("@project", project);
                MySqlDataAdapter da = new MySqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                da.Fill(dt);

                sb.Append("{\"versions\":[");
                sb.Append("{\"text\":\"" + LanguageCollection.getTextForID(lpwebfrontend.Language, 760) + "\",\"value\":\"%\"}");
                foreach (DataRow row in dt.Rows)
                {
                    sb.Append(",");
                    // Each version string serves as both the display text and the value.
                    sb.Append("{\"text\":\"" + row.ItemArray.GetValue(0).ToString() + "\",\"value\":\"" + row.ItemArray.GetValue(0).ToString() + "\"}");
                }
                // As with modules, the default is the user's stored version.
                sb.Append("],\"default\":\"" + lpwebfrontend.userloggedin.User.Analytics_Version + "\"}");
            }
            else
            {
                sb.Append("{}");
            }

            return sb.ToString();
        }
        catch (Exception ex)
        {
            log.Error("Analytics.DetermineVersions caused an exception:", ex);

            return ex.Message;
        }
        finally
        {
            if (conn != null)
            {
                conn.Close();
            }
        }
    }

    [System.Web.Services.WebMethod(EnableSession = true)]
    public static string DetermineCustomMetricsOption(string project)
    {
        MySqlConnection conn = null;

        try
        {
            LPWebFrontend lpwebfrontend = (LPWebFrontend)HttpContext.Current.Session["LPWebFrontend"];

            if (!MayUseMetrics(lpwebfrontend))
            {
                log.Debug("Access Denied!");
                return "{}";
            }

            StringBuilder sb = new StringBuilder();

            WebProject webProject = ASConfiguration.Projects.getProjectByIdOrDesc(project);

            if (webProject != null)
            {
                conn = new MySqlConnection(ASConfiguration.ConnectionString);
                conn.Open();
                // Lists the distinct metadata entries recorded for the project outside the lpsys0
                // and signal sections.
                MySqlCommand cmd = new MySqlCommand("SELECT DISTINCT MDEntry FROM tblMDataSection WHERE Projectname like @project AND MDSection not in ('lpsys0', 'signal')", conn);
                cmd.Parameters.AddWithValue("@project", project);
                MySqlDataAdapter da = new MySqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                da.Fill(dt);

                // With no rows this returns "{}", whereas DetermineVersions still returns a list
                // holding its "%" entry.
                if (dt.Rows.Count > 0)
                {
                    // Reuses the "versions" key and the same option shape as DetermineVersions.
                    sb.Append("{\"versions\":[");
                    sb.Append("{\"text\":\"" + LanguageCollection.getTextForID(lpwebfrontend.Language, 760) + "\",\"value\":\"%\"}");
                    foreach (DataRow row in dt.Rows)
                    {
                        sb.Append(",");
                        sb.Append("{\"text\":\"" + row.ItemArray.GetValue(0).ToString() + "\",\"value\":\"" + row.ItemArray.GetValue(0).ToString() + "\"}");
                    }
                    // The default is the first row returned, not a stored user choice, even though
                    // StoreSelection saves an entry value.
                    sb.Append("],\"default\":\"" + dt.Rows[0].ItemArray.GetValue(0).ToString() + "\"}");
                }
                else
                {
                    sb.Append("{}");
                }
            }
            else
            {
                sb.Append("{}");
            }

            return sb.ToString();
        }
        catch (Exception ex)
        {
            log.Error("Analytics.DetermineCustomMetricsOption caused an exception:", ex);

            return ex.Message;
        }
        finally
        {
            if (conn != null)
            {
                conn.Close();
            }
        }
    }

    [System.Web.Services.WebMethod(EnableSession = true)]
    public static void StoreSelection(string project, string module, string version, string duration, string entry, string userId)
    {
        try
        {
            // A missing session object makes the next line throw a NullReferenceException, which
            // the catch below only logs; the method returns nothing either way.
            LPWebFrontend lpwebfrontend = (LPWebFrontend)HttpContext.Current.Session["LPWebFrontend"];

            // The five choices are set on the in-memory user first, so FillForm sees them later in
            // this session even if saving fails.
            lpwebfrontend.userloggedin.User.Analytics_Project = project;
            lpwebfrontend.userloggedin.User.Analytics_Module = module;
            lpwebfrontend.userloggedin.User.Analytics_Version = version;
            lpwebfrontend.userloggedin.User.Analytics_Duration = duration;
            lpwebfrontend.userloggedin.User.Analytics_Entry = entry;

            // save returns false on failure; this is logged with the user name, not reported to
            // the caller.
            if (!lpwebfrontend.userloggedin.save(ASConfiguration.ConnectionString))
            {
                log.Error("Unable to store analytics selection for user " + lpwebfrontend.userloggedin.User.Username);
            }
        }
        catch (Exception ex)
        {
            log.Error("Analytics.StoreSelection caused an exception:", ex);
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        Boolean valid = true;

        lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];

        lblError.Visible = false;

        valid = IsUserValid(lpwebfrontend, "met");

        log.Info("UsageMetrics.aspx");

        if (valid)
        {
            Master.Theme = (int)ASMaster.Themes.utilitarian;

            // The form lists and restored selections are built on the first request only.
            if (!IsPostBack)
            {
                FillForm();
            }
            else
            {
                switch (Master.BtnAction)
                {
                    case "":

                        break;
                }

                Master.BtnAction = String.Empty;
            }

            lblInfo.Text = "";
        }
        else
        {
            log.Debug("Access Denied!");
            Response.Redirect("Start.aspx?access=denied");
        }
    }

    protected void lbLogout_Click(object sender, EventArgs e)
    {
        log.Debug("UsageMetrics.Logout called");

        // Abandoning the session drops the LPWebFrontend entry, so later pages find no session
        // user until the next login.
        Session.Abandon();
        Response.Redirect("Login.aspx");
    }
}
