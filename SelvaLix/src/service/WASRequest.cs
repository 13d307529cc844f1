/*
 * Holds one activation request row and its installation codes in an Instcodes collection.
 * insertInstcodes builds codes from a semicolon list, readInstcodes loads them from tblInstcode,
 * and storeAllData saves them under this request's ID. The matches overloads compare this request
 * with another, and builddLPAdvResult copies the fields into an LPAdvRequest, loading the codes
 * first when none are held.
 */
using System;
using PelteLin.NET;
using log4net;
using System.Reflection;
using System.Collections;
namespace SelvaLix.service
	{
	/// <summary>
	/// The WASRequest class. Stores an activation request and its
	/// installation codes.
	/// </summary>
	public class WASRequest : PelteLinObject
		{
		#region Constructors and Destructors

		public WASRequest()
			:
				base()
			{
			InitBlock();
			instcodes=new Instcodes();
			}
		#endregion Constructors and Destructors

		#region Class Methods

		private void InitBlock()
			{
			}

		/// <summary>
		/// Adds one code per semicolon-separated part, numbered from 1 in the Code field: "A;B"
		/// gives codes 1 and 2, and an empty string still yields one row with an empty code. Rows
		/// are only added in memory.
		/// </summary>
		public bool insertInstcodes(String codes)
			{
			bool bOk=true;
			string[] sCodes = codes.Split(';');
			for (int i=0;i<sCodes.Length;i++)
				{
				Instcode ic=new Instcode();
				ic.initObject(instcodes);
				instcodes.Add(ic);
				ic.getFieldByName("idxWASRequest").AsInteger=getFieldByName("idWASRequest").AsInteger;
				ic.getFieldByName("Code").AsInteger=(i+1);
				ic.getFieldByName("Instcode").AsString=sCodes[i];
				}
			return bOk;
			}

		public bool readAllData(SJDBProperty dbp)
			{
			bool bOk=true;
			if (bOk)
				bOk = readInstcodes(dbp);
			return bOk;
			}

		public bool readInstcodes(SJDBProperty dbp)
			{
			bool bOk=false;
			try
				{
				instcodes=new Instcodes();
				if (instcodes.readCollFromDB(dbp,"select * from tblInstcode where idxWASRequest = "+IDString))
					{
					bOk=true;
					}
				else
					log.Error("WASRequest.readInstcodes()...   failed!");
				}
			catch (Exception exc)
				{
				log.Error("WASRequest.readInstcodes() failed.",exc);
				}
			return(bOk);
			}

		/// <summary>
		/// Highest Code value held, 0 when empty; after insertInstcodes with three parts it is 3.
		/// </summary>
		public int getMaxInstcodetype()
			{
			int iMax=0;
			for (int i=0;i<instcodes.Count;i++)
				{
				Instcode ic = (Instcode)instcodes[i];
				if (ic.getFieldByName("Code").AsInteger > iMax)
					iMax = ic.getFieldByName("Code").AsInteger;
				}
			return(iMax);
			}

		public bool storeAllData(SJDBProperty dbp)
			{
			log.Debug("called WASRequest.storeAllData()...");
			bool bOk=true;
			instcodes.integrateToFamily("idxWASRequest", IDString);
			if (!instcodes.storeCollInDB(dbp)) {
				log.Error("WASRequest.storeAllData: Saving of Instcodes failed.");
				bOk=false;
			}

			return bOk;
			}
		#endregion Class Methods

		public String getInstcode(int code)
			{
			string sRet="";
			sRet = instcodes.getCode(code);
			return sRet;
			}

		/// <summary>
		/// Delegates to the collection, which compares codes of the listed types with those of act.
		/// </summary>
		public bool matches(WASRequest act,
							ArrayList alCheckInstCodeTypes,
							int iMinIdenticalInstcodes,
							bool ignoreLocalInstCodes)
			{
			bool bOk = instcodes.checkSameInstcodes(act,alCheckInstCodeTypes,
							iMinIdenticalInstcodes,ignoreLocalInstCodes);
			return (bOk);
			}

		/// <summary>
		/// When UsedInstCodeType is set, true only when req has the same code for that type,
		/// ignoring case, so "ab12" matches "AB12". If this request holds no code of that type the
		/// result is false. When the type is 0 the result is just this request's IsReactivation
		/// flag.
		/// </summary>
		public bool matches(WASRequest req)
			{
			bool bOk=false;
			bool bIsReact = getFieldByName("IsReactivation").AsBoolean;
			int iUsedIC = getFieldByName("UsedInstCodeType").AsInteger;
			if (iUsedIC != 0)
				{
				string sUsedIC = instcodes.getCode(iUsedIC);
				if (!String.IsNullOrEmpty(sUsedIC))
					{
					String otherInst = req.instcodes.getCode(iUsedIC);
					if (otherInst.Equals(sUsedIC,StringComparison.InvariantCultureIgnoreCase))
						bOk=true;
					else
						bOk=false;
					}
				else
					bOk=false;
				}
			else
				bOk = bIsReact;
			return(bOk);
			}

		 /// <summary>
		 /// Codes are read only when none are held, and the result of that read is not checked, so
		 /// the request is built either way. Some names differ between sides: TheKey fills
		 /// EntryKey, eMail fills EMailAdr and ModuleId fills Modulename.
		 /// </summary>
		 public LPAdvRequest builddLPAdvResult(int reqType,SJDBProperty dbp)
			{
			if (instcodes.Count == 0)
				readInstcodes(dbp);
			LPAdvRequest lpAdv=new LPAdvRequest();
			lpAdv.Additional = getFieldByName("Additional").AsString;
			lpAdv.AppVersion = getFieldByName("AppVersion").AsString;
			lpAdv.Code = getFieldByName("Code").AsString;
			lpAdv.Customername = getFieldByName("Customername").AsString;
			lpAdv.Domain = getFieldByName("Domain").AsString;
			lpAdv.DownloadMode = getFieldByName("DownloadMode").AsInteger;
			lpAdv.EMailAdr = getFieldByName("eMail").AsString;
			lpAdv.EntryKey = getFieldByName("TheKey").AsString;
			lpAdv.Hostname = getFieldByName("Hostname").AsString;
			lpAdv.InstCodes = instcodes.getInstCodeString();
			lpAdv.LVSName = getFieldByName("LVSName").AsString;
			lpAdv.Modulename = getFieldByName("ModuleId").AsString;
			lpAdv.OEMName = getFieldByName("OEMName").AsString;
			lpAdv.OS = getFieldByName("OS").AsString;
			lpAdv.Projectname = getFieldByName("Projectname").AsString;
			lpAdv.Reseller = getFieldByName("Reseller").AsString;
			lpAdv.Requesttype = reqType;
			lpAdv.RunNo = getFieldByName("RunNo").AsInteger;
			lpAdv.SystemID = getFieldByName("SystemID").AsString;
			lpAdv.Username = getFieldByName("Username").AsString;
			return (lpAdv);
			}
		#region class properties
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		/// all installation codes of this request.
		private Instcodes instcodes=null;
		#endregion class properties
		}
	}
