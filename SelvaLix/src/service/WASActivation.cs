/*
 * Holds one activation-key record and decides whether its key may be used again. isKeyOk and
 * checkKeyOk run the same ordered checks on the record's fields: locked, then expired by date,
 * then the use count Tries against a limit. checkKeyOk also rejects an outdated MaxVersion and
 * only reports a numeric code, while isKeyOk counts the use and fills the given History row. The
 * record's history rows live in a Histories collection that readHistories loads and storeAllData
 * saves under this record's ID, and removeTry deletes history rows and lowers Tries.
 */
using System;
using PelteLin.NET;
using log4net;
using System.Reflection;
namespace SelvaLix.service
	{
	/// <summary>
	/// The WASActivation class. Handled "activation" / access control. Stores
	/// also the history of activatons.
	/// </summary>
	public class WASActivation : PelteLinObject
		{
		#region Constructors and Destructors

		public WASActivation()
			:
				base()
			{
			InitBlock();
			// Created here so storeAllData can run on a record that never called readHistories.
			histories = new Histories();
			}
		#endregion Constructors and Destructors

		#region Class Methods

		private void InitBlock()
			{
			}

		/// <summary>
		/// On success Tries rises by one in memory only, and hist gets the new count, Result 1 and
		/// this record's ID; on any refusal hist is left as it was.
		/// </summary>
		public bool isKeyOk(int maxTries,int idxWASRequest,History hist)
			{
			bool bOk=false;

			log.Debug("isKeyOk()...");
			// Lock is tested first, so a locked key is refused even when it is unexpired and under
			// its limit.
			if (getFieldByName("IsLocked").AsBoolean)
				{
				log.Info("Key '"+getFieldByName("Entrykey").AsString+"' is locked!");
				bOk=false;
				}
			else if (!getFieldByName("ExpiresAt").Null
				&& getFieldByName("ExpiresAt").AsDate.Date < System.DateTime.Now.Date)
				{
				// Only the date parts are compared, so a key whose ExpiresAt is today still
				// passes; a null ExpiresAt never expires.
				log.Info("Key '"+getFieldByName("Entrykey").AsString+"' has expired!");
				bOk=false;
				}
			else
				{
				// A stored MaxTries of 0 means the caller's maxTries applies; any other value
				// overrides it, e.g. argument 3 and field 5 give a limit of 5.
				int maxT=maxTries;
				if (getFieldByName("MaxTries").AsInteger != 0)
					{
					maxT = getFieldByName("MaxTries").AsInteger;
					log.Info("Using MaxTries-value "+System.Convert.ToString(maxT)+" for this WASActivation.");
					}
				// A limit of -1 allows unlimited uses; e.g. Tries 4 with limit 5 passes and Tries
				// becomes 5, so the next call with that limit is refused.
				if ((getFieldByName("Tries").AsInteger < maxT) || maxT==-1)
					{
					log.Info("Key found but another usage is allowed.");
					bOk=true;
					getFieldByName("Tries").AsInteger+=1;
					hist.getFieldByName("Try").AsInteger = getFieldByName("Tries").AsInteger;
					hist.getFieldByName("Result").AsInteger = 1;
					hist.getFieldByName("idxWASActivation").AsInteger = getFieldByName("idWASActivation").AsInteger;
					}
				else
					{
					log.Info("Key '"+getFieldByName("Entrykey").AsString+"' has exceeded the allowed tries ("+maxT+").");
					bOk=false;
					}
				}
			return bOk;
			}

		/// <summary>
		/// Applies isKeyOk's checks plus a version check, without changing Tries. Returns -2
		/// locked, -4 expired, -5 MaxVersion outdated against currentversion, 0 under the limit, 1
		/// unlimited, -1 limit reached; isAbused is set from IsAbused before any check and is only
		/// logged, so an abused key can still get 0.
		/// </summary>
		public int checkKeyOk(int maxTries,ref bool isAbused,string currentversion)
			{
			isAbused = (getFieldByName("IsAbused").AsInteger == 1);
			if (isAbused)
				log.Warn("Key '"+getFieldByName("Entrykey").AsString+"' seems to be abused!");

			int iRes=-3;
			if (getFieldByName("IsLocked").AsBoolean)
				{
				log.Info("Key '"+getFieldByName("Entrykey").AsString+"' is locked!");
				iRes = -2;
				}
			else if (!getFieldByName("ExpiresAt").Null
				&& getFieldByName("ExpiresAt").AsDate.Date < System.DateTime.Now.Date)
				{
				log.Info("Key '"+getFieldByName("Entrykey").AsString+"' has expired!");
				iRes = -4;
				}
			else if (LPUtils.IsVersionOutdated(getFieldByName("MaxVersion").AsString,currentversion))
				{
				log.Info("Version "+getFieldByName("MaxVersion").AsString+" is outdated("+currentversion+")!");
				iRes = -5;
				}
			else
				{
				int maxT=maxTries;
				if (getFieldByName("MaxTries").AsInteger != 0)
					{
					maxT = getFieldByName("MaxTries").AsInteger;
					log.Info("Key '"+getFieldByName("Entrykey").AsString+"' - MaxTries-value "+System.Convert.ToString(maxT)+" will be used.");
					}
				// Tested before the -1 case, so with Tries 0 and limit -1 this is false and the
				// result is 1.
				if (getFieldByName("Tries").AsInteger < maxT)
					{
					log.Info("Key '"+getFieldByName("Entrykey").AsString+"' - (Another) usage is allowed.");
					iRes=0;
					}
				else if (maxT==-1)
					{ // infinte usage...
					log.Info("Key '"+getFieldByName("Entrykey").AsString+"' - is found but infinite usage is allowed.");
					iRes=1;
					}
				else
					{
					log.Info("Key '"+getFieldByName("Entrykey").AsString+"' has exceeded the allowed tries ("+maxT+").");
					iRes = -1;
					}
				}
			return iRes;
			}
		#endregion Class Methods

		public bool readAllData(SJDBProperty dbp)
			{
			bool bOk=true;
			log.Debug("called WASActivation.readAllData()...");
			if (bOk)
				bOk = readHistories(dbp);

			log.Debug("WASActivation.readAllData leaving with "+bOk.ToString());
			return bOk;
			}

		public bool readHistories(SJDBProperty dbp)
			{
			bool bOk=false;
			log.Debug("called WASActivation.readHistories()...");
			try
				{
				// Replaced before reading so rows from an earlier read are dropped; a failed read
				// or an exception is logged and gives false.
				histories=new Histories();
				if (histories.readCollFromDB(dbp,"select * from tblHistory where idxWASActivation = "+IDString))
					{
					bOk=true;
					}
				else
					log.Error("   failed!");
				}
			catch (Exception exc)
				{
				log.Error("WASActivation.readHistories() failed.",exc);
				}
			return(bOk);
			}

		public bool storeAllData(SJDBProperty dbp)
			{
			log.Debug("called WASActivation.storeAllData()...");
			bool bOk=true;
			histories.integrateToFamily("idxWASActivation", IDString);
			if (!histories.storeCollInDB(dbp)) {
				log.Error("WASActivation.storeAllData: Saving of Histories failed.");
				bOk=false;
			}

			return bOk;
			}
		#region class methods

		/// <summary>
		/// Deletes the history rows linking this activation to its idxWASRequest value, then lowers
		/// Tries by one on this object only. A failed or throwing delete returns false and leaves
		/// Tries unchanged.
		/// </summary>
		public bool removeTry(SJDBProperty dbp)
			{
			log.Debug("removeTry in WASActivation");
		  bool bOk=true;
			try
				{
				if (dbp.execQuery("delete from tblHistory " +
					" where idxWASActivation = "+getFieldByName("idWASActivation").AsInteger +
					" and idxWASRequest = "+getFieldByName("idxWASRequest").AsInteger))
					{
				  log.Debug("deleted History entry successfully. Now reducing tries...");
					getFieldByName("Tries").AsInteger-=1;
					// Tries is not left below 0: from 1 or 0 it ends at 0, and the record itself
					// is kept.
					if (getFieldByName("Tries").AsInteger <=0)
						{
						// Now check, whether WASActivation has to be removed...
						log.Debug("WASActivation has to be removed...");
						// HIER NICHT STORNIEREN; dazu gibt es einen anderen Service
						getFieldByName("Tries").AsInteger = 0;
						}
					else
						log.Debug("WASActivation has now "+ getFieldByName("Tries").AsInteger + " tries done.");
					}
				else
					{
					log.Error("Deleting from history failed.");
					bOk=false;
					}
				}
			catch (Exception exc)
				{
				log.Error("removeTry failed.",exc);
				bOk=false;
				}

			return bOk;
			}
		#endregion class methods

		#region class properties
		/// all history entries for this (activation-do-only register) entry.
		private Histories histories=null;
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		#endregion class properties
		}
	}
