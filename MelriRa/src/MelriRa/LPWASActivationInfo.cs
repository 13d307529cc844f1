/*
 * Loads one activation record from a MySQL reader into string fields, then writes it as an XML
 * info box, a table of label and value rows, to a file, and returns that file's path relative to
 * "pagecontent". The constructor must run first, since WriteXMLFile reads only the fields it
 * fills. Each row's label is a localized text, and any row whose label appears in the logged-in
 * user's DisplayFieldsWASRequest is left out. An empty return value means every row was left out.
 */
using System;
using System.IO;
using System.Net;
using MySql.Data.MySqlClient;
using SelvaLix.Impl;

namespace MelriRa
{
	public class LPWASActivationInfo
	{
		#region fields

		/// <summary>
		/// Every field starts as an empty string and stays empty for a NULL column or an empty
		/// result. Number and boolean columns are kept as their ToString text, so later code tests
		/// against "" to see if a value is absent.
		/// </summary>
		private string sIdWASActivation="";          
		private string sProjectname="";              
		private string sModuleId="";                 
		private string sKeyType="";                  
		private string sEntrykey="";                 
		private string sIsLocked="";                 
		private string sTries="";                    
		private string sMaxTries="";                 
		private string sCheckLicenceDays="";         
		private string sExternalGroup="";            
		private string sExternalId="";               
		private string sNotice="";                   
		#endregion

		/// <summary>
		/// Reads only the first row, taking columns by position in this fixed order: id, project,
		/// module, key type, entry key, locked, tries, max tries, check days, external group,
		/// external id, notice. The query must select them in that order and with matching types.
		/// The reader is closed on every path, including an empty result, so the caller cannot read
		/// from it afterwards.
		/// </summary>
		public LPWASActivationInfo(MySqlDataReader reader)
		{
			// Starts at -1 so that each pre-increment ++col gives 0 for the first column and moves
			// one column forward per read.
			int col=-1;
			if(!reader.IsClosed)
			{
				if(reader.HasRows) 
				{
					reader.Read();
					if(!reader.IsDBNull(++col))
						sIdWASActivation=reader.GetInt32(col).ToString();
					if(!reader.IsDBNull(++col))
						sProjectname=reader.GetString(col);
					if(!reader.IsDBNull(++col))
						sModuleId=reader.GetString(col);
					if(!reader.IsDBNull(++col))
						sKeyType=reader.GetInt32(col).ToString();
					if(!reader.IsDBNull(++col))
						sEntrykey=reader.GetString(col);
					// GetBoolean(...).ToString() stores "True" or "False", and that text is what
					// IsLocked.DB2DisplayValue receives later.
					if(!reader.IsDBNull(++col))
						sIsLocked=reader.GetBoolean(col).ToString();
					if(!reader.IsDBNull(++col))
						sTries=reader.GetInt32(col).ToString();
					if(!reader.IsDBNull(++col))
						sMaxTries=reader.GetInt32(col).ToString();
					if(!reader.IsDBNull(++col))
						sCheckLicenceDays=reader.GetInt32(col).ToString();
					if(!reader.IsDBNull(++col))
						sExternalGroup=reader.GetString(col);
					if(!reader.IsDBNull(++col))
						sExternalId=reader.GetString(col);
					if(!reader.IsDBNull(++col))
						sNotice=reader.GetString(col);
					
				}
			}
			reader.Close();
		}
		/// <summary>
		/// Appends "A", the id and ".xml" directly to path, so path must end with a directory
		/// separator. Because the StreamWriter is opened with append set to false, any earlier file
		/// for the same id is overwritten.
		/// </summary>
		public string WriteXMLFile(LPWebFrontend lpwebfrontend,string path)
		{
			string UserName;
			int Elements=0;
			path+="A"+sIdWASActivation+".xml";
			// Keeps the path from the first "pagecontent" onward and turns backslashes into
			// slashes. For example, "C:\site\pagecontent\tmp\" with id 7 gives
			// "pagecontent/tmp/A7.xml". The path must contain "pagecontent", or Substring gets a
			// negative start index and throws.
			UserName=path.Substring(path.IndexOf("pagecontent")).Replace('\\','/');
			StreamWriter strWriter;
			strWriter=new StreamWriter(path,false);
			strWriter.WriteLine("<?xml version='1.0' encoding='utf-8' ?>");
			strWriter.WriteLine("<InfoBoxes>");
			strWriter.WriteLine("<InfoBox>");
			strWriter.WriteLine("<table class='InfoBoxTable'>");
			strWriter.WriteLine("<thead class='InfoBoxHeader'>");
			strWriter.WriteLine("<tr><td colspan='2'>"+LanguageCollection.getTextForID(lpwebfrontend.Language,306)+"</td></tr>");
			strWriter.WriteLine("</thead>");
			strWriter.WriteLine("<tbody class='InfoBoxDetail'>");
			// DisplayFieldsWASRequest works as a list of fields to hide: IndexOf returning -1
			// means the label is not in it, so the row is written. Each block below follows this
			// same pattern and also adds a separator row.
			if(lpwebfrontend.userloggedin.User.DisplayFieldsWASRequest.IndexOf(LanguageCollection.getTextForID(lpwebfrontend.Language,85))==-1){
				strWriter.WriteLine("<tr>");
				strWriter.WriteLine("<td>"+LanguageCollection.getTextForID(lpwebfrontend.Language,85)+":</td>");
				strWriter.WriteLine("<td>"+WebUtility.HtmlEncode(sProjectname)+"</td>");
				strWriter.WriteLine("</tr>");
				strWriter.WriteLine("<tr class='InfoBoxLine'><td colspan='2'></td></tr>");
				Elements++;
			}
			if(lpwebfrontend.userloggedin.User.DisplayFieldsWASRequest.IndexOf(LanguageCollection.getTextForID(lpwebfrontend.Language,46))==-1){
				strWriter.WriteLine("<tr>");
				strWriter.WriteLine("<td>"+LanguageCollection.getTextForID(lpwebfrontend.Language,46)+":</td>");
				strWriter.WriteLine("<td>"+WebUtility.HtmlEncode(sModuleId)+"</td>");
				strWriter.WriteLine("</tr>");
				strWriter.WriteLine("<tr class='InfoBoxLine'><td colspan='2'></td></tr>");
				Elements++;
			}
			if(lpwebfrontend.userloggedin.User.DisplayFieldsWASRequest.IndexOf(LanguageCollection.getTextForID(lpwebfrontend.Language,37))==-1){
				strWriter.WriteLine("<tr>");
				strWriter.WriteLine("<td>"+LanguageCollection.getTextForID(lpwebfrontend.Language,37)+":</td>");
				// Key type and locked state go through DB2DisplayValue, which turns the stored
				// value into display text, instead of through HtmlEncode.
				strWriter.WriteLine("<td>"+lpwebfrontend.DataManipulation.KeyType.DB2DisplayValue(sKeyType,string.Empty)+"</td>");
				strWriter.WriteLine("</tr>");
				strWriter.WriteLine("<tr class='InfoBoxLine'><td colspan='2'></td></tr>");
				Elements++;
			}
			if(lpwebfrontend.userloggedin.User.DisplayFieldsWASRequest.IndexOf(LanguageCollection.getTextForID(lpwebfrontend.Language,39))==-1){
				strWriter.WriteLine("<tr>");
				strWriter.WriteLine("<td>"+LanguageCollection.getTextForID(lpwebfrontend.Language,39)+":</td>");
				strWriter.WriteLine("<td>"+WebUtility.HtmlEncode(sEntrykey)+"</td>");
				strWriter.WriteLine("</tr>");
				strWriter.WriteLine("<tr class='InfoBoxLine'><td colspan='2'></td></tr>");
				Elements++;
			}
			if(lpwebfrontend.userloggedin.User.DisplayFieldsWASRequest.IndexOf(LanguageCollection.getTextForID(lpwebfrontend.Language,35))==-1){
				strWriter.WriteLine("<tr>");
				strWriter.WriteLine("<td>"+LanguageCollection.getTextForID(lpwebfrontend.Language,35)+":</td>");
				strWriter.WriteLine("<td>"+lpwebfrontend.DataManipulation.IsLocked.DB2DisplayValue(sIsLocked,string.Empty)+"</td>");
				strWriter.WriteLine("</tr>");
				strWriter.WriteLine("<tr class='InfoBoxLine'><td colspan='2'></td></tr>");
				Elements++;
			}
			if(lpwebfrontend.userloggedin.User.DisplayFieldsWASRequest.IndexOf(LanguageCollection.getTextForID(lpwebfrontend.Language,70))==-1){
				strWriter.WriteLine("<tr>");
				strWriter.WriteLine("<td>"+LanguageCollection.getTextForID(lpwebfrontend.Language,70)+":</td>");
				strWriter.WriteLine("<td>"+sTries+"</td>");
				strWriter.WriteLine("</tr>");
				strWriter.WriteLine("<tr class='InfoBoxLine'><td colspan='2'></td></tr>");
				Elements++;
			}
			if(lpwebfrontend.userloggedin.User.DisplayFieldsWASRequest.IndexOf(LanguageCollection.getTextForID(lpwebfrontend.Language,36))==-1){
				strWriter.WriteLine("<tr>");
				strWriter.WriteLine("<td>"+LanguageCollection.getTextForID(lpwebfrontend.Language,36)+":</td>");
				// Uses the stored maximum first. If that is empty but the key type is known, it
				// asks getMaxTries with the project name and key type. Otherwise it writes an
				// empty cell. For example, sMaxTries "" and sKeyType "2" calls
				// getMaxTries(sProjectname, 2). Convert.ToInt32 gets a number here because
				// sKeyType is only ever set from GetInt32.
				if(sMaxTries!="")
					strWriter.WriteLine("<td>"+sMaxTries+"</td>");
				else if(sKeyType!="")
					strWriter.WriteLine("<td>"+lpwebfrontend.getMaxTries(sProjectname,Convert.ToInt32(sKeyType)) +"</td>");
				else
					strWriter.WriteLine("<td></td>");
				strWriter.WriteLine("</tr>");
				strWriter.WriteLine("<tr class='InfoBoxLine'><td colspan='2'></td></tr>");
				// Elements counts the rows written. It is used only to decide the return value.
				Elements++;
			}
			if(lpwebfrontend.userloggedin.User.DisplayFieldsWASRequest.IndexOf(LanguageCollection.getTextForID(lpwebfrontend.Language,71))==-1){
				strWriter.WriteLine("<tr>");
				strWriter.WriteLine("<td>"+LanguageCollection.getTextForID(lpwebfrontend.Language,71)+":</td>");
				strWriter.WriteLine("<td>"+sCheckLicenceDays+"</td>");
				strWriter.WriteLine("</tr>");
				strWriter.WriteLine("<tr class='InfoBoxLine'><td colspan='2'></td></tr>");
				Elements++;
			}
			if(lpwebfrontend.userloggedin.User.DisplayFieldsWASRequest.IndexOf(LanguageCollection.getTextForID(lpwebfrontend.Language,87))==-1){
				strWriter.WriteLine("<tr>");
				strWriter.WriteLine("<td>"+LanguageCollection.getTextForID(lpwebfrontend.Language,87)+":</td>");
				strWriter.WriteLine("<td>"+WebUtility.HtmlEncode(sExternalGroup)+"</td>");
				strWriter.WriteLine("</tr>");
				strWriter.WriteLine("<tr class='InfoBoxLine'><td colspan='2'></td></tr>");
				Elements++;
			}
			if(lpwebfrontend.userloggedin.User.DisplayFieldsWASRequest.IndexOf(LanguageCollection.getTextForID(lpwebfrontend.Language,88))==-1){
				strWriter.WriteLine("<tr>");
				strWriter.WriteLine("<td>"+LanguageCollection.getTextForID(lpwebfrontend.Language,88)+":</td>");
				strWriter.WriteLine("<td>"+WebUtility.HtmlEncode(sExternalId)+"</td>");
				strWriter.WriteLine("</tr>");
				strWriter.WriteLine("<tr class='InfoBoxLine'><td colspan='2'></td></tr>");
				Elements++;
			}
			if(lpwebfrontend.userloggedin.User.DisplayFieldsWASRequest.IndexOf(LanguageCollection.getTextForID(lpwebfrontend.Language,135))==-1){
				strWriter.WriteLine("<tr>");
				strWriter.WriteLine("<td>"+LanguageCollection.getTextForID(lpwebfrontend.Language,135)+":</td>");
				strWriter.WriteLine("<td>"+WebUtility.HtmlEncode(sNotice)+"</td>");
				strWriter.WriteLine("</tr>");
				strWriter.WriteLine("<tr class='InfoBoxLine'><td colspan='2'></td></tr>");
				Elements++;
			}
			strWriter.WriteLine("</tbody>");
			strWriter.WriteLine("</table>");
			strWriter.WriteLine("</InfoBox>");
			strWriter.WriteLine("</InfoBoxes>");
			// Closing the writer flushes the file to disk. The file is written even when Elements
			// is zero.
			strWriter.Close();                  
			// Returns "" when every row was hidden, so the caller can tell there is nothing to
			// show even though the file exists.
			if(Elements==0)
				UserName="";
			return UserName;
		}
	}
}
