/*
 * Holds one request record whose columns are declared by the WASRequests constructor against
 * tblWASRequest, together with a collection of Instcode child rows linked through idxWASRequest.
 * Codes enter either from a semicolon-separated string (insertInstcodes) or from tblInstcode
 * (readInstcodes), and storeAllData writes them back after tagging them with this record's
 * IDString. The matches overloads compare two requests by their codes or by the reactivation flag,
 * and WASRequests uses them to prune a list of candidate requests in place. WASRequests also marks
 * active tblHistory rows of its requests as inactive. builddLPAdvResult copies the record into an
 * LPAdvRequest, loading codes first if none are held.
 */
using System;
using System.Reflection;
using System.Collections;

using PelteLin.NET;

using log4net;

namespace LpWeb
{
	public class WASRequest : PelteLinObject
	{
		/// <summary>
		/// Child code rows of this request. It starts empty, insertInstcodes appends to it, and
		/// readInstcodes replaces it with a fresh collection.
		/// </summary>
		private Instcodes instcodes ;

		public WASRequest ()
		{
			InitBlock ();
			instcodes = new Instcodes();
		}
		private void InitBlock ()
		{
		}

		/// <summary>
		/// Appends one Instcode per ';'-separated piece and numbers Code from 1 in string order, so
		/// "A;B" gives Code 1 = "A" and Code 2 = "B". Empty pieces still become rows: "A;;B" gives
		/// three. Nothing reaches the database until storeAllData runs. The method always returns
		/// true.
		/// </summary>
		public bool insertInstcodes(string codes)
		{
			bool b = true;

			string[] codes2 = codes.Split(';');
			for(int i=0; i<codes2.Length; i++)
			{
				Instcode ic = new Instcode();
				ic.initObject(instcodes);
				instcodes.Add(ic);

				// The parent id is copied as it stands at call time; storeAllData links the
				// children to IDString again before saving.
				ic.getFieldByName("idxWASRequest").AsInteger = getFieldByName("idWASRequest").AsInteger;
				ic.getFieldByName("Code").AsInteger = i + 1;
				ic.getFieldByName("Instcode").AsString = codes2[i];
			}


			return b;
		}
		
		/// <summary>
		/// Returns the result of readInstcodes; because b starts true, that step always runs.
		/// </summary>
		public bool readAllData(SJDBProperty dbp)
		{
			bool b = true;
			if (b)
			{
				b = readInstcodes(dbp);
			}
			return b;
		}

		/// <summary>
		/// Replaces the held codes with the rows of tblInstcode for this record's IDString. The old
		/// collection is dropped before the query runs, so after a failure the object holds the
		/// new, possibly empty collection. Failures and exceptions are logged and give false.
		/// </summary>
		public bool readInstcodes(SJDBProperty dbp)
		{
			bool b = false;

			try 
			{
				this.instcodes = new Instcodes();
				string strWhere = "select * from tblInstcode where idxWASRequest = " + IDString;
				if (instcodes.readCollFromDB(dbp, strWhere)) 
				{
					b = true;
				} 
				else 
				{
					log.Error("WASRequest.readInstcodes()...   failed!");
				}
			} 
			catch (Exception e) 
			{
				log.Error("WASRequest.readInstcodes() failed.", e);
			}

			return b;
		}

        /// <summary>
        /// Returns the highest Code among the loaded codes, or 0 when none are loaded. After
        /// insertInstcodes("A;B;C") on an empty collection the result is 3.
        /// </summary>
        public int getMaxInstcodetype()
        {
            int iMaxInstCodeType = 0;
            for (int i = 0; i < instcodes.Count; i++)
            {
                Instcode thecode = (Instcode)instcodes[i];
                int iCode = thecode.getFieldByName("Code").AsInteger;
                if (iCode > iMaxInstCodeType)
                {
                    iMaxInstCodeType = iCode;
                }
            }
            return iMaxInstCodeType;
        }
		
		/// <summary>
		/// Passes the link column and this record's IDString to the collection, then stores it. The
		/// method returns false only when the store fails.
		/// </summary>
		public bool storeAllData(SJDBProperty dbp)
		{
			log.Debug("called WASRequest.storeAllData()...");

			bool b = true;

			this.instcodes.integrateToFamily("idxWASRequest", IDString);
			if (!this.instcodes.storeCollInDB(dbp))
			{
				log.Error("WASRequest.storeAllData: Saving of Instcodes failed.");
				b = false;
			}
			return b;
		}

		/**
		 * @param code	  0: Instcode, Instcode1, ...
		 *				  1: ALVSName
		 *				  2: OEMName
		 *				101: WIN codes
		 *				102: UNIX, IBM-iSeries
		 */
		public string getInstcode(int code)
		{
			// The result comes straight from the collection's getCode; the empty string set first
			// is always overwritten.
			string instcode = "";
			instcode = this.instcodes.getCode(code);
			return instcode;
		}

        /// <summary>
        /// Compares this record's codes against act, with the type list, the minimum count and the
        /// local-code flag passed through unchanged.
        /// </summary>
        public bool matches(WASRequest act, ArrayList alCheckInstCodeTypes, int iMinIdenticalInstcodes, bool ignoreLocalInstCodes)
        {
            bool bMatches = instcodes.checkSameInstcodes(act, alCheckInstCodeTypes, iMinIdenticalInstcodes, ignoreLocalInstCodes);
            return bMatches;
        }

		/// <summary>
		/// The decision uses this record's UsedInstCodeType. If it is nonzero, the result is true
		/// only when this record's code of that type is non-empty and equals req's code of the same
		/// type, ignoring case: type 1 with "abc" against "ABC" gives true, and an empty own code
		/// gives false. If it is 0, req is not looked at and the result is this record's
		/// IsReactivation flag.
		/// </summary>
		public bool matches(WASRequest req)
		{
			bool ret = false;

            bool isReactivation = getFieldByName("IsReactivation").AsBoolean;
            int iCodeType = getFieldByName("UsedInstCodeType").AsInteger;

            if (iCodeType != 0)
            {
                string sMyInstCode = instcodes.getCode(iCodeType);
                if (! String.IsNullOrEmpty(sMyInstCode))
                {
                    string sCodeToCheck = req.instcodes.getCode(iCodeType);
                    if (sCodeToCheck.Equals(sMyInstCode, StringComparison.InvariantCultureIgnoreCase))
                    {
                        ret = true;
                    }
                    else
                    {
                        ret = false;
                    }
                }
                else
                {
                    ret = false;
                }
            }
            else
            {
                ret = isReactivation;
            }

			return ret;
		}

		/// <summary>
		/// Codes are read lazily when none are held. The read's result is ignored, so if it fails
		/// InstCodes is built from an empty collection.
		/// </summary>
		public LPAdvRequest builddLPAdvResult(int reqType, SJDBProperty dbp)
		{
			if (instcodes.Count == 0)
			{
				readInstcodes(dbp);
			}

			LPAdvRequest r = new LPAdvRequest();
			r.Additional = getFieldByName("Additional").AsString;
			r.AppVersion = getFieldByName("AppVersion").AsString;
			r.Code = getFieldByName("Code").AsString;
			r.Customername = getFieldByName("Customername").AsString;
			r.Domain = getFieldByName("Domain").AsString;
			r.DownloadMode = getFieldByName("DownloadMode").AsInteger;
			r.EMailAdr = getFieldByName("eMail").AsString;
			r.EntryKey = getFieldByName("TheKey").AsString;
			r.Hostname = getFieldByName("Hostname").AsString;
			r.InstCodes = instcodes.getInstCodeString();
			r.LVSName = getFieldByName("LVSName").AsString;
			r.Modulename = getFieldByName("ModuleId").AsString;
			r.OEMName = getFieldByName("OEMName").AsString;
			r.OS = getFieldByName("OS").AsString;
			r.Projectname = getFieldByName("Projectname").AsString;
			r.Reseller = getFieldByName("Reseller").AsString;
			r.Requesttype = reqType;
			r.RunNo = getFieldByName("RunNo").AsInteger;
			r.SystemID = getFieldByName("SystemID").AsString;
			r.Username = getFieldByName("Username").AsString;

			return r;
		}

		/// <summary>
		/// One logger is shared by all WASRequest instances.
		/// </summary>
		static private ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType); 
		
	}


	/// <summary>
	/// Collection of WASRequest records. A throwaway instance supplies the item type, and the casts
	/// to WASRequest below rely on that.
	/// </summary>
	public class WASRequests : PelteLinObjects 
	{

		public WASRequests() : base(new WASRequest().GetType())
		{
			InitBlock();

			// Each add registers one column of tblWASRequest with its type. Only idWASRequest and
			// idxHistory pass false as the fourth argument; all other columns pass true.
			FieldDefs.Tablename = "tblWASRequest";
			FieldDefs.add("idWASRequest"		, PelteLin.NET.PelteLinDefinitionTypes.dbInt, 4, false);
			FieldDefs.add("Projectname"			, PelteLin.NET.PelteLinDefinitionTypes.dbChar, 1, true, 50);
			FieldDefs.add("LicenceID"			, PelteLin.NET.PelteLinDefinitionTypes.dbChar, 1, true, 255);
			FieldDefs.add("eMail"				, PelteLin.NET.PelteLinDefinitionTypes.dbChar, 1, true, 255);
			FieldDefs.add("TheKey"				, PelteLin.NET.PelteLinDefinitionTypes.dbChar, 1, true, 255);
			FieldDefs.add("FileVersion"			, PelteLin.NET.PelteLinDefinitionTypes.dbInt, 1, true);
			FieldDefs.add("FileDate"			, PelteLin.NET.PelteLinDefinitionTypes.dbDateTime, 1, true);
			FieldDefs.add("LPVersion"			, PelteLin.NET.PelteLinDefinitionTypes.dbChar, 1, true, 50);
			FieldDefs.add("Customername"		, PelteLin.NET.PelteLinDefinitionTypes.dbChar, 1, true, 255);
			FieldDefs.add("OEMname"				, PelteLin.NET.PelteLinDefinitionTypes.dbChar, 1, true, 255);
			FieldDefs.add("RunNo"				, PelteLin.NET.PelteLinDefinitionTypes.dbInt, 1, true);
			FieldDefs.add("ModuleID"			, PelteLin.NET.PelteLinDefinitionTypes.dbChar, 1, true, 50);
			FieldDefs.add("IPAddress"			, PelteLin.NET.PelteLinDefinitionTypes.dbChar, 1, true, 50);
			FieldDefs.add("RequestTime"			, PelteLin.NET.PelteLinDefinitionTypes.dbDateTime, 1, true);
			FieldDefs.add("Ticket"				, PelteLin.NET.PelteLinDefinitionTypes.dbChar, 1, true, 255);
			FieldDefs.add("Requesttype"			, PelteLin.NET.PelteLinDefinitionTypes.dbInt, 1, true);
			FieldDefs.add("Result"				, PelteLin.NET.PelteLinDefinitionTypes.dbInt, 1, true);
			FieldDefs.add("Hostname"			, PelteLin.NET.PelteLinDefinitionTypes.dbChar, 1, true, 255);
			FieldDefs.add("Domain"				, PelteLin.NET.PelteLinDefinitionTypes.dbChar, 1, true, 255);
			FieldDefs.add("Username"			, PelteLin.NET.PelteLinDefinitionTypes.dbChar, 1, true, 255);
			FieldDefs.add("OS"					, PelteLin.NET.PelteLinDefinitionTypes.dbChar, 1, true, 255);
			FieldDefs.add("LVSName"				, PelteLin.NET.PelteLinDefinitionTypes.dbChar, 1, true, 255);
			FieldDefs.add("Code"				, PelteLin.NET.PelteLinDefinitionTypes.dbChar, 1, true, 255);
			FieldDefs.add("Downloadmode"		, PelteLin.NET.PelteLinDefinitionTypes.dbInt, 1, true);
			FieldDefs.add("Reseller"			, PelteLin.NET.PelteLinDefinitionTypes.dbChar, 1, true, 255);
			FieldDefs.add("AppVersion"			, PelteLin.NET.PelteLinDefinitionTypes.dbChar, 1, true, 255);
			FieldDefs.add("Additional"			, PelteLin.NET.PelteLinDefinitionTypes.dbChar, 1, true);
			FieldDefs.add("CallerType"			, PelteLin.NET.PelteLinDefinitionTypes.dbChar, 1, true, 50);
			FieldDefs.add("IsReactivation"		, PelteLin.NET.PelteLinDefinitionTypes.dbBool, 1, true);
			FieldDefs.add("SystemID"			, PelteLin.NET.PelteLinDefinitionTypes.dbChar, 1, true, 100);
			FieldDefs.add("UsedInstcodeType"	, PelteLin.NET.PelteLinDefinitionTypes.dbInt, 1, true);
			FieldDefs.add("Downloaded"		    , PelteLin.NET.PelteLinDefinitionTypes.dbBool, 1, true);
			FieldDefs.add("Uploaded"		    , PelteLin.NET.PelteLinDefinitionTypes.dbBool, 1, true);
			FieldDefs.add("Created"				, PelteLin.NET.PelteLinDefinitionTypes.dbDateTime, 1, true);
			FieldDefs.add("CreatedBy"			, PelteLin.NET.PelteLinDefinitionTypes.dbChar, 1, true, 40);
			FieldDefs.add("Modified"			, PelteLin.NET.PelteLinDefinitionTypes.dbDateTime, 1, true);
			FieldDefs.add("ModifiedBy"			, PelteLin.NET.PelteLinDefinitionTypes.dbChar, 1, true, 40);
			FieldDefs.add("idxHistory"			, PelteLin.NET.PelteLinDefinitionTypes.dbInt, 32, false);
			FieldDefs.add("Deactivated"			, PelteLin.NET.PelteLinDefinitionTypes.dbDateTime, 1, true);
			FieldDefs.add("DeactivatedBy"		, PelteLin.NET.PelteLinDefinitionTypes.dbChar, 1, true, 40);
		}
		private void InitBlock () 
		{
		}

		/// <summary>
		/// Loads the codes of each request in list order and stops at the first failure, which is
		/// logged and returns false. Requests before it stay loaded. An empty list returns true.
		/// </summary>
		public bool readAllData(SJDBProperty dbp)
		{
			bool b = true;
			for(int i=0; i<Count; i++)
			{
				b = b && ((WASRequest)this[i]).readAllData(dbp);
				if (!b)
				{
					log.Error("WASRequests.readAllData failed.");
					b = false;
					break;
				}
			}

			return b;
		}

		/**
		 * deactivate all activations and write it into database
		 * @return 0 or an error code
		 */
        public int deactivateHistories(SJDBProperty dbp, ActivationServer.Domain.Entities.ToAcknowledge ack)
		{
			// For every request, reads its tblHistory rows and sets each row with Active 1 to
			// Active 2. A failed read skips that request silently. The return value stays 0 unless
			// a store fails.
			int iRetCode = 0;

			// ack.idxHistory is reset so that it ends as the idHistory of the first active row met
			// across all requests, or 0 when there is none.
			if (ack != null)
			{
				ack.idxHistory = 0;
			}
			for(int j=0; j<Count; j++)
			{
				Histories hists = new Histories();
				string strWhere = "select * from tblHistory where idxWASRequest = " + ((WASRequest)this[j]).getFieldByName("idWASRequest").AsInteger;
                if (hists.readCollFromDB(dbp, strWhere))
				{
					foreach(History hist in hists)
					{
						if (hist.getFieldByName("Active").AsInteger == 1)
						{
							if (ack != null && ack.idxHistory == 0)
							{
								ack.idxHistory = hist.getFieldByName("idHistory").AsInteger;
							}

							hist.getFieldByName("Active").AsInteger = 2;
							// The whole history collection is stored after each changed row. On
							// failure 3008 is recorded, and the break leaves only the inner loop,
							// so later requests are still processed.
							if (! hists.storeCollInDB(dbp))
							{
								iRetCode = 3008;
								break;
							}
						}
					}
				}
			}
			return iRetCode;
		}

        /// <summary>
        /// An entry is removed when its match result equals notContained: with notContained
        /// false only matching entries stay, with true only non-matching ones stay. Always returns
        /// true.
        /// </summary>
        public bool filterForThisWASRequest(WASRequest act, ArrayList alCheckInstCodeTypes, 
            int iMinIdenticalInstcodes, bool notContained, bool ignoreLocalInstCodes)
        {
            bool bRetVal = true;

            // Walking backwards keeps the remaining indexes valid while RemoveAt shifts later
            // items.
            for (int i = Count - 1; i >= 0; i--)
            {
                bool bMatches = ((WASRequest)this[i]).matches(act, alCheckInstCodeTypes, 
                    iMinIdenticalInstcodes, ignoreLocalInstCodes);
                if (bMatches == notContained)
                {
                    this.RemoveAt(i);
                }
            }
            return bRetVal;
        }

		/// <summary>
		/// The first pass drops entries for which the entry's own matches(req) is false. It also
		/// counts surviving non-reactivation entries whose Hostname equals req's, ignoring case.
		/// The second pass keeps one non-reactivation entry and returns its idWASRequest. It
		/// returns -1 when at most one entry survives or none is a non-reactivation entry.
		/// </summary>
		public int filterForThisWASRequest(WASRequest req)
		{
			int ilocconnectcontained = -1; // id of hostname-postfixed activation request
			int iLocConnectCnt = 0; // counter of hostname-postfixed activation request
			for(int i=Count-1; i>=0; i--)
			{
				if (! ((WASRequest)this[i]).matches(req))
				{
					this.RemoveAt(i);
				}
				else
				{
					// count connect requests with the same hostname (postfixed)
					if (((WASRequest)this[i]).getFieldByName("Hostname").AsString.Equals(
						req.getFieldByName("Hostname").AsString, StringComparison.InvariantCultureIgnoreCase) && 
						!((WASRequest)this[i]).getFieldByName("IsReactivation").AsBoolean)
					{
						iLocConnectCnt = iLocConnectCnt + 1;
					}
				}
			}
			// Example with req Hostname "pc1" and survivors [A connect "PC1", B reactivation, C
			// connect "pc2"], so the count is 1. C is removed at j=2, B is skipped, and A is kept
			// at j=0, so the list becomes [A, B] and A's id is returned.
			if (Count > 1)
			{
				bool first = false;
				// Reactivation entries are never removed here. Among connect entries, the
				// highest-indexed one with a matching hostname is kept when the count is positive;
				// otherwise the highest-indexed one is kept.
				for(int j=this.Count-1; j>=0; j--)
				{
					if (!((WASRequest)this[j]).getFieldByName("IsReactivation").AsBoolean)
					{
						if (first)
						{
							//only return first
							this.RemoveAt(j);
						}
						else if (iLocConnectCnt > 0)
						{
							//if there is a hostname-postfixed activation request, then return this one
							if (((WASRequest)this[j]).getFieldByName("Hostname").AsString.Equals(
								req.getFieldByName("Hostname").AsString, StringComparison.InvariantCultureIgnoreCase) )
							{
								first = true;
								ilocconnectcontained = ((WASRequest)this[j]).getFieldByName("idWASRequest").AsInteger;
							}
							else
							{
								this.RemoveAt(j);
							}
						}
						else //return this one, if there are more then one activation requests but no one with hostname-postfix
						{
							first = true;
							ilocconnectcontained = ((WASRequest)this[j]).getFieldByName("idWASRequest").AsInteger;
						}
					}
				}
			}

			// With a single survivor the second pass does not run, so -1 is returned even when
			// that survivor is a connect request.
			return ilocconnectcontained;
		}

		/// <summary>
		/// A separate logger for the collection class, so its errors carry WASRequests as the
		/// source.
		/// </summary>
		static private ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType); 
	}
}
