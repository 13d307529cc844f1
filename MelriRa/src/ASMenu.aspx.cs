/*
 * Serves the logged-in user's menu as JSON by building an ASMenu from the session's LPWebFrontend
 * language and user and serializing its menu; a request without a logged-in session gets the plain
 * text "unauthorized" instead.
 */
using AjaxControlToolkit;
using MelriRa;
using MKWeb;
using Newtonsoft.Json;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

public class ASMenuPage : System.Web.UI.Page {
	protected System.Web.UI.HtmlControls.HtmlForm frm;

	protected void Page_Load(object sender, EventArgs e) {
		LPWebFrontend LPWebFrontend = (LPWebFrontend)Session["LPWebFrontend"];
		try {
			if (LPWebFrontend != null && LPWebFrontend.userloggedin != null) {
				ASMenu menu = new ASMenu(LPWebFrontend.Language, LPWebFrontend.userloggedin);
				var json_serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
				var output = json_serializer.Serialize(menu.menu);
				// Clearing the buffer first leaves only the JSON or the refusal text in the
				// response body.
				Response.Clear();
				Response.AddHeader("Content-type", "application/json");
				Response.Write(output);
				this.Context.ApplicationInstance.CompleteRequest();
			} else {
				Response.Clear();
				Response.Write("unauthorized");
				this.Context.ApplicationInstance.CompleteRequest();
			}
		} catch (Exception) {
		}
	}
}
