/*
 * Builds SQL WHERE fragments for the search panels of the activation, licence, request and report
 * pages, and serves the AJAX calls those panels make while the user picks a field, a condition and
 * a value. The AJAX methods read the LPWebFrontend object from session. They map a field to the
 * kind of input control to show and fill drop-down lists. They keep each chosen search value in
 * session under a key built from search type and field, which getSearchValue reads back. DoSearch
 * is static and takes the frontend as a parameter: it checks the dates, then appends date range,
 * field condition, project, key, customer, reseller and unused-key terms to the query passed by
 * reference. Every term is preceded by a call to prepareSearchCondition, which supplies the
 * leading WHERE or AND, or the connector between terms.
 */
using System;
using System.Collections;
using System.Data.Sql;
using System.Web.UI;
using System.Web.UI.WebControls;
using BrimeVik;
using MKDataManipulation;
using System.Web;
using MelriRa;
using MySql.Data.MySqlClient;

namespace MelriRa
{
	/// <summary>
	/// Page whose public AJAX methods back the search controls and whose static DoSearch turns the
	/// collected inputs into a condition string; apart from session entries it keeps no search
	/// state of its own.
	/// </summary>
	public class SearchEngine : System.Web.UI.Page
	{
		/// <summary>
		/// Set from Session["LPWebFrontend"] at the start of each AJAX method that uses it; the
		/// static DoSearch never reads this field and receives the frontend as a parameter instead.
		/// </summary>
		private LPWebFrontend lpwebfrontend;
		/// <summary>
		/// Static logger shared by the instance and static methods, named after the declaring type.
		/// </summary>
		private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#region AJAX functions
		/// <summary>
		/// Returns the name of the control the client should show for the chosen field. The search
		/// type is reduced to its base form, that form picks a field collection of the frontend,
		/// and the DataField found there decides the control. A search type not listed in the
		/// switch leaves df null and the result an empty string.
		/// </summary>
		[AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.None)]
		public string SearchfieldChanged(string field, string searchType)
		{
			lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];
			BrimeVik.DataField df = null;
			//this has to be done because the searchType is in the form ma_a_0 where 0 depends from the number of elements
			string stype = string.Empty;
			// Types with at least two underscores lose their last segment, so "ab_cd_12" becomes
			// "ab_cd", while a type with a single underscore is used as it stands.
			if ( searchType.Split(new string[] { "_" }, StringSplitOptions.None).Length > 2 )
			{
				stype = searchType.Substring(0, searchType.LastIndexOf("_"));
			}
			else
			{
				stype = searchType;
			}
			// The request module and both request report types share RequestFields, activation
			// types share ActivationFields, and licence types share LicenseFileFields.
			switch ( stype )
			{
				case clConst.SEARCH_TYPE_MODULEACTIVATIONS:
					df = lpwebfrontend.ActivationFields[field];
					break;
				case clConst.SEARCH_TYPE_MODULE_LICENSE:
					df = lpwebfrontend.LicenseFileFields[field];
					break;
				case clConst.SEARCH_TYPE_MODULEREQUESTS:
					df = lpwebfrontend.RequestFields[field];
					break;
				case clConst.SEARCH_TYPE_REPORT_ADDRESSLIST:
					df = lpwebfrontend.AddressListFields[field];
					break;
				case clConst.SEARCH_TYPE_REPORT_REQUEST:
					df = lpwebfrontend.RequestFields[field];
					break;
				case clConst.SEARCH_TYPE_REPORT_REQUEST_SUCCESSFUL:
					df = lpwebfrontend.RequestFields[field];
					break;
				case clConst.SEARCH_TYPE_REPORT_ACTIVATION:
					df = lpwebfrontend.ActivationFields[field];
					break;
				case clConst.SEARCH_TYPE_REPORT_LICENSE:
					df = lpwebfrontend.LicenseFileFields[field];
					break;
				default:
					break;
			}
			string fType = "";
			if ( df != null )
			{
				// A Boolean data type always yields a checkbox, whatever ControlType says; other
				// types go by ControlType, and text or any unlisted control type falls back to a
				// textbox.
				if ( df.DataType == TypeCode.Boolean )
				{
					fType = GUIDef.Control_Checkbox;
				}
				else
				{
					switch ( df.ControlType )
					{
						case GUIDef.ControlType.CONTROL_TYPE_SELECTION:
							fType = GUIDef.Control_Dropdownlist;
							break;
						case GUIDef.ControlType.CONTROL_TYPE_DATE:
							fType = GUIDef.Control_Calendar;
							break;
						case GUIDef.ControlType.CONTROL_TYPE_LOOKUP:
							fType = GUIDef.Control_Lookup;
							break;
						case GUIDef.ControlType.CONTROL_TYPE_BOOL:
							fType = GUIDef.Control_Checkbox;
							break;
						case GUIDef.ControlType.CONTROL_TYPE_TEXT:
						default:
							fType = GUIDef.Control_Textbox;
							break;
					}
				}
			}

			return fType;
		}

		/// <summary>
		/// Stores the value the user typed or picked for a field under the key searchType_field_sv;
		/// for search type "x" and field "Tries" the key is "x_Tries_sv". getSearchValue builds the
		/// same key, so both must keep the same format.
		/// </summary>
		[AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.None)]
		public void SearchvalueChanged(string field, string searchValue, string searchType)
		{
			string sKey = searchType + "_" + field + "_sv";
			object sValue = Session[sKey];
			// Add on an absent key and indexer assignment on a present one end in the same session
			// entry; an entry holding null counts as absent.
			if ( sValue == null )
			{
				Session.Add(sKey, searchValue);
			}
			else
			{
				Session[sKey] = searchValue;
			}
		}

		/// <summary>
		/// Fills a drop-down for one of five fields, matched case-insensitively, with the list
		/// string from Prepare4DDL of the matching DataManipulation entry; any other field gives an
		/// empty list. When a stored search value exists it is appended after "#_#", so the client
		/// receives "list#_#value".
		/// </summary>
		[AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.None)]
		public string InitDDL4Search(string field, string searchType)
		{
			string result = "";
			lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];
			switch ( field.ToLower() )
			{				
				case "keytype":
					result = lpwebfrontend.DataManipulation.KeyType.Prepare4DDL();
					break;
				case "requesttype":
					result = lpwebfrontend.DataManipulation.RequestType.Prepare4DDL();
					break;
				case "result":
					result = lpwebfrontend.DataManipulation.RequestResult.Prepare4DDL();
					break;
				case "callertype":
					result = lpwebfrontend.DataManipulation.CallerType.Prepare4DDL();
					break;
				case "projectname":
					result = lpwebfrontend.DataManipulation.Projectname.Prepare4DDL();
					break;
			}
			if ( !string.IsNullOrEmpty(result) )
			{
				// The list has the form "text-|-value;text-|-value", and the value of its first
				// entry becomes the stored search value: "A-|-1;B-|-2" stores "1". Because this
				// runs before getSearchValue, a filled list always returns its first value as the
				// stored one.
				SearchvalueChanged(field, result.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries)[0].Split(new string[] { "-|-" }, StringSplitOptions.RemoveEmptyEntries)[1], searchType);
			}
			// Also reached for fields without a list; then result stays empty and the method
			// returns only "#_#" plus a previously stored value, for example "#_#5", or an empty
			// string.
			string storedValue = getSearchValue(field, searchType);
			if ( !string.IsNullOrEmpty(storedValue) )
			{
				result += "#_#" + storedValue;
			}

			return result;
		}
		/// <summary>
		/// Prepares lookup settings for the field in session through clLookup, passing empty
		/// strings and 1 for the remaining arguments; GetLookupResult later reads what the lookup
		/// produced.
		/// </summary>
		[AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.None)]
		public void PrepareLookup(string field)
		{
			clLookup.PrepareLookup(field, string.Empty, string.Empty, string.Empty, this.Session, 1);
		}

		/// <summary>
		/// Reads the clLookup stored under "LookupSettings" and returns its DisplayResult, so
		/// PrepareLookup has to run first in the same session.
		/// </summary>
		[AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.Read)]
		public string GetLookupResult(string field)
		{
			return (this.Session["LookupSettings"] as clLookup).DisplayResult;
		}
		#endregion

		/// <summary>
		/// Serialises a DropDownList into the same "text-|-value;..." format the Prepare4DDL lists
		/// use, merging items with equal text into one entry whose values are joined by "-,-".
		/// </summary>
		private String DropDownList2DDLString(DropDownList ddl)
		{
			string ddlString = "";
			ArrayList ddlItems = new ArrayList();
			for ( int i = 0; i < ddl.Items.Count; i++ )
			{
				ddlItems.Add(ddl.Items[i].Text + "-|-" + ddl.Items[i].Value);
			}
			for ( int i = 0; i < ddl.Items.Count; i++ )
			{
				// The text test is a substring search over the whole string built so far. For
				// items (A,1), (B,2), (A,3) the first two give "A-|-1;B-|-2". For the third, "A"
				// is found and "-|-3" is not, so "A-|-" becomes "A-|-3-,-", giving
				// "A-|-3-,-1;B-|-2". A value that is already present is not added again.
				if ( ddlString.IndexOf(ddl.Items[i].Text) != -1 )
				{
					if ( ddlString.IndexOf("-|-" + ddl.Items[i].Value) == -1 )
					{
						ddlString = ddlString.Replace(ddl.Items[i].Text + "-|-", ddl.Items[i].Text + "-|-" + ddl.Items[i].Value + "-,-");
					}
					else
					{
					}

				}
				else
				{
					// The ";" separator is written only between entries, never before the first
					// one.
					if ( ddlString.Length > 0 )
					{
						ddlString = ddlString + ";";
					}
					ddlString = ddlString + ddl.Items[i].Text + "-|-" + ddl.Items[i].Value;
				}
			}
			return ddlString;
		}
	

		#region SearchEngine
		/// <summary>
		/// Clears query, then appends WHERE-clause terms built from the inputs. It returns false
		/// with a localized message in error when a date, a Boolean value or a number does not
		/// convert, or when From lies after To. Any other exception is logged and also gives false,
		/// but leaves error unchanged. On true, query may still be empty when no filter was given.
		/// </summary>
		public static bool DoSearch(string searchType, string projectname, string customername, string reseller, string key, string dateFrom, string dateTo, string searchField, string searchCondition, string searchValue, ref string query, ref string error, LPWebFrontend lpwebfrontend, bool unusedKeys)
		{
			log.Debug("DoSearch called for searchType " + searchType);
			// customername, reseller, key and searchValue pass through ValidateString before they
			// are placed inside the quoted literals below; the date strings are only trimmed.
			customername = LPWebFrontend.ValidateString(customername.Trim());
			reseller = LPWebFrontend.ValidateString(reseller.Trim());
			key = LPWebFrontend.ValidateString(key.Trim());
			searchValue = LPWebFrontend.ValidateString(searchValue.Trim());
			dateFrom = dateFrom.Trim();
			dateTo = dateTo.Trim();
			// Address-list searches drop both dates, so no date term is added and the date checks
			// below receive empty strings.
			if ( searchType == clConst.SEARCH_TYPE_REPORT_ADDRESSLIST )
			{
				// no selection for date for AddressList-Search -> Searchtype = "r_al"
				dateFrom = "";
				dateTo = "";
			}
			searchField = searchField.Trim();
			query = "";

			searchValue = searchValue.Trim();
			try
			{
				// DateTime.MinValue marks a date that was not converted, so the From-after-To
				// check only fires when both dates were set; equal dates pass.
				System.DateTime dtFrom = DateTime.MinValue;
				System.DateTime dtTo = DateTime.MinValue;

				if ( lpwebfrontend.IsValidDate(dateFrom) )
				{
					dtFrom = lpwebfrontend.GetDateFromFormated(dateFrom, "");
				}
				else
				{
					log.Error("Error converting " + dateFrom + " to date.");
					error = SelvaLix.service.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, (int)SelvaLix.Impl.LanguageCollection.LI.From), SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, (int)SelvaLix.Impl.LanguageCollection.LI.Date));
					return false;
				}
				if ( lpwebfrontend.IsValidDate(dateTo) )
				{
					dtTo = lpwebfrontend.GetDateFromFormated(dateTo, "");
					// The message for From after To is assembled from three localized texts rather
					// than from an error key.
					if ( dtFrom != DateTime.MinValue && dtTo != DateTime.MinValue && dtFrom > dtTo )
					{
						error = "'" + SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, (int)SelvaLix.Impl.LanguageCollection.LI.From) + "' " +
								SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, (int)SelvaLix.Impl.LanguageCollection.LI.PrecedesOrInvalid) + " '" +
								SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, (int)SelvaLix.Impl.LanguageCollection.LI.To) + "'";
						return false;
					}
				}
				else
				{
					log.Error("Error converting " + dateTo + " to date.");
					error = SelvaLix.service.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, (int)SelvaLix.Impl.LanguageCollection.LI.To), SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, (int)SelvaLix.Impl.LanguageCollection.LI.Date));
					return false;
				}
				// The status line is rebuilt from sOrgStatus, so repeated searches do not pile up
				// date text. From alone gives "orig From d1", To alone gives "orig To d2", and
				// both give "orig From d1 To d2".
				if ( !string.IsNullOrEmpty(dateFrom) )
				{
					lpwebfrontend.sStatus = lpwebfrontend.sOrgStatus + " " + SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, (int)SelvaLix.Impl.LanguageCollection.LI.From) + " " + dateFrom;
				}
				if ( !string.IsNullOrEmpty(dateTo) )
				{
					if ( dateFrom != "" )
					{
						lpwebfrontend.sStatus += " " + SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, (int)SelvaLix.Impl.LanguageCollection.LI.To) + " " + dateTo;
					}
					else
					{
						lpwebfrontend.sStatus = lpwebfrontend.sOrgStatus + " " + SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, (int)SelvaLix.Impl.LanguageCollection.LI.To) + " " + dateTo;
					}
				}
				// The date terms use the time column of the alias chosen by the search type: R for
				// request module searches, vR for request reports, LVS for the licence module, and
				// vA.Created for everything else.
				if ( !string.IsNullOrEmpty(dateFrom) )
				{
					prepareSearchCondition(searchType, ref query);
					if ( searchType == clConst.SEARCH_TYPE_MODULEREQUESTS || searchType == clConst.SEARCH_TYPE_REPORT_ERRQUEST || searchType == "ea_r" )
					{
						query += "R.RequestTime >= " + lpwebfrontend.GetSQLDate(dtFrom);
					}
					else if (searchType == clConst.SEARCH_TYPE_REPORT_REQUEST_SUCCESSFUL || searchType.StartsWith(clConst.SEARCH_TYPE_REPORT_PRE_REQUEST))
					{
						query += "vR.RequestTime >= " + lpwebfrontend.GetSQLDate(dtFrom);
					}
					else if ( searchType == clConst.SEARCH_TYPE_MODULE_LICENSE )
					{
						query += "LVS.Created >= " + lpwebfrontend.GetSQLDate(dtFrom);
					}
					else
					{
						query += "vA.Created >= " + lpwebfrontend.GetSQLDate(dtFrom);
					}
				}
				if ( !string.IsNullOrEmpty(dateTo) )
				{
					prepareSearchCondition(searchType, ref query);
					if ( searchType == clConst.SEARCH_TYPE_MODULEREQUESTS || searchType == clConst.SEARCH_TYPE_REPORT_ERRQUEST )
					{
						// To is moved forward one day and compared with <=, so rows from the whole
						// To day match rather than only those up to its midnight.
						query += "R.RequestTime <= " + lpwebfrontend.GetSQLDate(dtTo.AddDays(1));
					}
					else if ( searchType == clConst.SEARCH_TYPE_REPORT_REQUEST_SUCCESSFUL || searchType.StartsWith(clConst.SEARCH_TYPE_REPORT_PRE_REQUEST) )
					{
						query += "vR.RequestTime <= " + lpwebfrontend.GetSQLDate(dtTo.AddDays(1));
					}
					else if ( searchType == clConst.SEARCH_TYPE_MODULE_LICENSE )
					{
						query += "LVS.Created <= " + lpwebfrontend.GetSQLDate(dtTo.AddDays(1));
					}
					else
					{
						query += "vA.Created <= " + lpwebfrontend.GetSQLDate(dtTo.AddDays(1));
					}
				}
			log.Debug("SearchEngine.DoSearch for Field " + searchField);

			// An empty searchField skips the field condition entirely; the project, key, customer,
			// reseller and unused-key terms still follow.
			if ( searchField != "" )
			{
				// bezString is the column as written into the SQL, qualified with the alias of the
				// search type. searchField keeps the bare name for the branch tests below, except
				// for country on the activation and licence modules, where both take the CI
				// prefix.
				string bezString = "";
				if ( searchType == clConst.SEARCH_TYPE_MODULEACTIVATIONS || searchType == clConst.SEARCH_TYPE_MODULE_LICENSE || searchType.StartsWith(clConst.SEARCH_TYPE_REPORT_PRE_ACTIVATION) || searchType.StartsWith(clConst.SEARCH_TYPE_REPORT_PRE_LICENSE) )
				{
					if ( searchField.ToLower() == "country" && ( searchType == clConst.SEARCH_TYPE_MODULEACTIVATIONS || searchType == clConst.SEARCH_TYPE_MODULE_LICENSE ) )
					{
						bezString = "CI." + searchField;
						searchField = "CI." + searchField;
					}
					else
						bezString = "vA." + searchField;

				}
				else if ( searchType == clConst.SEARCH_TYPE_MODULEREQUESTS || searchType == clConst.SEARCH_TYPE_REPORT_REQUEST_SUCCESSFUL || searchType.StartsWith(clConst.SEARCH_TYPE_REPORT_PRE_REQUEST) )
				{
					// Request module and error-request searches use the R alias, and the other
					// request searches use vR.
					if ( searchType == clConst.SEARCH_TYPE_MODULEREQUESTS || searchType == clConst.SEARCH_TYPE_REPORT_ERRQUEST )
						bezString = "R." + searchField;
					else
						bezString = "vR." + searchField;


					// When the Result value contains the whole list "105-,-104-,-103-,-102-,-101",
					// bezString becomes tblHistory_Result. The multi-value branch then wraps the
					// resulting terms in a vR.Result = 0 condition.
					if ( searchField.ToLower() == "result" && searchValue.IndexOf("105-,-104-,-103-,-102-,-101") > -1 )
					{
						bezString = "tblHistory_Result";
					}
				}
				else
				{
					bezString = searchField;
				}
				// For the lock and abuse flags, an empty value tests for empty or NULL, and the
				// negated form tests for non-empty or not NULL. Any other value must read as yes
				// or no and is turned into 1 or 0.
				if ( searchField == "IsLocked" || searchField == "IsAbused" )
				{
					if ( searchValue == "" )
					{
						if ( searchCondition == "<>" || searchCondition == "not like" )
						{
							prepareSearchCondition(searchType, ref query);
							query += "(" + bezString + "!='' OR " + bezString + " is not null)";
						}
						else
						{
							prepareSearchCondition(searchType, ref query);
							query += "(" + bezString + " " + searchCondition + " '' OR " + bezString + " is null)";
						}
					}
					else
					{
						// A value that both isStrYes and isStrNo reject ends the search with a
						// wrong-type error naming the Boolean type.
						if ( PelteLinMySQL.NET.SWUtil.isStrYes(searchValue) )
							searchValue = "1";
						else if ( PelteLinMySQL.NET.SWUtil.isStrNo(searchValue) )
							searchValue = "0";
						else
						{
							error = SelvaLix.service.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, (int)SelvaLix.Impl.LanguageCollection.LI.Value), SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, (int)SelvaLix.Impl.LanguageCollection.LI.Bool));
							return false;
						}
						if ( searchCondition == "=" || searchCondition == "like" )
						{
							// A NULL flag counts as 0, so "= no" gives "(col=0 OR col is null)"
							// and "<> no" gives "(col!=0 AND col is not null)". "<> yes" gives
							// "(col!=1 OR col is null)", so NULL rows are included there as well.
							if ( searchValue == "0" )
							{
								prepareSearchCondition(searchType, ref query);
								query += "(" + bezString + "=" + searchValue + " OR " + bezString + " is null)";
							}
							else
							{
								prepareSearchCondition(searchType, ref query);
								query += bezString + "=" + searchValue;
							}
						}
						else if ( searchCondition == "<>" || searchCondition == "not like" )
						{
							if ( searchValue == "0" )
							{
								prepareSearchCondition(searchType, ref query);
								query += "(" + bezString + "!=" + searchValue + " AND " + bezString + " is not null)";
							}
							else
							{
								prepareSearchCondition(searchType, ref query);
								query += "(" + bezString + "!=" + searchValue + " OR " + bezString + " is null)";
							}
						}
						else
						{
							// Conditions other than equal, like and their negations are placed
							// between column and value without spaces, as in "col>1".
							prepareSearchCondition(searchType, ref query);
							query += bezString + searchCondition + searchValue;
						}
					}
				}
				else if ( searchField == "Keytype" || searchField == "Requesttype" || searchField == "Result" )
				{
					try
					{
						// Keytype, Requesttype and Result are compared as integers; a failed
						// conversion anywhere in this block lands in the catch below and returns a
						// wrong-type error.
						if ( searchField == "Result" )
						{
							//Get the prefix for the field to prevent that an uninitialized field causes an exception because no join with R exists and only adress lists are searched for
							searchField = "vR." + searchField;
							//remove the '-' from input value to be able to search all values
							searchValue = searchValue.Replace("-", string.Empty);
						}
						if ( searchValue == "" )
						{
							if ( searchCondition == "<>" || searchCondition == "not like" )
							{
								prepareSearchCondition(searchType, ref query);
								query += "(" + bezString + "!='' OR " + bezString + " is not null)";
							}
							else
							{
								prepareSearchCondition(searchType, ref query);
								query += "(" + bezString + " " + searchCondition + " '' OR " + bezString + " is null)";
							}
						}
						else
						{
							// The value passes through GetSearchValueForUpdatedField before
							// parsing, and a comma in the returned value selects the multi-value
							// path.
							searchValue = lpwebfrontend.GetSearchValueForUpdatedField(searchField, searchValue);
							if ( searchValue.IndexOf(',') > -1 )  // entering more than one kind of requests kind of a 'OR' - connection
							{
								string innerquery = "";
								string dependingQuery = "";
								// Each comma-separated part becomes one term. Parts of the form
								// "name=value" go into dependingQuery against the named field, and
								// plain parts go into innerquery against bezString. Terms are
								// joined with OR, or with AND for negated conditions, so "<>" with
								// "1,2" reads "col!=1 AND col!=2".
								string[] requestTypes = searchValue.Split(',');
								for ( int i = 0; i < requestTypes.Length; i++ )
								{
									int requestType;
									string nameOfField = "";

									if ( requestTypes[i].IndexOf("=") > -1 )
									{
										//Check the searchType -> the method this method call belongs to call this method to prepare the restriction for the search
										//for different mothods is different.
										switch ( searchType )
										{
											case clConst.SEARCH_TYPE_MODULEACTIVATIONS:
												// The column prefix for the named field comes from
												// GetFieldPrefix, applied to the SQL of the module
												// or report the search type belongs to, with the
												// fallback alias as its third argument. A search
												// type not in this switch leaves the name without a
												// prefix.
												nameOfField = lpwebfrontend.GetFieldPrefix(lpwebfrontend.ActivationsSQL("", string.Empty, string.Empty, string.Empty), requestTypes[i].Split('=')[0].Trim(), "vA");
												break;
											case clConst.SEARCH_TYPE_MODULEREQUESTS:
												nameOfField = lpwebfrontend.GetFieldPrefix(lpwebfrontend.RequestsSQL, requestTypes[i].Split('=')[0].Trim(), "R");
												break;
											case clConst.SEARCH_TYPE_MODULE_LICENSE:
												nameOfField = lpwebfrontend.GetFieldPrefix(lpwebfrontend.LicenseFileSQLForDMAndReports("", string.Empty, string.Empty, string.Empty), requestTypes[i].Split('=')[0].Trim(), "L");
												break;
											case clConst.SEARCH_TYPE_REPORT_ADDRESSLIST:
												nameOfField = lpwebfrontend.GetFieldPrefix(lpwebfrontend.Report_AddressListSQL, requestTypes[i].Split('=')[0].Trim(), "C");
												break;
											case clConst.SEARCH_TYPE_REPORT_KEYLIST_ACTIVATION:
												nameOfField = lpwebfrontend.GetFieldPrefix(lpwebfrontend.Report_Keylist, requestTypes[i].Split('=')[0].Trim(), "vA");
												break;
											case clConst.SEARCH_TYPE_REPORT_REQUEST_SUCCESSFUL:
												nameOfField = lpwebfrontend.GetFieldPrefix(lpwebfrontend.Report_SuccessfulActivationsSQL, requestTypes[i].Split('=')[0].Trim(), "vR");
												break;
											case clConst.SEARCH_TYPE_REPORT_ACTIVATION_ERR:
												nameOfField = lpwebfrontend.GetFieldPrefix(lpwebfrontend.Report_ErroneousActivationsSQL, requestTypes[i].Split('=')[0].Trim(), "vA");
												break;
											case clConst.SEARCH_TYPE_REPORT_REQUESTPLAIN:
												nameOfField = lpwebfrontend.GetFieldPrefix(lpwebfrontend.Report_RequestsSQL, requestTypes[i].Split('=')[0].Trim(), "vR");
												break;
											case clConst.SEARCH_TYPE_REPORT_ERRQUEST:
												nameOfField = lpwebfrontend.GetFieldPrefix(lpwebfrontend.Report_ErroneousRequestsSQL, requestTypes[i].Split('=')[0].Trim(), "vR");
												break;
											case clConst.SEARCH_TYPE_REPORT_REQUEST_LOCKED:
												nameOfField = lpwebfrontend.GetFieldPrefix(lpwebfrontend.Report_LockedLicencesSQL, requestTypes[i].Split('=')[0].Trim(), "vR");
												break;
											case clConst.SEARCH_TYPE_REPORT_REQUEST_VERIFICATION:
												nameOfField = lpwebfrontend.GetFieldPrefix(lpwebfrontend.Report_LicenceVerificationChecksSQL, requestTypes[i].Split('=')[0].Trim(), "vR");
												break;
											case clConst.SEARCH_TYPE_REPORT_REQUEST_MOVES:
												nameOfField = lpwebfrontend.GetFieldPrefix(lpwebfrontend.Report_MovedLicencesSQL, requestTypes[i].Split('=')[0].Trim(), "vR");
												break;
											case clConst.SEARCH_TYPE_REPORT_REQUEST_SUCCESSFUL_REQUESTS:
												nameOfField = lpwebfrontend.GetFieldPrefix(lpwebfrontend.Report_SuccessfulRequestsSQL, requestTypes[i].Split('=')[0].Trim(), "vR");
												break;
											case clConst.SEARCH_TYPE_REPORT_REQUEST_REACTIVATIONS:
												nameOfField = lpwebfrontend.GetFieldPrefix(lpwebfrontend.Report_ReactivationsSQL, requestTypes[i].Split('=')[0].Trim(), "vR");
												break;
											case clConst.SEARCH_TYPE_REPORT_REQUEST_REUSEKEYS:
												nameOfField = lpwebfrontend.GetFieldPrefix(lpwebfrontend.Report_ReusedKeysSQL, requestTypes[i].Split('=')[0].Trim(), "vR");
												break;
											case clConst.SEARCH_TYPE_REPORT_LICENSE:
												nameOfField = lpwebfrontend.GetFieldPrefix(lpwebfrontend.LicenseFileSQLForDMAndReports("", string.Empty, string.Empty, string.Empty), requestTypes[i].Split('=')[0].Trim(), "L");
												break;
										}
										//Get the name of the field which is checked
										nameOfField += requestTypes[i].Split('=')[0].Trim();
										//get the searched value	
										if ( searchField == "Result" && !string.IsNullOrEmpty(lpwebfrontend.DataManipulation.RequestResult.ValueFromDepending(requestTypes[i].Split('=')[1].Trim())) )
										{
											requestType = Convert.ToInt32(lpwebfrontend.DataManipulation.RequestResult.ValueFromDepending(requestTypes[i].Split('=')[1].Trim()));
											ManipulationField dependingField = lpwebfrontend.DataManipulation.RequestResult.DependingFieldForValue(requestTypes[i].Split('=')[1].Trim());
											prepareSearchCondition(searchType, ref innerquery);
											dependingQuery += " " + dependingField.DataField + " = " + requestTypes[i].Split('=')[1].Trim();
										}
										else
										{
											requestType = Convert.ToInt32(requestTypes[i].Split('=')[1].Trim());
										}
										// The connector is added only when earlier text exists, so
										// the first term gets none; the comparison is appended
										// afterwards.
										if ( dependingQuery != "" )
										{
											if ( searchCondition == "<>" || searchCondition == "not like" )
											{
												dependingQuery += " AND ";
											}
											else
											{
												dependingQuery += " OR ";
											}
										}

										if ( searchCondition == "=" || searchCondition == "like" )
										{
											dependingQuery += nameOfField + "=" + requestType.ToString();
										}
										else if ( searchCondition == "<>" || searchCondition == "not like" )
										{
											dependingQuery += nameOfField + "!=" + requestType.ToString();
										}
										else
										{
											dependingQuery += nameOfField + searchCondition + requestType.ToString();
										}
									}
									else
									{
										nameOfField = bezString;
										if ( searchField == "Result" && !string.IsNullOrEmpty(lpwebfrontend.DataManipulation.RequestResult.ValueFromDepending(requestTypes[i])) )
										{
											requestType = Convert.ToInt32(lpwebfrontend.DataManipulation.RequestResult.ValueFromDepending(requestTypes[i]));
											ManipulationField dependingField = lpwebfrontend.DataManipulation.RequestResult.DependingFieldForValue(requestTypes[i]);
											prepareSearchCondition(searchType, ref innerquery);
											innerquery += " " + dependingField.DataField + " = " + requestTypes[i];
										}
										else
										{
											// Convert.ToInt32 on a non-numeric part throws and
											// ends the search through the catch with a wrong-type
											// error.
											requestType = Convert.ToInt32(requestTypes[i]);
										}
										if ( innerquery != "" )
										{
											if ( searchCondition == "<>" || searchCondition == "not like" )
											{
												innerquery += " AND ";
											}
											else
											{
												innerquery += " OR ";
											}
										}

										if ( searchCondition == "=" || searchCondition == "like" )
										{
											innerquery += nameOfField + "=" + requestType.ToString();
										}
										else if ( searchCondition == "<>" || searchCondition == "not like" )
										{
											innerquery += nameOfField + "!=" + requestType.ToString();
										}
										else
										{
											innerquery += nameOfField + searchCondition + requestType.ToString();
										}
									}
								}
								if ( innerquery != "" && dependingQuery != "" )
								{
									//Multiple results can be selected eg.101-,-102 and all results depending from 101 can be selected, too. thus the result plus the depending result can be selected
									//Searching for '101-,-100-,-101-,-102': WR.Result = 101 OR (WR.Result = 0 AND (RD.Reactivation = 201)) OR (WR.Result = 0 AND (RD.Reactivation = 202))
									innerquery = "(" + innerquery + ") OR (" + dependingQuery + ")";
								}
								if ( bezString.ToLower() == "tblhistory_result" ) //searching all failures and insuring there is a failure reason
								{
									innerquery = "vR.Result = 0 AND (" + innerquery + ")";
								}
								// The whole group is bracketed, so its OR terms stay together when
								// later terms are joined with AND.
								prepareSearchCondition(searchType, ref query);
								query += "(" + innerquery + ")";


							}
							else
							{
								int zahl;
								// searchField reads "vR.Result" here because the Result branch
								// above prefixed it; a resolvable value adds a depending-field
								// term before the main comparison.
								if ( searchField == "vR.Result" && !string.IsNullOrEmpty(lpwebfrontend.DataManipulation.RequestResult.ValueFromDepending(searchValue)) )
								{
									zahl = Convert.ToInt32(lpwebfrontend.DataManipulation.RequestResult.ValueFromDepending(searchValue));
									ManipulationField dependingField = lpwebfrontend.DataManipulation.RequestResult.DependingFieldForValue(searchValue);
									prepareSearchCondition(searchType, ref query);
									query += " " + dependingField.DataField + " = " + searchValue;
								}
								else
								{
									zahl = Convert.ToInt32(searchValue);
								}
								// Request type -1 does not filter on the column but on the
								// reactivation flag, with NULL read as 0: "=" gives
								// "ifnull(vR.IsReactivation, 0) = 1".
								if ( searchField.ToLower() == "requesttype" && zahl == -1 )
								{
									if ( searchCondition == "=" || searchCondition == "like" )
									{
										prepareSearchCondition(searchType, ref query);
										query += " ifnull(vR.IsReactivation, 0) = 1";
									}
									else if ( searchCondition == "<>" || searchCondition == "not like" )
									{
										prepareSearchCondition(searchType, ref query);
										query += " ifnull(vR.IsReactivation, 0) != 1";
									}
									else
									{
										prepareSearchCondition(searchType, ref query);
										query += " ifnull(vR.IsReactivation, 0) " + searchCondition + " 1";
									}
								}
								else
								{
									if ( searchCondition == "=" || searchCondition == "like" )
									{
										prepareSearchCondition(searchType, ref query);
										query += bezString + "=" + zahl.ToString();
									}
									else if ( searchCondition == "<>" || searchCondition == "not like" )
									{
										prepareSearchCondition(searchType, ref query);
										query += bezString + "!=" + zahl.ToString();
									}
									else
									{
										prepareSearchCondition(searchType, ref query);
										query += bezString + searchCondition + zahl.ToString();
									}
								}
							}
						}
					}
					catch ( Exception exceptSearchEngine )
					{
						log.Error("Error while searching for field " + searchField + ": ", exceptSearchEngine);
						error = SelvaLix.service.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type.extended", searchField, SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, (int)SelvaLix.Impl.LanguageCollection.LI.ExpectedType));
						return false;
					}
				}
				else if ( searchField == "Tries" || searchField == "MaxTries" || searchField == "Try" || searchField == "RunNo" || searchField == "FileVersion" || searchField == "CheckLicenceDays" || searchField == "Active" )
				{
					// For counter and number fields, an empty value tests for empty or NULL and
					// any other value must parse as an integer; "like" is treated as "=" and "not
					// like" as "!=".
					try
					{
						if ( searchValue == "" )
						{
							if ( searchCondition == "<>" || searchCondition == "not like" )
							{
								prepareSearchCondition(searchType, ref query);
								query += "(" + bezString + "!='' OR " + bezString + " is not null)";
							}
							else
							{
								prepareSearchCondition(searchType, ref query);
								query += "(" + bezString + " " + searchCondition + " '' OR " + bezString + " is null)";
							}
						}
						else
						{
							// The SQL receives the number as formatted by ToString, not the raw
							// input; "7a" throws here and produces the wrong-type error.
							int zahl = Convert.ToInt32(searchValue);

							if ( searchCondition == "=" || searchCondition == "like" )
							{
								prepareSearchCondition(searchType, ref query);
								query += bezString + "=" + zahl.ToString();
							}
							else if ( searchCondition == "<>" || searchCondition == "not like" )
							{
								prepareSearchCondition(searchType, ref query);
								query += bezString + "!=" + zahl.ToString();
							}
							else
							{
								prepareSearchCondition(searchType, ref query);
								query += bezString + searchCondition + zahl.ToString();
							}
						}
					}
					catch ( Exception exceptSearchEngine )
					{
						log.Error("Error while searching for field " + searchField + ": ", exceptSearchEngine);
						if ( searchField == "Keytype" || searchField == "Requesttype" || searchField == "Result" )
						{
							error = SelvaLix.service.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type.extended", searchField, SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, (int)SelvaLix.Impl.LanguageCollection.LI.ExpectedType));
							return false;
						}
						else
						{
							error = SelvaLix.service.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", searchField, SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, (int)SelvaLix.Impl.LanguageCollection.LI.ExpectedType));
							return false;
						}
					}
				}
				else if ( searchField == "ModuleID" || searchField == "Entrykey" || searchField == "LicenceID" || searchField == "TheKey" || searchField == "ExternalGroup" || searchField == "ExternalID" || searchField == "LPVersion" || searchField == "OEMname" || searchField == "Ticket" || searchField == "Hostname" || searchField == "IPAddress" || searchField == "AppVersion" || searchField == "CallerType" )
				{
					// Identifier and text fields are compared as N'' literals; LicenceID and
					// ModuleID first have their value rewritten.
					if ( searchField == "LicenceID" )
					{
						try
						{
							// A decimal licence ID is written as upper-case hexadecimal, so "255"
							// becomes "FF"; a value that does not parse stays as typed and is only
							// logged.
							int iLicenceID = Convert.ToInt32(searchValue, 10);
							searchValue = Convert.ToString(iLicenceID, 16).ToUpper();
						}
						catch ( Exception exceptSearchEngine )
						{
							log.Error("Error while searching for field " + searchField + ": ", exceptSearchEngine);
						}
					}
					else if ( searchField == "ModuleID" )  // user searches for Module names
					{
						// Module names or parts of IDs are resolved to module IDs: over all
						// projects when no project or "%" is selected, otherwise in the named
						// project only. The IDs are then joined with "-,-", so the split below
						// treats them as alternatives. No match, or an unknown project, leaves the
						// value empty and the empty-value condition is used instead.
						string moduleIDs = string.Empty;
						if ( string.IsNullOrEmpty(projectname) || projectname == "%" )
						{
							foreach ( SelvaLix.service.WebProject project in SelvaLix.service.ASConfiguration.Projects )
							{
								string tmp = project.getModuleIDsByPartOfIdOrName(searchValue);
								if ( !string.IsNullOrEmpty(tmp) )
								{
									log.Debug("Found module " + tmp + "(" + searchValue + ") in project " + project.ProjectDescription);
									moduleIDs += string.IsNullOrEmpty(moduleIDs) ? tmp : ", " + tmp;
								}
								else
								{
								}
							}
						}
						else
						{
							SelvaLix.service.WebProject project = SelvaLix.service.ASConfiguration.Projects.getProjectByIdOrDesc(projectname);
							if ( project != null )
							{
								log.Debug("Found selected project " + projectname + ", now looking for module " + searchValue);
								moduleIDs = project.getModuleIDsByPartOfIdOrName(searchValue);
							}
							else
							{
								log.Warn("Selected project " + projectname + " not found!");
							}
						}
						searchValue = moduleIDs.Replace(", ", "-,-");
					}
					// For an empty value, "<>" and "not like" test for non-empty or not NULL, and
					// the other conditions compare with N'' or test for NULL.
					if ( searchValue == "" )
					{
						if ( searchCondition == "not like" || searchCondition == "<>" )
						{
							prepareSearchCondition(searchType, ref query);
							query += "(" + bezString + " != N'' OR " + bezString + " is not null)";
						}
						else
						{
							prepareSearchCondition(searchType, ref query);
							query += "(" + bezString + " " + searchCondition + " N'' OR " + bezString + " is null)";
						}
					}
					else
					{
						// Each "-,-" part becomes one term joined by " or ". Because the query
						// then ends in "or ", prepareSearchCondition adds no AND, so IDs A and B
						// with "=" give "col = N'A' or col = N'B'".
						string[] searchStrings = searchValue.Split(new string[] { "-,-" }, StringSplitOptions.RemoveEmptyEntries);
						for ( int i = 0; i < searchStrings.Length; i++ )
						{
							string searchString = searchStrings[i];
							if ( i > 0 )
							{
								query += " or ";
							}
							if ( searchCondition == "=" || searchCondition == "<>" )
							{
								if ( searchCondition == "<>" )
								{
									prepareSearchCondition(searchType, ref query);
									query += bezString + " != N'" + searchString + "'";
								}
								else
								{
									prepareSearchCondition(searchType, ref query);
									query += bezString + " = N'" + searchString + "'";
								}
							}
							else if ( searchCondition == "like" || searchCondition == "not like" )
							{
								// For like conditions "*" works as a wildcard and the pattern is
								// always wrapped in "%": "ab*c" becomes "%ab%c%".
								searchString = searchString.Replace("*", "%");
								if ( !searchString.EndsWith("%") )
								{
									searchString += "%";
								}
								if ( !searchString.StartsWith("%") )
								{
									searchString = "%" + searchString;
								}
								prepareSearchCondition(searchType, ref query);
								query += bezString + " " + searchCondition + "(N'" + searchString + "')";
							}
							else
							{
								prepareSearchCondition(searchType, ref query);
								query += bezString + searchCondition + "N'" + searchString + "'";
							}
						}
					}
				}
				else if ( searchField == "FileDate" || searchField == "RequestTime" || searchField == "Created" || searchField == "Modified" || searchField == "LastDownloaded" || searchField == "LastUploaded" || searchField == "NextCheckLicence" )
				{
					// For date fields, "=" covers the whole day from its midnight up to the next,
					// "<>" covers everything outside that day, and other operators compare with
					// midnight of the given day. An empty value tests "=''" whatever the operator,
					// unless it is negated. A value GetDateFromFormated cannot convert ends in a
					// wrong-type date error, and this catch logs nothing.
					try
					{
						if ( searchValue == "" )
						{
							if ( searchCondition == "<>" || searchCondition == "not like" )
							{
								prepareSearchCondition(searchType, ref query);
								query += "(" + bezString + "!='' OR " + bezString + " is not null)";
							}
							else
							{
								prepareSearchCondition(searchType, ref query);
								query += "(" + bezString + "='' OR " + bezString + " is null)";
							}
						}
						else
						{
							System.DateTime dt = lpwebfrontend.GetDateFromFormated(searchValue, "");
							System.DateTime dt2 = dt.AddDays(1);

							if ( searchCondition == "=" || searchCondition == "like" )
							{
								prepareSearchCondition(searchType, ref query);
								query += bezString + " >= " + lpwebfrontend.GetSQLDate(dt) +
									" AND " + bezString + " < " + lpwebfrontend.GetSQLDate(dt2);
							}
							else if ( searchCondition == "<>" || searchCondition == "not like" )
							{
								prepareSearchCondition(searchType, ref query);
								query += "(" + bezString + " < " + lpwebfrontend.GetSQLDate(dt) +
									" OR " + bezString + " >= " + lpwebfrontend.GetSQLDate(dt2) + ")";
							}
							else
							{
								prepareSearchCondition(searchType, ref query);
								query += bezString + searchCondition + lpwebfrontend.GetSQLDate(dt);
							}
						}
					}
					catch
					{
						error = SelvaLix.service.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", searchField, SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, (int)SelvaLix.Impl.LanguageCollection.LI.Date));
						return false;
					}
				}
				else if ( searchField == "Projectname" )
				{
					// An empty project name tests for empty or NULL; otherwise findProjects
					// resolves the value using the chosen condition.
					if ( searchValue == "" )
					{
						if ( searchCondition == "not like" || searchCondition == "<>" )
						{
							prepareSearchCondition(searchType, ref query);
							query += "(" + bezString + "!=N'' OR " + bezString + " is not null)";
						}
						else
						{
							prepareSearchCondition(searchType, ref query);
							query += "(" + bezString + " " + searchCondition + " N'' OR " + bezString + " is null)";
						}
					}
					else
					{
						SelvaLix.service.WebProjects projects = null;
						try
						{
							projects = lpwebfrontend.findProjects(searchValue, searchCondition);
						}
						catch ( Exception exceptSearchEngine )
						{
							log.Error("Error while searching for field " + searchField + ": ", exceptSearchEngine);
						}
						// Matching projects are joined by OR as exact name comparisons inside one
						// bracket; with no match, the raw value is compared with the chosen
						// condition as a plain quoted literal.
						if ( projects.Count > 0 )
						{
							prepareSearchCondition(searchType, ref query);
							query += "(";
							for ( int i = 0; i < projects.Count; i++ )
							{
								if ( i > 0 )
								{
									query += " OR ";
								}
								query += bezString + " = N'" + ( projects[i] as SelvaLix.service.WebProject ).Projectname + "'";
							}
							query += ")";
						}
						else
						{
							prepareSearchCondition(searchType, ref query);
							query += bezString + " " + searchCondition + " '" + searchValue + "'";
						}
					}
				}
				else if ( searchField.ToLower() == "thereseller" || searchField.ToLower() == "companynamereseller" || searchField.ToLower() == "reseller" )
				{
					// Request searches compare R.Reseller or vR.Reseller, while other types accept
					// a match on either vR.Reseller or vR.CompanyNameReseller. When the lowercased
					// condition equals clConst.SELECT_STR_LK or SELECT_STR_NLK, the value is
					// wrapped in "%"; an empty value compares with N''.
					prepareSearchCondition(searchType, ref query);
					if ( searchType == clConst.SEARCH_TYPE_MODULEREQUESTS || searchType == clConst.SEARCH_TYPE_REPORT_ERRQUEST )
					{
						query += "R.Reseller " + searchCondition + (string.IsNullOrEmpty(searchValue) ? " N''" : " N'" + (clConst.SELECT_STR_LK == searchCondition.ToLower() || clConst.SELECT_STR_NLK == searchCondition.ToLower() ? "%" + searchValue + "%" : searchValue) + "'");
					}
					else if ( searchType == clConst.SEARCH_TYPE_REPORT_REQUEST_SUCCESSFUL || searchType.StartsWith(clConst.SEARCH_TYPE_REPORT_PRE_REQUEST) )
					{
						query += "vR.Reseller " + searchCondition + (string.IsNullOrEmpty(searchValue) ? " N''" : " N'" + (clConst.SELECT_STR_LK == searchCondition.ToLower() || clConst.SELECT_STR_NLK == searchCondition.ToLower() ? "%" + searchValue + "%" : searchValue) + "'");
					}
					else
					{
						query += "(vR.Reseller " + searchCondition + (string.IsNullOrEmpty(searchValue) ? " N''" : " N'" + (clConst.SELECT_STR_LK == searchCondition.ToLower() || clConst.SELECT_STR_NLK == searchCondition.ToLower() ? "%" + searchValue + "%" : searchValue) + "'") + "OR vR.CompanyNameReseller " + searchCondition + (string.IsNullOrEmpty(searchValue) ? " N''" : " N'" + (clConst.SELECT_STR_LK == searchCondition.ToLower() || clConst.SELECT_STR_NLK == searchCondition.ToLower() ? "%" + searchValue + "%" : searchValue) + "'") + ")";
					}
				}
				else if ( searchField.ToLower() == "customername" || searchField.ToLower() == "companyname" )
				{
					// Customer fields follow the same pattern, using C.CompanyName for the address
					// list and either vR.Customername or vR.CompanyName for the remaining types.
					prepareSearchCondition(searchType, ref query);
					if ( searchType == clConst.SEARCH_TYPE_MODULEREQUESTS || searchType == clConst.SEARCH_TYPE_REPORT_ERRQUEST )
					{
						query += "R.Customername " + searchCondition + (string.IsNullOrEmpty(searchValue) ? " N''" : " N'" + (clConst.SELECT_STR_LK == searchCondition.ToLower() || clConst.SELECT_STR_NLK == searchCondition.ToLower() ? "%" + searchValue + "%" : searchValue) + "'");
					}
					else if ( searchType == clConst.SEARCH_TYPE_REPORT_REQUEST_SUCCESSFUL || searchType.StartsWith(clConst.SEARCH_TYPE_REPORT_PRE_REQUEST) )
					{
						query += "vR.Customername " + searchCondition + (string.IsNullOrEmpty(searchValue) ? " N''" : " N'" + (clConst.SELECT_STR_LK == searchCondition.ToLower() || clConst.SELECT_STR_NLK == searchCondition.ToLower() ? "%" + searchValue + "%" : searchValue) + "'");
					}
					else if ( searchType == clConst.SEARCH_TYPE_REPORT_ADDRESSLIST )
					{
						query += "C.CompanyName " + searchCondition + (string.IsNullOrEmpty(searchValue) ? " N''" : " N'" + (clConst.SELECT_STR_LK == searchCondition.ToLower() || clConst.SELECT_STR_NLK == searchCondition.ToLower() ? "%" + searchValue + "%" : searchValue) + "'");
					}
					else
					{
						query += "(vR.Customername " + searchCondition + (string.IsNullOrEmpty(searchValue) ? " N''" : " N'" + (clConst.SELECT_STR_LK == searchCondition.ToLower() || clConst.SELECT_STR_NLK == searchCondition.ToLower() ? "%" + searchValue + "%" : searchValue) + "'") + "OR vR.CompanyName " + searchCondition + (string.IsNullOrEmpty(searchValue) ? " N''" : " N'" + (clConst.SELECT_STR_LK == searchCondition.ToLower() || clConst.SELECT_STR_NLK == searchCondition.ToLower() ? "%" + searchValue + "%" : searchValue) + "'") + ")";
					}
				}
				else if ( searchField.ToLower() == "email" ) // special handling depending on type for email address	
				{
					// E-mail searches use CI.eMail for the activation module and C.eMail for the
					// address list; for the remaining types a match in any of three vA columns is
					// enough, with NULL read as ''.
					prepareSearchCondition(searchType, ref query);
					if ( searchType == clConst.SEARCH_TYPE_MODULEREQUESTS || searchType == clConst.SEARCH_TYPE_REPORT_ERRQUEST )
					{
						query += "R.eMail " + searchCondition + (string.IsNullOrEmpty(searchValue) ? " N''" : " N'" + (clConst.SELECT_STR_LK == searchCondition.ToLower() || clConst.SELECT_STR_NLK == searchCondition.ToLower() ? "%" + searchValue + "%" : searchValue) + "'");
					}
					else if ( searchType == clConst.SEARCH_TYPE_REPORT_REQUEST_SUCCESSFUL || searchType.StartsWith(clConst.SEARCH_TYPE_REPORT_PRE_REQUEST) )
					{
						query += "vR.eMail " + searchCondition + (string.IsNullOrEmpty(searchValue) ? " N''" : " N'" + (clConst.SELECT_STR_LK == searchCondition.ToLower() || clConst.SELECT_STR_NLK == searchCondition.ToLower() ? "%" + searchValue + "%" : searchValue) + "'");
					}
					else if ( searchType == clConst.SEARCH_TYPE_REPORT_ADDRESSLIST )
					{
						query += "C.eMail " + searchCondition + (string.IsNullOrEmpty(searchValue) ? " N''" : " N'" + (clConst.SELECT_STR_LK == searchCondition.ToLower() || clConst.SELECT_STR_NLK == searchCondition.ToLower() ? "%" + searchValue + "%" : searchValue) + "'");
					}
					else if ( searchType == clConst.SEARCH_TYPE_MODULEACTIVATIONS )
					{
						query += " CI.eMail " + searchCondition + (string.IsNullOrEmpty(searchValue) ? " N''" : " N'" + (clConst.SELECT_STR_LK == searchCondition.ToLower() || clConst.SELECT_STR_NLK == searchCondition.ToLower() ? "%" + searchValue + "%" : searchValue) + "'");
					}
					else
					{

						query += "(ifnull(vA.eMail,'') " + searchCondition + (string.IsNullOrEmpty(searchValue) ? " N''" : " N'" + (clConst.SELECT_STR_LK == searchCondition.ToLower() || clConst.SELECT_STR_NLK == searchCondition.ToLower() ? "%" + searchValue + "%" : searchValue) + "'") +
							" OR ifnull(vA.eMailCustomer,'') " + searchCondition + (string.IsNullOrEmpty(searchValue) ? " N''" : " N'" + (clConst.SELECT_STR_LK == searchCondition.ToLower() || clConst.SELECT_STR_NLK == searchCondition.ToLower() ? "%" + searchValue + "%" : searchValue) + "'") +
							" OR ifnull(vA.eMailReseller,'') " + searchCondition + (string.IsNullOrEmpty(searchValue) ? " N''" : " N'" + (clConst.SELECT_STR_LK == searchCondition.ToLower() || clConst.SELECT_STR_NLK == searchCondition.ToLower() ? "%" + searchValue + "%" : searchValue) + "'") + ")";
					}
				}
				else
				{

					// Any other field is used by its name as given, with the same N'' literal and
					// "%" rules as above.
					prepareSearchCondition(searchType, ref query);
					query += searchField + " " + searchCondition + (string.IsNullOrEmpty(searchValue) ? " N''" : " N'" + (clConst.SELECT_STR_LK == searchCondition.ToLower() || clConst.SELECT_STR_NLK == searchCondition.ToLower() ? "%" + searchValue + "%" : searchValue) + "'");

				}
			}
			// The project filter is an exact match on the project column of the alias for the
			// search type; an empty name or "%" means all projects.
			if ( projectname != "" && projectname != "%" )
			{
				log.Debug("SearchEngine.DoSearch for Project");
				if ( searchType == clConst.SEARCH_TYPE_MODULEACTIVATIONS || searchType == clConst.SEARCH_TYPE_MODULE_LICENSE || searchType == clConst.SEARCH_TYPE_REPORT_KEYLIST_ACTIVATION || searchType == clConst.SEARCH_TYPE_REPORT_ACTIVATION_ERR || searchType == clConst.SEARCH_TYPE_REPORT_LICENSE )
				{
					prepareSearchCondition(searchType, ref query);
					query += "vA.Projectname = N'" + projectname + "'";
				}
				else if ( searchType == clConst.SEARCH_TYPE_REPORT_ADDRESSLIST )
				{
					prepareSearchCondition(searchType, ref query);
					query += "C.Projectname = N'" + projectname + "'";
				}
				else if ( searchType == clConst.SEARCH_TYPE_MODULEREQUESTS || searchType == clConst.SEARCH_TYPE_REPORT_ERRQUEST )
				{
					prepareSearchCondition(searchType, ref query);
					query += "R.Projectname = N'" + projectname + "'";
				}
				else
				{
					prepareSearchCondition(searchType, ref query);
					query += "vR.Projectname = N'" + projectname + "'";
				}

			}
			// The key filter is a substring match, "%key%", on the key column of the alias; the
			// two vA forms differ only in letter case.
			if ( key != "" )
			{
				log.Debug("SearchEngine.DoSearch for Entrykey");
				if ( searchType == clConst.SEARCH_TYPE_MODULEACTIVATIONS || searchType == clConst.SEARCH_TYPE_MODULE_LICENSE || searchType == clConst.SEARCH_TYPE_REPORT_KEYLIST_ACTIVATION || searchType == clConst.SEARCH_TYPE_REPORT_ACTIVATION_ERR || searchType == clConst.SEARCH_TYPE_REPORT_LICENSE )
				{
					prepareSearchCondition(searchType, ref query);
					if ( searchType == clConst.SEARCH_TYPE_MODULEACTIVATIONS ) query += "vA.entrykey like N'%" + key + "%'"; else query += "vA.Entrykey like N'%" + key + "%'";
				}
				else if ( searchType == clConst.SEARCH_TYPE_REPORT_ADDRESSLIST )
				{
					prepareSearchCondition(searchType, ref query);
					query += "C.EntryKey like N'%" + key + "%'";
				}
				else if ( searchType == clConst.SEARCH_TYPE_MODULEREQUESTS || searchType == clConst.SEARCH_TYPE_REPORT_ERRQUEST )
				{
					prepareSearchCondition(searchType, ref query);
					query += "R.TheKey like N'%" + key + "%'";
				}
				else
				{
					prepareSearchCondition(searchType, ref query);
					query += "vR.TheKey like N'%" + key + "%'";
				}
			}
			// The separate customer and reseller inputs match with "%value%": either of two name
			// columns for request searches, x columns for the licence report, and CI, CIR or vA
			// columns for activation and licence searches.
			if ( searchType == clConst.SEARCH_TYPE_MODULEREQUESTS || searchType.StartsWith(clConst.SEARCH_TYPE_REPORT_PRE_REQUEST) || searchType == clConst.SEARCH_TYPE_REPORT_REQUEST_SUCCESSFUL )
			{
				if ( customername != "" )
				{
					log.Debug("SearchEngine.DoSearch for CustomerName");
					prepareSearchCondition(searchType, ref query);
					if ( searchType == clConst.SEARCH_TYPE_MODULEREQUESTS || searchType == clConst.SEARCH_TYPE_REPORT_ERRQUEST )
						query += "(R.Customername like N'%" + customername + "%' or R.CompanyName like N'%" + customername + "%')";
					else
						query += "(vR.Customername like N'%" + customername + "%' or vR.CompanyName like N'%" + customername + "%')";
				}
				if ( reseller != "" )
				{
					log.Debug("SearchEngine.DoSearch for Reseller");
					prepareSearchCondition(searchType, ref query);
					if ( searchType == clConst.SEARCH_TYPE_MODULEREQUESTS || searchType == clConst.SEARCH_TYPE_REPORT_ERRQUEST )
						query += "(R.Reseller like N'%" + reseller + "%' or R.CompanyNameReseller like N'%" + reseller + "%')";
					else
						query += "(vR.Reseller like N'%" + reseller + "%' or vR.CompanyNameReseller like N'%" + reseller + "%')";
				}
			}
			else if ( searchType == clConst.SEARCH_TYPE_REPORT_LICENSE )
			{
				if ( customername != "" )
				{
					log.Debug("SearchEngine.DoSearch for CustomerName");
					prepareSearchCondition(searchType, ref query);
					query += "(x.CompanyName like '%" + customername + "%')";
				}
				if ( reseller != "" )
				{
					log.Debug("SearchEngine.DoSearch for Reseller");
					prepareSearchCondition(searchType, ref query);
					query += "(x.CompanyNameReseller like '%" + reseller + "%')";
				}
			}
			else
			{

				if ( customername != "" )
				{
					if ( searchType == clConst.SEARCH_TYPE_MODULE_LICENSE || searchType == clConst.SEARCH_TYPE_MODULEACTIVATIONS )
					{
						log.Debug("SearchEngine.DoSearch for CustomerName");
						prepareSearchCondition(searchType, ref query);
						query += "(CI.CompanyName like N'%" + customername + "%')";
					}
					else
					{
						log.Debug("SearchEngine.DoSearch for CustomerName");
						prepareSearchCondition(searchType, ref query);
						query += "(vA.CompanyName like N'%" + customername + "%')";
					}
				}
				if ( reseller != "" )
				{
					if ( searchType == clConst.SEARCH_TYPE_MODULEACTIVATIONS )
					{
						log.Debug("SearchEngine.DoSearch for Reseller");
						prepareSearchCondition(searchType, ref query);
						query += "(CIR.CompanyName like N'%" + reseller + "%')";
					}
					else
					{
						log.Debug("SearchEngine.DoSearch for Reseller");
						prepareSearchCondition(searchType, ref query);
						query += "(vA.CompanyNameReseller like N'%" + reseller + "%')";
					}
				}
			}
			// For unused keys, NULL Tries counts as 0 and NULL MaxTries as 1, so a key matches
			// when never tried or tried fewer times than allowed. Tries 2 with MaxTries 3 matches,
			// 3 with 3 does not, and both NULL gives 0 = 0 and matches.
			if ( unusedKeys )
			{
				prepareSearchCondition(searchType, ref query);
				if ( searchType == clConst.SEARCH_TYPE_MODULEREQUESTS || searchType.StartsWith(clConst.SEARCH_TYPE_REPORT_PRE_REQUEST) || searchType == clConst.SEARCH_TYPE_REPORT_REQUEST_SUCCESSFUL )
				{
					if ( searchType == clConst.SEARCH_TYPE_MODULEREQUESTS || searchType == clConst.SEARCH_TYPE_REPORT_ERRQUEST )
						query += "(ifnull(R.Tries, 0) = 0 or ifnull(R.MaxTries, 1) > ifnull(R.Tries, 0))";
					else
						query += "(ifnull(vR.Tries, 0) = 0 or ifnull(vR.MaxTries, 1) > ifnull(vR.Tries, 0))";
				}
				else
				{
					query += "(ifnull(vA.Tries, 0) = 0 or ifnull(vA.MaxTries, 1) > ifnull(vA.Tries, 0))";
				}
			}
			}
			catch ( Exception exceptSearchEngine )
			{
				// Any exception not caught inside a branch ends here; the method returns false
				// without setting error, so callers cannot rely on error being filled.
				log.Error("SearchEngine.DoSearch causes an exception: ", exceptSearchEngine);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Appends the connector for the next term. An empty query gets " AND " for the activation
		/// and licence modules, so that fragment must follow SQL that already has a WHERE clause;
		/// all other types get " WHERE ". A non-empty query gets " AND " unless it already ends in
		/// "and ", "or " or "where ".
		/// </summary>
		private static void prepareSearchCondition(string searchType, ref string query)
		{
			log.Debug("SearchEngine.prepareSearchCondition called for " + searchType);
			switch ( query )
			{
				case "":
					switch ( searchType )
					{
						case clConst.SEARCH_TYPE_MODULEACTIVATIONS:
						case clConst.SEARCH_TYPE_MODULE_LICENSE:
							query += " AND ";
							break;
						case clConst.SEARCH_TYPE_MODULEREQUESTS:
							query += " WHERE ";
							break;
						default:
							query += " WHERE ";
							break;
					}
					break;
				default:
					//if it is not the last entry and the previous entry is not 'and' or 'or' add a and condition otherwise no connector needed
					if ( query.Substring(query.Length - 4, 4).ToLower() != "and " && query.Substring(query.Length - 3, 3).ToLower() != "or " && query.Substring(query.Length - 6, 6).ToLower() != "where " )
					{
						query += " AND ";
					}
					break;
			}
		}
		#endregion

		/// <summary>
		/// Returns the value that SearchvalueChanged or InitDDL4Search stored under
		/// searchType_field_sv, or an empty string when nothing or an empty value is stored; fType
		/// holds that value, not a control type.
		/// </summary>
		public string getSearchValue(string field, string searchType)
		{
			string sKey = searchType + "_" + field + "_sv";
			string fType = string.Empty;
			object sValue = Session[sKey];
			if ( sValue != null )
			{
				if ( !string.IsNullOrEmpty(sValue.ToString()) )
				{
					fType = sValue.ToString();
				}
			}
			return fType;
		}
	}
}
