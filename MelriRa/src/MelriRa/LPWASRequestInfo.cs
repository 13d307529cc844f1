/*
 * Holds one web activation request row as display strings and renders it as an HTML table wrapped
 * in XML for a browser info box. The constructor copies the first row of a reader by column
 * position and then closes the reader. WriteXMLFile writes one labelled table row for each field
 * that the logged-in user has not listed in DisplayFieldsWASRequest. Labels are looked up by text
 * id in the frontend's language. It returns the file's path from "pagecontent" onward with forward
 * slashes, or an empty string when every field is hidden.
 */
using System;
using System.Web;
using System.IO;
using log4net;
using log4net.Config;
using MySql.Data.MySqlClient;
using MKWebUserControl;
using SelvaLix.Impl;

namespace MelriRa
{
	public class LPWASRequestInfo
	{
		// fields
		private String sIdWASRequest = "";
		private String sProjectname = "";
		private String sLicenceId = "";
		private String sEmail = "";
		private String sTheKey = "";
		private String sLPVersion = "";
		private String sCustomername = "";
		private String sOEMName = "";
		private String sRunNo = "";
		private String sModuleId = "";
		private String sIPAddress = "";
		private String sRequestTime = "";
		private String sRequestType = "";
		private String sResult = "";
		private String sFileDate = "";
		private String sFileVersion = "";
		private String sHistoryResult = "";

		/// <summary>
		/// The reader must deliver columns in this fixed order: id, project name, licence id,
		/// email, key, version, customer name, OEM name, run number, module id, IP address, request
		/// time, request type, result, file date, file version, history result. Only the first row
		/// is read. A closed or empty reader, or a NULL column, leaves the matching field as "".
		/// </summary>
		public LPWASRequestInfo(MySqlDataReader reader)
		{
			// i starts at -1 and is pre-incremented in every check, so the first column read is 0.
			// It advances even for NULL columns, which keeps later positions aligned.
			int i = -1;
			if (reader.IsClosed == false)
			{
				if (reader.HasRows == true)
				{
					reader.Read();

					if (!reader.IsDBNull(++i))
						sIdWASRequest = reader.GetInt32(i).ToString();
					if (!reader.IsDBNull(++i))
						sProjectname = reader.GetString(i);
					if (!reader.IsDBNull(++i))
						sLicenceId = reader.GetString(i);
					if (!reader.IsDBNull(++i))
						sEmail = reader.GetString(i);
					if (!reader.IsDBNull(++i))
						sTheKey = reader.GetString(i);
					if (!reader.IsDBNull(++i))
						sLPVersion = reader.GetString(i);
					if (!reader.IsDBNull(++i))
						sCustomername = reader.GetString(i);
					if (!reader.IsDBNull(++i))
						sOEMName = reader.GetString(i);
					if (!reader.IsDBNull(++i))
						sRunNo = reader.GetInt32(i).ToString();
					if (!reader.IsDBNull(++i))
						sModuleId = reader.GetString(i);
					if (!reader.IsDBNull(++i))
						sIPAddress = reader.GetString(i);
					// Dates are turned into text with the current culture's default format; that
					// text is later passed to DB2DisplayValue.
					if (!reader.IsDBNull(++i))
						sRequestTime = reader.GetDateTime(i).ToString();
					if (!reader.IsDBNull(++i))
						sRequestType = reader.GetInt32(i).ToString();
					if (!reader.IsDBNull(++i))
						sResult = reader.GetInt32(i).ToString();
					if (!reader.IsDBNull(++i))
						sFileDate = reader.GetDateTime(i).ToString();
					if (!reader.IsDBNull(++i))
						sFileVersion = reader.GetInt32(i).ToString();
					if (!reader.IsDBNull(++i))
						sHistoryResult = reader.GetInt32(i).ToString();
				}
			}
			// The reader is closed here whether or not a row was read, so the caller must not
			// reuse it.
			reader.Close();
		}

		/// <summary>
		/// Writes an XML file with infos for the webbrowser.
		/// </summary>
		/// <param name="lpwebfrontend">Class LPWebFrontend</param>
		/// <param name="path">Path for the xml file</param>
		public string WriteXMLFile(LPWebFrontend lpwebfrontend, string path)
		{
			string sXMLFileName;
			// i counts the field rows actually written; it decides whether a file name is
			// returned.
			int i = 0;

			path = path + "R" + sIdWASRequest + ".xml";
			// The name handed back starts at the first "pagecontent", e.g.
			// "pagecontent/user/R42.xml". If path lacks that text, IndexOf returns -1 and
			// Substring throws before any file is written.
			sXMLFileName = path.Substring(path.IndexOf("pagecontent")).Replace('\\', '/');
			// append is false, so a file left from an earlier call for the same id is overwritten.
			StreamWriter writer = new StreamWriter(path, false);

			writer.WriteLine("<?xml version='1.0' encoding='utf-8' ?>");
			writer.WriteLine("<InfoBoxes>");
			writer.WriteLine("<InfoBox>");
			writer.WriteLine("<table class='InfoBoxTable'>");
			writer.WriteLine("<thead class='InfoBoxHeader'>");
			writer.WriteLine("<tr><td colspan='2'>" + LanguageCollection.getTextForID(lpwebfrontend.Language, 306) + "</td></tr>");
			writer.WriteLine("</thead>");
			writer.WriteLine("<tbody class='InfoBoxDetail'>");

			// check hidden fields
			if (lpwebfrontend.userloggedin.User.DisplayFieldsWASRequest.IndexOf(LanguageCollection.getTextForID(lpwebfrontend.Language, 85)) == -1)
			{
				writer.WriteLine("<tr>");
				writer.WriteLine("<td>" + LanguageCollection.getTextForID(lpwebfrontend.Language, 85) + ":</td>");
				// Database text is HTML-encoded because it is written into markup inside the XML.
				writer.WriteLine("<td>" + HttpUtility.HtmlEncode(sProjectname) + "</td>");
				writer.WriteLine("</tr>");
				writer.WriteLine("<tr class='InfoBoxLine'><td colspan='2'></td></tr>");

				i++;
			}

			// check hidden fields
			if (lpwebfrontend.userloggedin.User.DisplayFieldsWASRequest.IndexOf(LanguageCollection.getTextForID(lpwebfrontend.Language, 44)) == -1)
			{
				writer.WriteLine("<tr>");
				writer.WriteLine("<td>" + LanguageCollection.getTextForID(lpwebfrontend.Language, 44) + ":</td>");
				writer.WriteLine("<td>" + HttpUtility.HtmlEncode(sLicenceId) + "</td>");
				writer.WriteLine("</tr>");
				writer.WriteLine("<tr class='InfoBoxLine'><td colspan='2'></td></tr>");

				i++;
			}

			// check hidden fields
			if (lpwebfrontend.userloggedin.User.DisplayFieldsWASRequest.IndexOf(LanguageCollection.getTextForID(lpwebfrontend.Language, 45)) == -1)
			{
				writer.WriteLine("<tr>");
				writer.WriteLine("<td>" + LanguageCollection.getTextForID(lpwebfrontend.Language, 45) + ":</td>");
				// The email is used both as the mailto target and as the visible link text, each
				// encoded.
				writer.WriteLine("<td><a href='mailto:" + HttpUtility.HtmlEncode(sEmail) + "'>" + HttpUtility.HtmlEncode(sEmail) + "</a></td>");
				writer.WriteLine("</tr>");
				writer.WriteLine("<tr class='InfoBoxLine'><td colspan='2'></td></tr>");

				i++;
			}

			// check hidden fields
			if (lpwebfrontend.userloggedin.User.DisplayFieldsWASRequest.IndexOf(LanguageCollection.getTextForID(lpwebfrontend.Language, 39)) == -1)
			{
				writer.WriteLine("<tr>");
				writer.WriteLine("<td>" + LanguageCollection.getTextForID(lpwebfrontend.Language, 39) + ":</td>");
				writer.WriteLine("<td>" + HttpUtility.HtmlEncode(sTheKey) + "</td>");
				writer.WriteLine("</tr>");
				writer.WriteLine("<tr class='InfoBoxLine'><td colspan='2'></td></tr>");

				i++;
			}

			// check hidden fields
			if (lpwebfrontend.userloggedin.User.DisplayFieldsWASRequest.IndexOf(LanguageCollection.getTextForID(lpwebfrontend.Language, 97)) == -1)
			{
				writer.WriteLine("<tr>");
				writer.WriteLine("<td>" + LanguageCollection.getTextForID(lpwebfrontend.Language, 97) + ":</td>");
				writer.WriteLine("<td>" + HttpUtility.HtmlEncode(sLPVersion) + "</td>");
				writer.WriteLine("</tr>");
				writer.WriteLine("<tr class='InfoBoxLine'><td colspan='2'></td></tr>");

				i++;
			}

			// check hidden fields
			if (lpwebfrontend.userloggedin.User.DisplayFieldsWASRequest.IndexOf(LanguageCollection.getTextForID(lpwebfrontend.Language, 38)) == -1)
			{
				writer.WriteLine("<tr>");
				writer.WriteLine("<td>" + LanguageCollection.getTextForID(lpwebfrontend.Language, 38) + ":</td>");
				writer.WriteLine("<td>" + HttpUtility.HtmlEncode(sCustomername) + "</td>");
				writer.WriteLine("</tr>");
				writer.WriteLine("<tr class='InfoBoxLine'><td colspan='2'></td></tr>");

				i++;
			}


			// check hidden fields
			if (lpwebfrontend.userloggedin.User.DisplayFieldsWASRequest.IndexOf(LanguageCollection.getTextForID(lpwebfrontend.Language, 98)) == -1)
			{
				writer.WriteLine("<tr>");
				writer.WriteLine("<td>" + LanguageCollection.getTextForID(lpwebfrontend.Language, 98) + ":</td>");
				writer.WriteLine("<td>" + HttpUtility.HtmlEncode(sOEMName) + "</td>");
				writer.WriteLine("</tr>");
				writer.WriteLine("<tr class='InfoBoxLine'><td colspan='2'></td></tr>");

				i++;
			}

			// check hidden fields
			if (lpwebfrontend.userloggedin.User.DisplayFieldsWASRequest.IndexOf(LanguageCollection.getTextForID(lpwebfrontend.Language, 99)) == -1)
			{
				writer.WriteLine("<tr>");
				writer.WriteLine("<td>" + LanguageCollection.getTextForID(lpwebfrontend.Language, 99) + ":</td>");
				// The run number comes from GetInt32, so it holds only digits and is written
				// without encoding.
				writer.WriteLine("<td>" + sRunNo + "</td>");
				writer.WriteLine("</tr>");
				writer.WriteLine("<tr class='InfoBoxLine'><td colspan='2'></td></tr>");

				i++;
			}

			// check hidden fields
			if (lpwebfrontend.userloggedin.User.DisplayFieldsWASRequest.IndexOf(LanguageCollection.getTextForID(lpwebfrontend.Language, 46)) == -1)
			{
				writer.WriteLine("<tr>");
				writer.WriteLine("<td>" + LanguageCollection.getTextForID(lpwebfrontend.Language, 46) + ":</td>");
				writer.WriteLine("<td>" + HttpUtility.HtmlEncode(sModuleId) + "</td>");
				writer.WriteLine("</tr>");
				writer.WriteLine("<tr class='InfoBoxLine'><td colspan='2'></td></tr>");

				i++;
			}

			// check hidden fields
			if (lpwebfrontend.userloggedin.User.DisplayFieldsWASRequest.IndexOf(LanguageCollection.getTextForID(lpwebfrontend.Language, 100)) == -1)
			{
				writer.WriteLine("<tr>");
				writer.WriteLine("<td>" + LanguageCollection.getTextForID(lpwebfrontend.Language, 100) + ":</td>");
				// The stored date text is converted for display with an empty second argument.
				writer.WriteLine("<td>" + lpwebfrontend.DataManipulation.DateTime.DB2DisplayValue(sRequestTime, string.Empty) + "</td>");
				writer.WriteLine("</tr>");
				writer.WriteLine("<tr class='InfoBoxLine'><td colspan='2'></td></tr>");

				i++;
			}

			// check hidden fields
			if (lpwebfrontend.userloggedin.User.DisplayFieldsWASRequest.IndexOf(LanguageCollection.getTextForID(lpwebfrontend.Language, 68)) == -1)
			{
				writer.WriteLine("<tr>");
				writer.WriteLine("<td>" + LanguageCollection.getTextForID(lpwebfrontend.Language, 68) + ":</td>");
				writer.WriteLine("<td>" + lpwebfrontend.DataManipulation.RequestType.DB2DisplayValue(sRequestType, string.Empty) + "</td>");
				writer.WriteLine("</tr>");
				writer.WriteLine("<tr class='InfoBoxLine'><td colspan='2'></td></tr>");

				i++;
			}

			// check hidden fields
			if (lpwebfrontend.userloggedin.User.DisplayFieldsWASRequest.IndexOf(LanguageCollection.getTextForID(lpwebfrontend.Language, 96)) == -1)
			{
				writer.WriteLine("<tr>");
				writer.WriteLine("<td>" + LanguageCollection.getTextForID(lpwebfrontend.Language, 96) + ":</td>");
				writer.WriteLine("<td>" + lpwebfrontend.DataManipulation.DateTime.DB2DisplayValue(sFileDate, string.Empty) + "</td>");
				writer.WriteLine("</tr>");
				writer.WriteLine("<tr class='InfoBoxLine'><td colspan='2'></td></tr>");

				i++;
			}


			// check hidden fields
			if (lpwebfrontend.userloggedin.User.DisplayFieldsWASRequest.IndexOf(LanguageCollection.getTextForID(lpwebfrontend.Language, 95)) == -1)
			{
				writer.WriteLine("<tr>");
				writer.WriteLine("<td>" + LanguageCollection.getTextForID(lpwebfrontend.Language, 95) + ":</td>");
				writer.WriteLine("<td>" + sFileVersion + "</td>");
				writer.WriteLine("</tr>");
				writer.WriteLine("<tr class='InfoBoxLine'><td colspan='2'></td></tr>");

				i++;
			}

			// check hidden fields
			if (lpwebfrontend.userloggedin.User.DisplayFieldsWASRequest.IndexOf(LanguageCollection.getTextForID(lpwebfrontend.Language, 69)) == -1)
			{
				writer.WriteLine("<tr>");
				writer.WriteLine("<td>" + LanguageCollection.getTextForID(lpwebfrontend.Language, 69) + ":</td>");
				// The result row passes both the result and the history result to the display
				// conversion. It is the last row, so no separator line follows it.
				writer.WriteLine("<td>" + lpwebfrontend.DataManipulation.RequestResult.DB2DisplayValue(sResult, sHistoryResult) + "</td>");
				writer.WriteLine("</tr>");

				i++;
			}

			writer.WriteLine("</tbody>");

			writer.WriteLine("</table>");
			writer.WriteLine("</InfoBox>");
			writer.WriteLine("</InfoBoxes>");

			writer.Close();

			// When every field is hidden the file is still written, but an empty name tells the
			// caller there is nothing to show.
			if (i == 0)
				sXMLFileName = "";

			return sXMLFileName;
		}
	}
}
