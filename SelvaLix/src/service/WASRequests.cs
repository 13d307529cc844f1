/*
 * Holds request rows read from tblWASRequest and works on them as a set. readAllData loads every
 * request's installation codes, and deactivateHistories marks the active history rows of all held
 * requests as deactivated. The two filterForThisWASRequest overloads prune the collection in place
 * against one request, walking backwards so RemoveAt does not shift items not yet visited. The
 * constructor declares the table and its columns.
 */
using System;
using log4net;
using PelteLin.NET;
using System.Reflection;
using System.Collections;

namespace SelvaLix.service
	{
	/// <summary>
	/// The Collection of the requests
	/// </summary>
	public class WASRequests : PelteLinObjects
		{
		#region Class methods

		/// <summary>
		/// Stops at the first request whose read fails, so later requests keep whatever codes they
		/// held.
		/// </summary>
		public bool readAllData(SJDBProperty dbp)
			{
			bool bOk=true;
			for (int i=0;i<Count;i++)
				{
				bOk = bOk && ((WASRequest)this[i]).readAllData(dbp);
				if (!bOk)
					{
					log.Error("WASRequests.readAllData failed.");
					bOk=false;
					break;
					}
				}
			return (bOk);
			}

		/// <summary>
		/// Sets Active from 1 to 2 on each active history row of every request, saving the whole
		/// history set after each change. ack.idxHistory is reset to 0 and then takes the ID of the
		/// first active row found. Returns 0, or 3008 once a save fails; that break leaves only the
		/// current request's rows, so later requests are still processed.
		/// </summary>
		public int deactivateHistories(SJDBProperty dbp,SelvaLix.Domain.Entities.ToAcknowledge ack)
			{
			int iRes=0;
			if (ack!=null)
				ack.idxHistory=0;
			for (int i=0;i<Count;i++)
				{
				Histories hs = new Histories();
				if (hs.readCollFromDB(dbp,"select * from tblHistory where idxWASRequest = "+((WASRequest)this[i]).getFieldByName("idWASRequest").AsInteger))
					{
					foreach (History h in hs)
						{
						if(h.getFieldByName("Active").AsInteger == 1)
							{
							if (ack!=null)
								if (ack.idxHistory == 0)
									ack.idxHistory = h.getFieldByName("idHistory").AsInteger;
							h.getFieldByName("Active").AsInteger = 2; // deactivate, due to acknowledge

							if (!hs.storeCollInDB(dbp))
								{
								iRes= 3008;
								break;
								}
							}
						}
					}
				}
			return iRes;
			}
		/// <summary>
		/// With notContained false only requests matching act remain, and with true only
		/// non-matching ones remain. Always returns true.
		/// </summary>
		public bool filterForThisWASRequest(WASRequest act,
							ArrayList alCheckInstCodeTypes,
							int iMinIdenticalInstcodes,
							bool notContained,
							bool ignoreLocalInstCodes)
			{
			bool bOk = true;
			for (int i=(Count-1);i >= 0;i--)
				{
				bool bEqual = ((WASRequest)this[i]).matches(act,alCheckInstCodeTypes,
								iMinIdenticalInstcodes,ignoreLocalInstCodes);
				if (bEqual == notContained)
					RemoveAt(i);
				}
			return (bOk);
			}

		// returns the idWASRequest that has to be asssociaterd with tblHistory
		// negative numbers for returnvalue are errors! Return 0 if no idxWASRequest is available for this request
		public int filterForThisWASRequest(WASRequest req)
			{
			// Stays -1 unless the second pass runs and picks a request, so with zero or one match
			// left after the first pass the result is -1.
			int idx=-1;
			// Counts matching non-reactivation requests from req's host; in the second pass a
			// value above 0 makes requests from other hosts be dropped.
			int iHosts=0;
			for (int i=(Count-1);i >= 0;i--)
				{
				// does every request have the same instcode? if so, leave it in collection
				// if not, remove it!
				bool bIsOK = ((WASRequest)this[i]).matches(req);
				if (bIsOK==false)
					RemoveAt(i);
				else
					{
					// if requests found from other hosts or another machine, check if type is reactivation
					// if not, it cannot be a response for this request
					if (((WASRequest)this[i]).getFieldByName("Hostname").AsString.
						Equals(req.getFieldByName("Hostname").AsString,StringComparison.InvariantCultureIgnoreCase))
						{
						if (((WASRequest)this[i]).getFieldByName("IsReactivation").AsBoolean)
							{ // no action, leave it as is
							}
						else
							{ // count non reactivation requests
							iHosts++;
							}
						}
					else
						{ // no action, leave as is
						}
					}
				}
			// if more than one request is found in the db, two or more machines
			// are using the same activation, so throw out all the others but this one
			// because it is the first and "oldest" request found here.
			if (Count > 1)
				{
				bool bFoundOne=false;
				// Walking from the end, reactivations are always kept, and the first
				// non-reactivation reached is chosen while every later one is removed. While
				// iHosts is above 0, a non-reactivation from another host is removed instead of
				// chosen. Example: req on host X, matches [A on X, B on Y, C reactivation], iHosts
				// 1: C is kept, B removed, A chosen, leaving [A, C] and returning A's
				// idWASRequest.
				for (int i=(Count-1);i >= 0;i--)
					{
					bool bIsReact = ((WASRequest)this[i]).getFieldByName("IsReactivation").AsBoolean;

					if (bIsReact)
						{
						}
					else
						{
						if (bFoundOne)
							{
							RemoveAt(i);
							}
						else
							{
							if (iHosts>0)
								{
								if (((WASRequest)this[i]).getFieldByName("Hostname").AsString.
									Equals(req.getFieldByName("Hostname").AsString,StringComparison.InvariantCultureIgnoreCase))
									{
									bFoundOne=true;
									idx = ((WASRequest)this[i]).getFieldByName("idWASRequest").AsInteger;
									}
								else
									{
									RemoveAt(i);
									}
								}
							else
								{
								bFoundOne=true;
								idx = ((WASRequest)this[i]).getFieldByName("idWASRequest").AsInteger;
								}
							}
						}
					}
				}
			return (idx);
			}
		#endregion Class methods

		#region class properties
		#endregion class properties

		/// <summary>
		/// Declares the table name and each column with its type and, for strings, a length such as
		/// 255.
		/// </summary>
		public WASRequests()
			: base(new WASRequest().GetType())
			{
			InitBlock();
			if (log.IsDebugEnabled)
				{
				}
			FieldDefs.Tablename = "tblWASRequest";
			FieldDefs.add("idWASRequest"
						  ,(int)SJDBFieldDef.Types.T_INT,4,false);
			FieldDefs.add("Projectname"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,50);
			FieldDefs.add("LicenceID"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,255);
			FieldDefs.add("eMail"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,255);
			FieldDefs.add("TheKey"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,255);
			FieldDefs.add("FileVersion"
						  ,(int)SJDBFieldDef.Types.T_INT,1,true);
			FieldDefs.add("FileDate"
						  ,(int)SJDBFieldDef.Types.T_DATETIME,1,true);
			FieldDefs.add("LPVersion"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,50);
			FieldDefs.add("Customername"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,255);
			FieldDefs.add("OEMname"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,255);
			FieldDefs.add("RunNo"
						  ,(int)SJDBFieldDef.Types.T_INT,1,true);
			FieldDefs.add("ModuleID"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,50);
			FieldDefs.add("IPAddress"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,50);
			FieldDefs.add("RequestTime"
						  ,(int)SJDBFieldDef.Types.T_DATETIME,1,true);
			FieldDefs.add("Ticket"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,255);
			FieldDefs.add("Requesttype"
						  ,(int)SJDBFieldDef.Types.T_INT,1,true);
			FieldDefs.add("Result"
						  ,(int)SJDBFieldDef.Types.T_INT,1,true);
			FieldDefs.add("Hostname"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,255);	//17
			FieldDefs.add("Domain"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,255);
			FieldDefs.add("Username"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,255);
			FieldDefs.add("OS"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,255);
			FieldDefs.add("LVSName"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,255);
			FieldDefs.add("Code"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,255);
			FieldDefs.add("Downloadmode"
						  ,(int)SJDBFieldDef.Types.T_INT,1,true);
			FieldDefs.add("Reseller"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,255);
			FieldDefs.add("AppVersion"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,255);
			FieldDefs.add("Additional"
							,(int)SJDBFieldDef.Types.T_STRING,1,true);
			FieldDefs.add("CallerType"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,50);
			FieldDefs.add("IsReactivation"
						  ,(int)SJDBFieldDef.Types.T_BOOL,1,true);
			FieldDefs.add("SystemID"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,100);
			FieldDefs.add("UsedInstcodeType"
						  ,(int)SJDBFieldDef.Types.T_INT,1,true);
			FieldDefs.add("Downloaded"
						  ,(int)SJDBFieldDef.Types.T_BOOL,1,true);
			FieldDefs.add("Uploaded"
						  ,(int)SJDBFieldDef.Types.T_BOOL,1,true);
			FieldDefs.add("Created"
						  ,(int)SJDBFieldDef.Types.T_DATETIME,1,true);
			FieldDefs.add("CreatedBy"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,40);
			FieldDefs.add("Modified"
						  ,(int)SJDBFieldDef.Types.T_DATETIME,1,true);
			FieldDefs.add("ModifiedBy"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,40);
			FieldDefs.add("idxHistory",(int)SJDBFieldDef.Types.T_INT,32,false);
			FieldDefs.add("Deactivated",(int)SJDBFieldDef.Types.T_DATETIME,1,true);
			FieldDefs.add("DeactivatedBy",(int)SJDBFieldDef.Types.T_STRING,1,true,40);
			}
		#region overrides of PelteLinObject

		private void InitBlock()
			{
			}
		#endregion
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		}
	}
