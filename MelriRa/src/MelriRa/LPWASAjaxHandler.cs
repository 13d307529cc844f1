/*
 * Serves two AjaxPro calls for the web page. ShowSideBar stores a sidebar flag in session state.
 * CreateXML4InfoBox turns a page URL into an info-box XML file for one request or activation
 * record. It reads the LPWebFrontend and UserDirectory entries from session, takes the record key
 * from the URL's query string, and loads the row over a new MySQL connection. It then lets
 * ASInstCodeService or LPWASActivationInfo write the file and returns the name they give back. Any
 * failure is logged and yields an empty string.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Security.Cryptography;
using log4net;
using System.Reflection;
using MKWebUserControl;
using SelvaLix.service;
using PelteLinMySQL.NET;
using System.IO;
using System.Xml.Schema;
using MySql.Data.MySqlClient;
using DevExpress.Web;
using Path = System.IO.Path;
using File = System.IO.File;
using Directory = System.IO.Directory;
using AjaxPro;
using DevExpress.Data.Helpers;
using System.Drawing.Imaging;
using System.Net.Mail;
using SelvaLix;
using SelvaLix.Domain;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Services;
using SelvaLix.Attributes;
using SelvaLix.Errors;
using SelvaLix.Extensions;
using System.Data.SqlTypes;

namespace MelriRa
{
	public class LPWASAjaxHandler : Page
	{
		// log4net
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// ReadWrite session access is needed because the value is written into Session; the string
		/// is stored exactly as the client sent it.
		/// </summary>
		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public void ShowSideBar(string show)
		{
			try
			{
				Session["ShowLPWASSidebar"] = show;
			}
			catch (Exception exc)
			{
				log.Error("Error in ShowSideBar (Ajax): ", exc);
			}
		}

		/// <summary>
		/// Read access is enough here, since the method only reads the LPWebFrontend and
		/// UserDirectory session entries.
		/// </summary>
		[AjaxMethod(HttpSessionStateRequirement.Read)]
		public string CreateXML4InfoBox(string url, string browser)
		{
			string sResult = "";
			string[] sParameterList;

			// -1 no key found
			string sKey = "-1";
			int iKey;

			// 0 key is idWASRequest
			// 1 key is idWASActivation
			int iKeyType = -1;
			string sQuery;

			string sDirMKWeb;

			MySqlCommand comm = new MySqlCommand();
			LPWASRequestInfo lpwasrequestinfo;
			LPWASActivationInfo lpwasactivationinfo;

			// This cast runs before the try block, so a session entry of another type raises out
			// of the method instead of being logged.
			LPWebFrontend lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];

			try
			{
				// Only the text after the first '?' is scanned; for
				// "page.aspx?a=1&MKWebRF_idWASRequest=42" the list becomes "a=1" and
				// "MKWebRF_idWASRequest=42". A URL without '?' makes index 1 throw, which the
				// catch logs, and the method returns "".
				sParameterList = url.Split('?');
				sParameterList = sParameterList[1].ToString().Split('&');

				// The first parameter whose text contains either name wins, because IndexOf
				// matches substrings; the key is the text after its first '=', so
				// "MKWebRF_idWASRequest=42" gives "42" with iKeyType 0.
				for (int i=0; i < sParameterList.Length; i++)
				{
					if (sParameterList[i].IndexOf("MKWebRF_idWASRequest") != -1)
					{
						sKey = sParameterList[i].ToString().Split('=')[1];
						iKeyType = 0;
						break;
					}
					else if (sParameterList[i].IndexOf("MKWebRF_idWASActivation") != -1)
					{
						sKey = sParameterList[i].ToString().Split('=')[1];
						iKeyType = 1;
						break;
					}
				}

				// A non-numeric key such as "abc" fails TryParse, so nothing is loaded and "" is
				// returned.
				if (sKey != "-1" && int.TryParse(sKey, out iKey)) {

					using (MySqlConnection c = new MySqlConnection(ASConfiguration.ConnectionString))
					{
						c.Open();

						// Type 0 looks up the instcode entry whose idxWASRequest equals the key;
						// if no entry is found, sResult stays "".
						if (iKeyType == 0) {
							ASInstCodeService instCodeService = new ASInstCodeService(c);
							ASInstCodeAggregate entry = instCodeService.LoadByQuery("select * from tblInstcode where idxWASRequest = " + iKey, null);

							if (entry != null) {
								sDirMKWeb = Session["UserDirectory"].ToString();
								sResult = instCodeService.WriteInfoBoxXMLFile(entry, sKey, lpwebfrontend.Language, sDirMKWeb);
							}
						}
						else if (iKeyType == 1)
						{
							// Type 1 loads the activation row through a bound parameter and gives
							// the open reader to LPWASActivationInfo to consume.
							sQuery = "SELECT A.idWASActivation, A.Projectname, A.ModuleId, A.KeyType, A.EntryKey, A.IsLocked, A.Tries, A.MaxTries, A.CheckLicenceDays, A.ExternalGroup, A.ExternalId, A.Notice " +
								"FROM tblWASActivation A WHERE A.idWASActivation = @idWASActivation";

							using (MySqlCommand command = new MySqlCommand(sQuery, c))
							{
								command.Parameters.AddWithValue("@idWASActivation", iKey);
								lpwasactivationinfo = new LPWASActivationInfo(command.ExecuteReader());
								sDirMKWeb = Session["UserDirectory"].ToString();
								sResult = lpwasactivationinfo.WriteXMLFile( lpwebfrontend, sDirMKWeb);
							}

						}
					}
				}
			}
			catch (Exception exc)
			{
				// Errors are only logged, so the caller sees an empty string whenever the failure
				// came before sResult was set.
				log.Error("Error in CreateXML4INfoBox (Ajax): ", exc);
			}
			finally
			{
				comm.Dispose();
			}
			return sResult;
		}

	}
}
