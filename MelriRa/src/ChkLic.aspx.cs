/*
 * Handles a license-check request over HTTPS by reading query or form parameters, logging them and
 * writing back the text returned by the application-wide WSWorker's ChkLic call. Plain HTTP
 * requests get a localized error text instead. Any exception is logged and not rethrown.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using SelvaLix.Impl;

using log4net;
using System.Reflection;

public class ChkLic : System.Web.UI.Page
{
    /// <summary>
    /// One static logger, named after the declaring page type, shared by all requests.
    /// </summary>
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // Only secure requests reach the worker. Others are logged and answered with the error
            // text below.
            if (Request.IsSecureConnection)
            {
                if (!IsPostBack)
                {
                    // The entry key is logged as *** when present, so its value never appears in
                    // the log.
                    log.Debug("ChkLic.aspx called with projectname='" + Request.Params["projectname"] +
                              "', ctype='" + Request.Params["ctype"] +
                              "', entrykey='" + (String.IsNullOrEmpty(Request.Params["entrykey"]) ? "" : "***") +
                              "', sysid='" + Request.Params["sysid"] +
                              "', customer='" + Request.Params["customer"] +
                              "', email='" + Request.Params["email"] +
                              "', version='" + Request.Params["version"] +
                              "', ip='" + Request.UserHostAddress + "'");

                    string projectname = Request.Params["projectname"];
                    string strCtype = Request.Params["ctype"];
                    // A missing or empty ctype falls back to 83. Any other value is parsed as base
                    // 10, and non-numeric input throws into the catch block.
                    int ct = (String.IsNullOrEmpty(strCtype) ? 83 : Convert.ToInt32(strCtype, 10));
                    string entry = Request.Params["entrykey"];
                    string sysid = Request.Params["sysid"];
                    string customer = Request.Params["customer"];
                    string email = Request.Params["email"];
                    string version = Request.Params["version"];

                    // Clearing the buffered output makes the worker's result the whole response
                    // body.
                    Response.Clear();
                    // The worker is read from application state shared across requests. If that
                    // entry is absent, the call fails and lands in the catch block. A fresh ID
                    // from LPUtils is passed with each call.
                    Response.Write(((SelvaLix.service.WSWorker)Application["wsworker"]).ChkLic(projectname,
                                                                                              ct,
                                                                                              entry,
                                                                                              sysid,
                                                                                              customer,
                                                                                              email,
                                                                                              version,
                                                                                              Request.UserHostAddress,
                                                                                              Request.UserHostName,
                                                                                              SelvaLix.service.LPUtils.GetNewID()));
                    // Ending the response here stops the page from rendering any markup after the
                    // result.
                    this.Response.End();
                }
            }
            else
            {
                log.Error("ChkLic.aspx called with no secure connection.");
                Response.Clear();
                Response.Write(LanguageCollection.getTextForID("english", 109));
                // CompleteRequest skips the rest of the pipeline so that only the error text is
                // sent.
                this.Context.ApplicationInstance.CompleteRequest();
            }
        }
        catch (Exception ex)
        {
            // Exceptions are logged only, so the client receives whatever was written before the
            // failure, possibly nothing.
            log.Error("ChkLic.aspx caused an exception:", ex);
        }
    }
}
