using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;

using PelteLinMySQL.NET;
using log4net;
using System.Configuration;
using Dapper;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using SelvaLix.Domain.BObjects;
using SelvaLix.Impl;

namespace SelvaLix.service
{
	/// <summary>
	/// Zusammenfassung für DataWorker.
	/// </summary>
	public class DataWorker
	{
		/// <summary>
		/// One DataWorker serves one request: protocolRequest, then createObjects, then one of the
		/// process methods, then storeAll. The fields below carry state between those calls, so an
		/// instance must not be reused for another request.
		/// </summary>
		private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		private string connectionString = null;
		public ASRequestBO req_bo = null;
		private ASActivationAggregate acts = null;
		public ASActivation act = null;
		public ASActivationSlot slot = null;
		private ToAcknowledge toack = null;
		private ASAnswerAggregate answs = null;
		private ASRequestActivationLink reqactlink = null;
		public LicUploader licuploader = null;
		public bool useLicUploader = false;
		public string requestID = "";
		public int downloadedLVS = 0;
		public int uploadedLVS = 0;
		public bool itIsAReactivation = false;
		public bool doNotStoreActivationAndHist = false;
		public bool onlyStoreRequest = false;

		/// <summary>
		/// Values of the slot before enterLinkForActivation or enterLinkForReactivation changed it,
		/// so invalidateTry can restore them. A value of -1 means it was never captured, and
		/// invalidateTry leaves that field alone.
		/// </summary>
		private int backup_idxRequestForInstcodes = -1;
		private int backup_idxRequestOfLastActivation = -1;
		private int backup_idxRequestOfLastReactivation = -1;
		private int backup_NoOfActivations = -1;
		private int backup_NoOfReactivations = -1;
		private string backup_Hostname = "";
		private int backup_Hosttype = -1;
		private bool backup_Active = false;

		public DataWorker(string connstring, string reqID)
		{
			connectionString = connstring;
			requestID = reqID;
			doNotStoreActivationAndHist = false;
		}


		/// <summary>
		/// Stores the request through the LPRequest object and keeps the result. A null result
		/// means later steps cannot run, because createObjects needs req_bo.
		/// </summary>
		public bool protocolRequest(string ip, LPRequest webreq, int systemtype)
		{
			req_bo = webreq.protocolRequest(connectionString, ip, systemtype);
			return req_bo != null;
		}

		public bool protocolAdvRequest(string ip, LPAdvRequest webreq, int systemtype)
		{
			req_bo = webreq.protocolRequest(connectionString, ip, systemtype);
			return req_bo != null;
		}
		/// <summary>
		/// Must run after protocolRequest and before any process or store call. The link,
		/// acknowledge, answer and uploader objects are used without null checks later, and all of
		/// them take the request id set here.
		/// </summary>
		public bool createObjects()
		{
			if (req_bo != null)
			{
				reqactlink = new ASRequestActivationLink();
				reqactlink.idxWASRequest = req_bo.request.idWASRequest;
				reqactlink.idxWASActivation = null;
				reqactlink.idxWASActivationSlot = null;
				toack = new ToAcknowledge();
				// AckType 100 is the default. processCheckLicence sets it to 0 on most errors, and
				// setAckType can replace it.
				toack.AckType = 100;
				toack.idxWASRequest = req_bo.request.idWASRequest;
				// The rollback script starts empty, and later steps append to it. storeAll writes
				// an acknowledge record only if the script is non-empty.
				toack.RollbackScript = "";
				answs = new ASAnswerAggregate();
				acts = new ASActivationAggregate();
				licuploader = new LicUploader(connectionString);
				return true;
			}
			else
			{
				log.Error("No request-object availlable in DataWorker!");
				return false;
			}
		}
		/// <summary>
		/// Builds a select on tblWASActivation from string concatenation. Each text value goes
		/// through escapeSql. An empty or null module matches null, empty or 'Licence', and an
		/// empty or null entrykey matches null or empty.
		/// </summary>
		public static string getSQLforActivation(string project, string module, string entrykey, int keytype)
		{
			string sSql = "select * from tblWASActivation " +
				" where Projectname = '" + escapeSql(project) + "' ";
      if (string.IsNullOrEmpty(module))
      {
				sSql += " and ((ModuleID is null) or (ModuleID = N'') or (ModuleID = N'Licence')) ";
      }
      else
      {
				sSql = sSql + " and ModuleID = '" + escapeSql(module) + "' ";
      }
      if (string.IsNullOrEmpty(entrykey))
      {
				sSql += " and ((Entrykey is null) or (Entrykey = N'')) ";
      }
      else
      {
				sSql = sSql + " and Entrykey = '" + escapeSql(entrykey) + "' ";
      }
			sSql = sSql + " and Keytype = " + keytype.ToString();
			return sSql;
		}
		/// <summary>
		/// Returns the number of matching activations and keeps them in acts for
		/// processFoundActivation. Returns -2 if the database read fails. Callers treat any
		/// negative value as an error.
		/// </summary>
		public int getNumberOfActivations(string project, string module, string entrykey, int keytype)
		{
			int iRet = -1;
			string sSql = getSQLforActivation(project, module, entrykey, keytype);
			try
			{
				using (MySqlConnection conn = new MySqlConnection(connectionString))
				{
					conn.Open();
					ASActivationService acts_svc = new ASActivationService(conn);
					acts = acts_svc.LoadByQuery(sSql, null);
					iRet = acts.Count;
				}
			}
			catch (Exception ex)
			{
				log.Error("Error at reading from tblWASActivation", ex);
				iRet = -2;
			}
			return iRet;
		}
		/// <summary>
		/// Same as getNumberOfActivations, but only for licence entries (Keytype 3, module
		/// 'Licence' or empty).
		/// </summary>
		public int getNumberOfActivationsForCheckLicence(string project, string entrykey)
		{
			int iRet = -1;
			string sSql = getSQLforLicenceEntry(project, entrykey);
			try
			{
				using (MySqlConnection conn = new MySqlConnection(connectionString))
				{
					conn.Open();
					ASActivationService acts_svc = new ASActivationService(conn);
					acts = acts_svc.LoadByQuery(sSql, null);
					iRet = acts.Count;
				}
			}
			catch (Exception ex)
			{
				log.Error("Error at reading from tblWASActivation", ex);
				iRet = -2;
			}
			return iRet;
		}
		/// <summary>
		/// The entry of the key that a request is checked against: the module entry (Keytype 2) of the
		/// request's module, or the licence entry (Keytype 3) when the key has none. Counts as
		/// getNumberOfActivations.
		/// </summary>
		public int getNumberOfActivationsForRequest(string project, string entrykey)
		{
			int iRet = string.IsNullOrEmpty(req_bo.request.ModuleID) ? 0 : getNumberOfActivations(project, req_bo.request.ModuleID, entrykey, 2);
			return iRet == 0 ? getNumberOfActivationsForCheckLicence(project, entrykey) : iRet;
		}
		/// <summary>
		/// Writes activation, slot, link, answers, acknowledge and lic-value updates in one
		/// transaction, then the request. The order matters because the slot needs the activation
		/// id and the link needs both ids. Any step failure sets 3008 and rolls back, and a new
		/// transaction then stores the request alone with Result 3008. Returns 0 or 3008. ackId is
		/// -1 unless an acknowledge record was stored.
		/// </summary>
		public int storeAll(int errCode, ref int ackId, bool doNotUseAcknowledge)
		{
			int iRet = 0;
			ackId = -1;

			log.Debug("Now storing data...");
			try
			{
				using (MySqlConnection conn = new MySqlConnection(connectionString))
				{
					conn.Open();

					log.Debug("START TRANSACTION");
					MySqlTransaction mytrans = conn.BeginTransaction();
					try
					{
						if (!onlyStoreRequest)
						{
							log.Debug("Storing all data...");


							if (iRet == 0)
							{
								// ASActivation
								ASActivationService svc = new ASActivationService(conn);
								// doNotStoreActivationAndHist is set by invalidateTry for an
								// activation that was never stored. In that case nothing but the
								// request is written.
								if (act != null && !doNotStoreActivationAndHist)
								{
									if (!svc.Save(act, mytrans))
									{
										log.Error("Storing of WASActivation failed.");
										iRet = 3008;
									}
									else
									{
										// ASActivationSlot
										ASActivationSlotService svc_slot = new ASActivationSlotService(conn);
										if (slot != null && !doNotStoreActivationAndHist)
										{
											// A new slot has idxWASActivation -1 from
											// createWASActivation. The id is known only after act
											// has been saved just above.
											if (slot.idxWASActivation <= 0)
											{
												slot.idxWASActivation = act.idWASActivation;
											}
											if (!svc_slot.Save(slot, mytrans))
											{
												log.Error("Storing of WASActivationSlot failed.");
												iRet = 3008;
											}
											else
											{
                        // The link ids stay null until the activation and slot have been saved. A
                        // link with -1 ids would point at no row.
                        if (reqactlink.idxWASActivation.GetValueOrDefault() <= 0)
                        {
													reqactlink.idxWASActivation = act.idWASActivation;
                        }
                        if (reqactlink.idxWASActivationSlot.GetValueOrDefault() <= 0)
                        {
													reqactlink.idxWASActivationSlot = slot.idWASActivationSlot;
                        }
											}
										}
										else
										{
											log.Debug("No WASActivationSlot to store...");
										}
									}
								}
								else
								{
									log.Debug("No WASActivation to store...");
								}
							}
							if (iRet == 0)
							{
								// tblWASRequestActivationLink
								ASRequestActivationLinkService svc_link = new ASRequestActivationLinkService(conn);
								if (reqactlink != null && !doNotStoreActivationAndHist)
								{
									if (!svc_link.Save(reqactlink, mytrans))
									{
										log.Error("Storing of RequestActivationLink failed.");
										iRet = 3008;
									}
									else
									{
									}
								}
								else
								{
									log.Debug("No RequestActivationLink to store...");
								}
							}
							// A non-zero errCode skips the answers, the acknowledge and the lic
							// data. The request is still stored below with that code as Result.
							if (errCode == 0)
							{
								if (iRet == 0)
								{
									// tblWASAnswer
									if (answs != null)
									{
										log.Debug(string.Format("{0} records of Answers...", answs.Count));
										ASAnswerService answ_svc = new ASAnswerService(conn);
										foreach (ASAnswer answ in answs)
										{
											if (!answ_svc.Save(answ, mytrans))
											{
												log.Error("Storing of Answer failed.");
												iRet = 3008;
												break;
											}
										}
									}
									else
									{
										log.Debug("No records of Answers to store...");
									}
								}
								if (iRet == 0)
								{
									// tblWASToAcknowledge
									if (toack != null)
									{
										if (!doNotUseAcknowledge)
										{
											// Now replace the scriptnames which are not known, befor storing!
											if (!string.IsNullOrEmpty(toack.RollbackScript))
											{
												// The placeholders in the rollback script can be
												// filled only now, after saving, because new records
												// get their ids then. With no object, 0 is put in,
												// so the statement matches no row.
												toack.RollbackScript = toack.RollbackScript.Replace("%%reqid%%", req_bo.request.idWASRequest.ToString());
												toack.RollbackScript = toack.RollbackScript.Replace("%%actid%%", (act != null ? act.idWASActivation.ToString() : "0"));
												toack.RollbackScript = toack.RollbackScript.Replace("%%slotid%%", (slot != null ? slot.idWASActivationSlot.ToString() : "0"));
												toack.RollbackScript = toack.RollbackScript.Replace("%%linkid%%", (reqactlink != null ? reqactlink.idWASRequestActivationLink.ToString() : "0"));
												ToAcknowledgeService svc_toack = new ToAcknowledgeService(conn);
												if (!svc_toack.Save(toack, mytrans))
												{
													log.Error("Storing of ToAcknowledge failed.");
													iRet = 3008;
												}
												else
												{
													ackId = toack.idToAcknowledge;
													log.Debug(string.Format("Successfully stored RollbackScript in record idToAcknowledge {0}: {1}", ackId, toack.RollbackScript));
												}
											}
											else
											{
												log.Debug("No Acknowledge due to empty Rollback-Script");
											}
										}
										else
										{
											log.Debug("No Acknowledge has to be made");
										}
									}
									else
									{
										log.Debug("No records of ToAcknowledges to store...");
									}
								}
								if (iRet == 0)
								{
									if (useLicUploader)
									{
										// Now save existing data into db and set idxLicValues
										int iErr = licuploader.storeUploadedLic(connectionString, conn, mytrans, act.idWASActivation, null, false);
										if (iErr != 0)
										{
											uploadedLVS = 0;
											log.Warn(string.Format("Storing uploaded lic data failed with error {0}", iErr));
											iRet = 3008;
										}
										else
										{
											uploadedLVS = licuploader.getIDofLicValueSet();
										}
									}

								}
								if (iRet == 0)
								{
									if (downloadedLVS > 0)
									{
										req_bo.request.Downloaded = true;
										string sSql = string.Format("UPDATE tblLicValueSet SET LastDownloaded = NOW() WHERE idLicValueSet = {0}", downloadedLVS);
										if (SWUtilMySql.execQuery(conn, mytrans, sSql) < 0)
										{
											log.Warn("Storing LastDownloaded of lic data failed with error.");
											iRet = 3008;
										}
									}
									if (uploadedLVS > 0)
									{
										req_bo.request.Uploaded = true;
										string sSql = string.Format("UPDATE tblLicValueSet SET LastUploaded = NOW() WHERE idLicValueSet = {0}", uploadedLVS);
										if (SWUtilMySql.execQuery(conn, mytrans, sSql) < 0)
										{
											log.Warn("Storing LastUploaded of lic data failed with error.");
											iRet = 3008;
										}
									}
								}
							}
							else
							{ // In case of an error we want to have also the request sotred in DB
							}
						}
						else
						{
							log.Debug("Storing only the WASRequest...");
						}

						// In case of an error we e.g. want to have also the request stored in DB
						if (iRet == 3008)
						{
							log.Debug("ROLLBACK");
							mytrans.Rollback();
							req_bo.request.Result = 3008;
							log.Debug("START TRANSACTION");
							mytrans = conn.BeginTransaction();
						}
						else
						{
							req_bo.request.Result = errCode;
							// The request takes the activation's reseller only if it has none of
							// its own.
							if (string.IsNullOrEmpty(req_bo.request.Reseller))
							{
								if (act != null)
								{
									req_bo.request.Reseller = act.Reseller;
								}
								else
								{
									log.Warn("No Activation object to check for reseller");
								}
							}
							else
							{
								log.Debug("Reseller in Request already set.");
							}
						}
						ASRequestService svc_req = new ASRequestService(conn);
						if (!svc_req.Save(req_bo.request, mytrans))
						{
							log.Error("WASRequest could not be stored.");
							iRet = 3008;
							log.Debug("ROLLBACK");
							mytrans.Rollback();
						}
						else
						{
							log.Debug("COMMIT");
							mytrans.Commit();
							// Saving lic values runs only after commit, so it never sees data that
							// could still be rolled back.
							if (licuploader != null && licuploader.myLVS != null && licuploader.myLVS.myLicValueSet != null && licuploader.myLVS.myLicValueSet.idLicValueSet > 0)
							{
								licuploader.myLVS.SaveLicValsAsync(connectionString, licuploader.myLVS.myLicValueSet.idLicValueSet);
							}
						}
					}
					catch (Exception )
					{
						mytrans.Rollback();
						throw;
					}
				}
			}
			catch (Exception ex)
			{
				log.Error("store to Database failed.", ex);
				iRet = 3008;
			}
			return iRet;
		}

		public int getWASRequestID()
		{
			return req_bo.request.idWASRequest;
		}

		/// <summary>
		/// Prepares a new activation with Tries 1 and its first slot, in memory only. storeAll
		/// writes them. The rollback script deletes the link, the slot and the activation by the
		/// activation id that storeAll fills in. A days value of 0 or less leaves the activation
		/// without an expiry.
		/// </summary>
		public bool createWASActivation(string project, string module, string entrykey, int keytype, int days, string licenceinfo, string maxversion)
		{
			act = new ASActivation();
			act.Projectname = project;
			act.ModuleID = module;
			act.Keytype = keytype;
			act.Entrykey = entrykey;
			act.IsLocked = false;
			act.Tries = 1;
			act.MaxTries = null;
			act.CheckLicenceDays = null;
			// New slot
			slot = new ASActivationSlot();
			// If the client sent no hostname, its IP address is used. The same fallback is used
			// wherever a slot's hostname is set.
			slot.Hostname = string.IsNullOrEmpty(req_bo.request.Hostname) ? req_bo.request.IPAddress : req_bo.request.Hostname;
			slot.Hosttype = req_bo.request.Hosttype;
			slot.Active = true;
			slot.idxRequestForInstcodes = req_bo.request.idWASRequest;
			slot.idxRequestOfLastActivation = req_bo.request.idWASRequest;
			// The activation-id which is writen in slot can only be set after
			// storing of a possibly new activation!
			slot.idxWASActivation = -1;
			slot.NoOfActivations = 1;
			slot.NoOfReactivations = 0;

			// No link until activation and slot id is known, because they can be -1 and would be an error
			// in case of an activation or slot is stored after the link...
			reqactlink.idxWASActivation = null;
			reqactlink.idxWASActivationSlot = null;

			// Add rollback-commands for sql at database
			// Answer will be deleted completly when (rollback) script execution is called
			toack.RollbackScript += "DELETE FROM tblWASRequestActivationLink WHERE idxWASActivation = %%actid%%;";
			toack.RollbackScript += "DELETE FROM tblWASActivationSlot WHERE idxWASActivation = %%actid%%;";
			toack.RollbackScript += "DELETE FROM tblWASActivation WHERE idWASActivation = %%actid%%;";

			// expire
			if (days > 0)
			{
				act.ExpiresAfterDays = days;
				act.ExpiresAt = DateTime.Now.AddDays(days);
			}
			act.LicenceInfo = licenceinfo;
			act.MaxVersion = maxversion;
			return true;
		}

		/// <summary>
		/// Takes the first found activation. acts must be non-empty, so this needs a prior count
		/// greater than zero.
		/// </summary>
		public int processFoundActivation()
		{
			act = acts[0];

			// In this case we link a request to the already existing activation
			reqactlink.idxWASActivation = act.idWASActivation;
			// also no Rollback-script is needed, because there are no changes in tables which have to be deleted!

			return 0;
		}

		public int getWASActivationID()
		{
			return act.idWASActivation;
		}

		/// <summary>
		/// Counts one more use of the activation and moves the slot to this request. The rollback
		/// script restores the old Tries and slot fields. The old slot values are also kept in the
		/// backup fields for invalidateTry. The expiry date is set on first use only, when
		/// ExpiresAfterDays is positive and no date is set yet. Example: ExpiresAfterDays 30 on
		/// first use gives now plus 30 days.
		/// </summary>
		public bool enterLinkForActivation()
		{
			// Add rollback-commands for sql at database
			toack.RollbackScript += string.Format("UPDATE tblWASActivation SET Tries = {0} WHERE idWASActivation = %%actid%%;", act.Tries.GetValueOrDefault());

			// preapare Next Activation
			act.Tries = act.Tries.GetValueOrDefault() + 1;
			// duration for 'tries'. Set time to "not set"
			if (act.ExpiresAfterDays.GetValueOrDefault() > 0
				// and not YET set (in case of a new activation)
				&& LPUtils.isDateNotSet(act.ExpiresAt)
				)
			{
				// The condition above already ensures no date is set, so this always restores
				// NULL.
				toack.RollbackScript += string.Format("UPDATE tblWASActivation SET ExpiresAt = {0} WHERE idWASActivation = %%actid%%;"
						, LPUtils.isDateNotSet(act.ExpiresAt) ? "NULL" : SWUtilMySql.asSQLDateTimeString(act.ExpiresAt)
						);
				act.ExpiresAt = DateTime.Now.AddDays(act.ExpiresAfterDays.GetValueOrDefault());
				log.Debug(String.Format("Setting expiry date to {0}", act.ExpiresAt));
			}
			if (slot != null)
			{
				toack.RollbackScript += string.Format("UPDATE tblWASActivationSlot SET NoOfActivations = {0}, NoOfReactivations = {1}, idxRequestForInstcodes = {2}, idxRequestOfLastActivation = {3}, Hostname = '{4}', Hosttype = {5}, Active = {6} WHERE idWASActivationSlot = %%slotid%%;",
					slot.NoOfActivations
					, slot.NoOfReactivations
					, slot.idxRequestForInstcodes.GetValueOrDefault() > 0 ? slot.idxRequestForInstcodes.ToString() : "NULL"
					, slot.idxRequestOfLastActivation.GetValueOrDefault() > 0 ? slot.idxRequestOfLastActivation.ToString() : "NULL"
					, escapeSql(slot.Hostname)
					, slot.Hosttype
					, slot.Active);
				backup_idxRequestForInstcodes = slot.idxRequestForInstcodes.GetValueOrDefault();
				backup_idxRequestOfLastActivation = slot.idxRequestOfLastActivation.GetValueOrDefault();
				backup_NoOfActivations = slot.NoOfActivations;
				backup_NoOfReactivations = slot.NoOfReactivations;
				backup_Hostname = slot.Hostname;
				backup_Hosttype = slot.Hosttype;
				backup_Active = slot.Active;

				// increment already existing slot -> changes (will be) stored in wassupport, therefor here ...
				slot.NoOfActivations = slot.NoOfActivations + 1;
				slot.NoOfReactivations = 0;
				slot.idxRequestForInstcodes = req_bo.request.idWASRequest;
				slot.idxRequestOfLastActivation = req_bo.request.idWASRequest;
				slot.Hostname = string.IsNullOrEmpty(req_bo.request.Hostname) ? req_bo.request.IPAddress : req_bo.request.Hostname;
				slot.Hosttype = req_bo.request.Hosttype;
				slot.Active = true;
			}
			else
			{
				log.Warn("No slot availlable!");
			}
			req_bo.request.IsReactivation = false;

			return true;
		}

		/// <summary>
		/// Reactivation on the slot chosen by isThisAReActivation. It leaves Tries unchanged and
		/// raises only NoOfReactivations. slot must not be null here, which is guaranteed only when
		/// isThisAReActivation returned true.
		/// </summary>
		public bool enterLinkForReactivation()
		{
			// duration for 'tries'. set time to "not set"
			if (act.ExpiresAfterDays.GetValueOrDefault() > 0
				&& LPUtils.isDateNotSet(act.ExpiresAt))
			{
				toack.RollbackScript += string.Format("UPDATE tblWASActivation SET ExpiresAt = {0} WHERE idWASActivation = %%actid%%;"
						, LPUtils.isDateNotSet(act.ExpiresAt) ? "NULL" : SWUtilMySql.asSQLDateTimeString(act.ExpiresAt)
						);
				act.ExpiresAt = DateTime.Now.AddDays(act.ExpiresAfterDays.GetValueOrDefault());
				log.Debug(String.Format("Setting expiry date to {0}", act.ExpiresAt));
			}
			// Add rollback-commands for sql at database
			toack.RollbackScript += string.Format("UPDATE tblWASActivationSlot SET NoOfReactivations = {0}, idxRequestForInstcodes = {1}, idxRequestOfLastReactivation = {2}, Hostname = '{3}', Hosttype = {4}, Active = {5} WHERE idWASActivationSlot = %%slotid%%;",
				slot.NoOfReactivations
				, slot.idxRequestForInstcodes.GetValueOrDefault() > 0 ? slot.idxRequestForInstcodes.ToString() : "NULL"
				, slot.idxRequestOfLastReactivation.GetValueOrDefault() > 0 ? slot.idxRequestOfLastReactivation.ToString() : "NULL"
				, escapeSql(slot.Hostname)
				, slot.Hosttype
				, slot.Active);
			backup_idxRequestForInstcodes = slot.idxRequestForInstcodes.GetValueOrDefault();
			backup_idxRequestOfLastReactivation = slot.idxRequestOfLastReactivation.GetValueOrDefault();
			backup_NoOfReactivations = slot.NoOfReactivations;
			backup_Hostname = slot.Hostname;
			backup_Hosttype = slot.Hosttype;
			backup_Active = slot.Active;

			// prepare a possible Reactivation
			// increment already existing slot -> changes (will be) stored in wassupport, therefor here ...
			slot.NoOfReactivations = slot.NoOfReactivations + 1;
			slot.idxRequestForInstcodes = req_bo.request.idWASRequest;
			slot.idxRequestOfLastReactivation = req_bo.request.idWASRequest;
			slot.Hostname = string.IsNullOrEmpty(req_bo.request.Hostname) ? req_bo.request.IPAddress : req_bo.request.Hostname;
			slot.Hosttype = req_bo.request.Hosttype;
			slot.Active = true;
			req_bo.request.IsReactivation = true;
			return true;
		}

		public void setAckType(int acktype)
		{
			toack.AckType = acktype;
		}

		/// <summary>
		/// Returns 0 or an error code: 3015 means the key is unknown but must exist first, 3010
		/// means the key is used up or the error is unknown, 3018 locked, 3019 expired, 3021
		/// outdated, 3009 the database read failed, and 3998 is an unexpected code or an exception.
		/// On success keys holds the next check date, or the day count if that is 0 or less, then
		/// ";" and the generated keys.
		/// </summary>
		public int processCheckLicence(string project, string entrykey, string product, string regname, int usedCopyProtection,
			string instcode, WebProject proj, ref string keys, ref string errormessage, ref bool isAbused, int days, string licenceinfo, string maxversion, string currentversion)
		{
			int iRet = 0;

			try
			{
				int iNoForResult = getNumberOfActivationsForRequest(project, entrykey);
				if (iNoForResult >= 0)
				{
					if (iNoForResult == 0)
					{
						onlyStoreRequest = false;
						if (iRet == 0)
						{
							if (proj.EntryRequired)
							{
								log.Warn(String.Format("Key {0} could not be found in database! Configuration says it has to be inserted before it can be used!", entrykey));
								onlyStoreRequest = true;
								iRet = 3015;
							}
							else
							{
								log.Debug(String.Format("Key {0} is a new one.", entrykey));
								onlyStoreRequest = false;
								// An unknown key is created as a licence activation with Keytype
								// 3, unless the project requires keys to be entered first.
								createWASActivation(project, "Licence", entrykey, 3, days, licenceinfo, maxversion);
							}
						}
					}
					else
					{
						onlyStoreRequest = false;
						processFoundActivation();

						// check if the act is locked or expired or has reached the max. tries
						int chkKeyResult = checkKeyOk(act, proj.NoOfAllowedEntryOccur, ref isAbused, currentversion);
						switch (chkKeyResult)
						{
							// Tries are used up, but a request that matches an existing active
							// slot can still pass as a reactivation if the project allows it.
							// isThisAReActivation may also choose a slot as a side effect.
							case -1: // number of tries (NoOfAllowedEntryOccur)
								// Check if, in case the musage info is different from the already stored one, this is a reactivation
								bool itisAReact1 = isThisAReActivation(getWASActivationID(), this.req_bo, proj.CheckInstCodeTypes
									, proj.MinIdenticalInstcodes, proj.IgnoreLocalInstCodes, proj.SimpleDeactivateMatching, proj.UseHostnameMatching
									, act.Tries.GetValueOrDefault(), act.MaxTries.GetValueOrDefault() == 0 ? proj.NoOfAllowedEntryOccur : act.MaxTries.GetValueOrDefault(),
									false
									, proj.AllowReactivation
									);
								if (proj.AllowReactivation)
								{
									if (itisAReact1)
									{
										itIsAReactivation = true;
										log.Info(String.Format("Usage of key {0} is a Reactivation", entrykey));
										enterLinkForReactivation();
									}
									else
									{
										log.Info(String.Format("Key {0} is already used and the call does not match an AllowReactivation condition", entrykey));
										iRet = 3010;
									}
								}
								else
								{
									log.Info(String.Format("Key {0} is already used and AllowReactivation is turned off", entrykey));
									iRet = 3010;
								}
								break;
							case -2:
								log.Info(String.Format("Key {0} is locked", entrykey));
								iRet = 3018;
								break;
							case -3:
								log.Warn("Unknown error in CheckKeyOk");
								iRet = 3010;
								break;
							case -4:
								log.Info(String.Format("Key {0} has expired", entrykey));
								iRet = 3019;
								break;
							case -5:
								log.Info(String.Format("Key {0} version is outdated", entrykey));
								iRet = 3021;
								break;
							case 0:     // okay
							case 1:     // Its a found, then checked remote desktop for freetest
								// Check if, in case the musage info is different from the already stored one, this is a reactivation
								bool itisAReact = isThisAReActivation(getWASActivationID(), this.req_bo, proj.CheckInstCodeTypes
									, proj.MinIdenticalInstcodes, proj.IgnoreLocalInstCodes, proj.SimpleDeactivateMatching, proj.UseHostnameMatching
									, act.Tries.GetValueOrDefault(), act.MaxTries.GetValueOrDefault() == 0 ? proj.NoOfAllowedEntryOccur : act.MaxTries.GetValueOrDefault(),
									chkKeyResult == 1
									, proj.AllowReactivation
									);
								if (itisAReact)
								{
									itIsAReactivation = true;
									log.Debug(String.Format("Key {0} exists and is now reactivated", entrykey));
									enterLinkForReactivation();
								}
								else
								{
									log.Debug(String.Format("Key {0} exists but can be used another time", entrykey));
									enterLinkForActivation();
								}
								break;
							default:
								log.Debug(String.Format("Unknown returncode of checkKeyok: {0}", chkKeyResult));
								iRet = 3998;
								break;
						}
					}
				}
				else
				{
					log.Error("Error at reading from tblWASActivation");
					iRet = 3009;
				}

				// get number of days for next check in key
				if (iRet == 0)
				{
					int iVal = 0;
					// Get time between checks for this license key. (If its 0 -> licence will expire!)
					if (act.CheckLicenceDays.GetValueOrDefault() != 0)
					{
						iVal = act.CheckLicenceDays.GetValueOrDefault();
					}
					else
					{
						// 2019-09-05: Changed from using checkmoduledays to checklicencedays only
						iVal = proj.CheckLicenceDays;
					}
					if (iVal > 0)
					{
						TimeSpan ts = new TimeSpan(iVal, 0, 0, 0);
						DateTime dt = DateTime.Now.Add(ts);
						keys = SWUtil.getDateTimeToISOStr(dt);
					}
					else
					{
						keys = iVal.ToString();
					}
				}
				// now create the key for using which has to return to the customer
				if (iRet == 0)
				{
					if (!string.IsNullOrEmpty(product))
					{
						ALGkeys alg = new ALGkeys();
						int iErrCode = KeyGeneration.createActivationKeys(proj, product, instcode, usedCopyProtection, alg);
						if (iErrCode == 0)
						{
							string sKeys = "";
							iRet = alg.returnAndProtocollAnswerKeys(this, usedCopyProtection, ref sKeys);
							// The key string becomes "<next check>;<keys>".
							keys = keys + ";" + sKeys;
							log.Debug(String.Format("returnAndProtocollAnswerKeys returns {0}", iRet));
						}
						else
						{
							log.Error(String.Format("createActivationKeys for product {0} failed", product));
							iRet = iErrCode;
							errormessage = String.Format("Creating keys failed with error {0}", iErrCode);
						}
						// The client gets no keys: the try entered above is given back.
						if (iRet != 0)
						{
							invalidateTry(0, itIsAReactivation);
						}
					}
					else
					{
						// The argument is not used in this message.
						log.Warn(String.Format("Product is empty!", product));
					}
				}
			}
			catch (Exception ex)
			{
				log.Error("processCheckLicence failed.", ex);
				if (iRet == 0) { iRet = 3998; }
			}

			if (iRet != 0)
			{
				// Unless the key is locked, expired or of an outdated version, the client
				// will have its acknowledge processed as a deactivation
				if (!(
					// Key is locked, expired
					iRet == 3018
					|| iRet == 3019
					// Outdated version
					|| iRet == 3021
					))
					toack.AckType = 0;
			}
			return iRet;
		}

		/// <summary>
		/// performs a deactivation having the key and the request
		/// </summary>
		/// <returns>int</returns>
		public int processDeactivate(string project, string module, string entrykey, int keytype, WebProject proj, string GUIuser)
		{
			int iRet = 0;

			try
			{
				using (MySqlConnection conn = new MySqlConnection(connectionString))
				{
					conn.Open();

					ASActivationService act_svc = new ASActivationService(conn);
					acts = act_svc.LoadByQuery(getSQLforActivation(project, module, entrykey, keytype), null);
					if (acts.Count > 0)
					{
						act = acts[0];
						// In this case we link a request to the already existing activation
						reqactlink.idxWASActivation = act.idWASActivation;
						onlyStoreRequest = false;

						// Find active slots and return the matching one
						ASRequestService svc_req = new ASRequestService(conn);
						ASInstCodeService svc_inc = new ASInstCodeService(conn);
						ASActivationSlotService svc_slot = new ASActivationSlotService(conn);
						ASActivationSlotAggregate slots = svc_slot.LoadByQuery(
              $@"
SELECT * 
FROM tblWASActivationSlot
WHERE idxWASActivation = {act.idWASActivation}", null);

            List<ASSlotBO> slotBOs = new List<ASSlotBO>();
						foreach (ASActivationSlot s in slots)
						{
							ASSlotBO slotBO = new ASSlotBO();
							slotBO.slot = s;
							if (!slotBO.LoadRequestAndInstcodes(svc_req, svc_inc))
							{
								throw new Exception($@"Error loading request WASActivationSlot {s.idWASActivationSlot}");
							}
							slotBOs.Add(slotBO);
						}
						ASSlotBO notMatchedSlotButMaybe = null;
						foreach (ASSlotBO sBO in slotBOs)
						{
							int match = sBO.matchesRequestWithType(req_bo , proj.CheckInstCodeTypes
								, proj.MinIdenticalInstcodes, proj.IgnoreLocalInstCodes, proj.UseHostnameMatching
							);
              if (match != 0)
              {
                if (sBO.slot.Active)
                {
                  slot = sBO.slot;
                  toack.RollbackScript += $@"UPDATE tblWASActivationSlot SET ReactRecogType = '{slot.ReactRecogType}', Active = {slot.Active}, idxRequestOfLastDeactivation = {(slot.idxRequestOfLastDeactivation.GetValueOrDefault() > 0 ? slot.idxRequestOfLastDeactivation.ToString() : "NULL")} WHERE idWASActivationSlot = {slot.idWASActivationSlot};";
                  slot.ReactRecogType = LPWebConstants.convertMatchType(match);
                  slot.Active = false;
                  slot.idxRequestOfLastDeactivation = req_bo.request.idWASRequest;
                  slot.idxRequestForInstcodes = req_bo.request.idWASRequest;
                  slot.Hostname = string.IsNullOrEmpty(req_bo.request.Hostname) ? req_bo.request.IPAddress : req_bo.request.Hostname;
                  slot.Hosttype = req_bo.request.Hosttype;
                  break;
                }
                else
                {
                  // Only the last inactive match seen is kept.
                  notMatchedSlotButMaybe = sBO;
                  notMatchedSlotButMaybe.slot.ReactRecogType = LPWebConstants.convertMatchType(match);
                }
              }

            }
						if (slot != null)
            {
              iRet = saveForDeactivation(true, GUIuser);
            }
            else
            {
              // we have no matching slot, ...
              if (notMatchedSlotButMaybe != null)
              {
                iRet = saveForDeactivation(false, GUIuser);
              }
              else
              {
                log.Info($@"A matching slot for this deactivation could not be found. Nevertheless this request will be allowed,");
                iRet = 0;
                // This count and the update below use ASConfiguration.ConnectionString outside any
                // transaction, so the Tries change is not rolled back with the rest. A failed
                // count gives -1.
                int noOfActive = (int)SWUtilMySql.getLongByQuery(ASConfiguration.ConnectionString
                    , $@"
SELECT count(*) as cnt 
FROM tblWASActivationSlot 
WHERE idxWASActivation = {act.idWASActivation}
AND ifnull(Active, 0) <> 0", "cnt", -1);
                if (noOfActive < act.Tries)
                {
                  log.Debug($@"In the Activation {act.idWASActivation} are less active slots ({noOfActive}) than registered tries({act.Tries}). Due to this Deactivation the Tries will be decreased.");
                  act.Tries = act.Tries == null ? null : (int?)(act.Tries.GetValueOrDefault() - 1);

                  SWUtilMySql.execQuery(ASConfiguration.ConnectionString
                    , $@"
UPDATE tblWASActivation
SET Tries = {act.Tries}
WHERE idWASActivation = {act.idWASActivation}");

                }

              }
            }
					}
					else
					{
						// Key to deactivate does not exist
						log.Debug($@"Key {entrykey} to deactivate can not be found.");
						iRet = 3015;
						// But still store request...
						onlyStoreRequest = true;
					}
				}
			}
			catch (Exception ex)
			{
				log.Error(String.Format("Error at reading from tblWASActivation"), ex);
				iRet = 3009;
				// But still store request...
				onlyStoreRequest = true;
			}
			return iRet;
		}

		/// <summary>
		/// Saves activation, slot and link in one transaction. The request is saved with a null
		/// transaction, so its write is not part of the rollback. Tries goes down only when an
		/// active slot was freed and Tries is positive. Returns 0, or 3009 after a rollback.
		/// </summary>
		private int saveForDeactivation(bool useActiveSlot, string GUIuser)
		{
			int iRet = 3998;
			log.Debug($@"Saving for Deactivation...");
			using (MySqlConnection conn = new MySqlConnection(connectionString))
			{
				conn.Open();

				// Deactivate
				ASActivationService act_svc = new ASActivationService(conn);
				ASRequestService req_svc = new ASRequestService(conn);
				ASActivationSlotService slot_svc = new ASActivationSlotService(conn);
				ASRequestActivationLinkService reqactlink_svc = new ASRequestActivationLinkService(conn);
        reqactlink.idxWASActivation = act.idWASActivation;
				if (useActiveSlot)
				{
					reqactlink.idxWASActivationSlot = slot.idWASActivationSlot;

					// Method 1 (of 2) for Deactivation: decrement Tries
					if (act.Tries.GetValueOrDefault() > 0)
					{
						toack.RollbackScript += $@"UPDATE tblWASActivation SET Tries = {act.Tries.GetValueOrDefault()} WHERE idWASActivation = {act.idWASActivation};";
						act.Tries = act.Tries.GetValueOrDefault() - 1;
					}
				}
        req_bo.request.Deactivated = DateTime.Now;

				if (string.IsNullOrEmpty(GUIuser))
				{
					req_bo.request.DeactivatedBy = $@"WebService";
				}
				else
				{
					req_bo.request.DeactivatedBy = GUIuser;
				}

				// now begin transaction explicitly because there is no other query at this routine
				MySqlTransaction mytrans = conn.BeginTransaction();
				try
				{
					// wa_Activation
					if (!act_svc.Save(act, mytrans))
					{
						throw new Exception("Saving WASActivation failed.");
					}

					// wa_ActivationSlot
					if (slot != null)
					{
						if (!slot_svc.Save(slot, mytrans))
						{
							throw new Exception("Saving WASActivationSlot failed.");
						}
					}
					else
					{
						log.Debug($@"No slot to save");
					}

					// tblWASRequestActivationLink
					if (!reqactlink_svc.Save(reqactlink, mytrans))
					{
						throw new Exception("Saving WASRequestActivationLink failed.");
					}
					// wa_Request
					if (!req_svc.Save(req_bo.request, null))
					{
						throw new Exception("Saving WASRequest failed.");
					}
					mytrans.Commit();
					iRet = 0;
				}
				catch (Exception ex)
				{
					mytrans.Rollback();
					log.Error($@"Error saving dataset at processing a deactivation", ex);
					iRet = 3009;
				}
			}
			return iRet;
		}
		/// <summary>
		/// Licence entries only: Keytype 3 with module 'Licence', empty or null.
		/// </summary>
		private string getSQLforLicenceEntry(string project, string entrykey)
		{
			string sSql = "select * from tblWASActivation " +
				" where Projectname = '" + escapeSql(project) + "' " +
				" and ((ModuleID = N'Licence') " +
				" or (ModuleID = N'') or (ModuleID is null)) ";
			if (string.IsNullOrEmpty(entrykey))
			{
				sSql += " and ((Entrykey is null) or (Entrykey = N'')) ";
			}
			else
			{
				sSql = sSql + " and Entrykey = '" + escapeSql(entrykey) + "' ";
			}
			// This query filters on a column named Module, while the others use ModuleID.
			sSql = sSql + " and Keytype = " + 3.ToString();
			return sSql;
		}

		private string getSQLforModuleEntry(string project, string module, string entrykey)
		{
			string sSql = "select * from tblWASActivation " +
				" where Projectname = '" + escapeSql(project) + "' " +
				" and Module = '" + escapeSql(module) + "' ";
			if (string.IsNullOrEmpty(entrykey))
			{
				sSql += " and ((Entrykey is null) or (Entrykey = N'')) ";
			}
			else
			{
				sSql = sSql + " and Entrykey = '" + escapeSql(entrykey) + "' ";
			}
			sSql = sSql + " and Keytype = " + 2.ToString();
			return sSql;
		}

		/// <summary>
		/// Passes null through. Other values are escaped for use inside single-quoted MySQL
		/// literals.
		/// </summary>
		private static string escapeSql(string value)
		{
			return value == null ? null : MySqlHelper.EscapeString(value);
		}


		/// <summary>
		/// Invalidates a try
		/// </summary>
		/// <param name="cmd"></param>
		public bool invalidateTry(int cmd, bool itWasAReactivation)
		{
			//  --invalidates any try
			//  --set data (quantity, date, desktop) back to former state 
			if (act.Tries.GetValueOrDefault() > 0)
			{
				if (slot != null)
				{
					slot.Hostname = backup_Hostname;
					slot.Hosttype = backup_Hosttype;
					slot.Active = backup_Active;
				}
				else
				{
					log.Warn($@"No slot set in Activation {act.Entrykey}");
				}

				if (!itWasAReactivation)
				{
					// a normal Activation
					act.Tries = act.Tries.GetValueOrDefault() - 1;

					// wenn ein Slot gefunden wurde, wurde mit diesem bereits was passiert
					if (slot != null)
					{
						// set the new values back to the backupped values if different from -1
						if (backup_NoOfActivations >= 0)
						{
							slot.NoOfActivations = backup_NoOfActivations;
						}
						if (backup_NoOfReactivations >= 0)
						{
							slot.NoOfReactivations = backup_NoOfReactivations;
						}
						if (backup_idxRequestForInstcodes > 0)
						{
							slot.idxRequestForInstcodes = backup_idxRequestForInstcodes;
						}
						else
						{
							slot.idxRequestForInstcodes = null;
						}
						if (backup_idxRequestOfLastActivation > 0)
						{
							slot.idxRequestOfLastActivation = backup_idxRequestOfLastActivation;
						}
						else
						{
							slot.idxRequestOfLastActivation = null;
						}
					}
					else
					{
						// In diesem Fall wurde das erst einmalige Anlegen eines Slots invalidiert
						// new activations will be deleted anyhow
					}
				}
				else
				{
					// in case of a reactivation only some data in the slot will be restored..
					// Das Feld ReactRecogType wird hier nicht invalidiert, da es nichts schadet, wenn im Hostecode des DB-Sets stehen bleibt
					if (slot != null)
					{
						if (backup_NoOfReactivations >= 0)
						{
							slot.NoOfReactivations = backup_NoOfReactivations;
						}
						if (backup_idxRequestForInstcodes > 0)
						{
							slot.idxRequestForInstcodes = backup_idxRequestForInstcodes;
						}
						else
						{
							slot.idxRequestForInstcodes = null;
						}
						if (backup_idxRequestOfLastReactivation > 0)
						{
							slot.idxRequestOfLastReactivation = backup_idxRequestOfLastReactivation;
						}
						else
						{
							slot.idxRequestOfLastReactivation = null;
						}

					}
					else
					{
					}
				}

				// if invalidation has to happen to the tries of a new Activtion, 
				// then store only the request
				if (!(act.idWASActivation > 0))
				{
					doNotStoreActivationAndHist = true;
				}
			}
			return true;
		}

		/// <summary>
		/// Adds a key of an answer to the list which are to be acknowledged later
		/// </summary>
		/// <param name="theKey">The key which has to be sent (to calling live product)</param>
		/// <param name="theKeyType">The type of the key; int which is equivalent to enum KeyType</param>
		public void addUnacknowledgedAnswerKey(string theKey, int theKeyType)
		{
			ASAnswer answ = new ASAnswer();
			answs.Add(answ);
			answ.idxWASRequest = getWASRequestID();
			answ.SentKey = theKey;
			answ.Keytype = theKeyType;
			answ.IsAcknowledged = false;
		}

		/// <summary>
		/// Same rule as in processCheckLicence: a non-zero activation value wins, otherwise the
		/// project's days for the module are used. A positive result is also stored as
		/// NextCheckLicence in the request.
		/// </summary>
		public string getNextValidation(WebProject proj, string module)
		{
			string sISODate = "";
			int iDays = 0;
			if (act.CheckLicenceDays.GetValueOrDefault() != 0)
			{
				iDays = act.CheckLicenceDays.GetValueOrDefault();
			}
			else
			{
				iDays = proj.getCheckModuleDays(module);
			}

			if (iDays > 0)
			{
				TimeSpan ts = new TimeSpan(iDays, 0, 0, 0);
				DateTime dt = DateTime.Now.Add(ts);
				req_bo.request.NextCheckLicence = dt;
				sISODate = SWUtil.getDateTimeToISOStr(dt);
			}
			else
			{
				sISODate = iDays.ToString();
			}

			return sISODate;
		}

		public string getEndValidation(WebProject proj, string module)
		{
			string sISODate = "";

			return sISODate;
		}

		/// <summary>
		/// Mode 0 downloads nothing. With no lvsname, the query orders by created DESC, so readLVS
		/// receives the newest set first. idLVS stays 0 unless the read succeeds.
		/// </summary>
		public string getLicData(int mode, bool useUnicode, string lvsname, string code, ref int idLVS, string separator)
		{
			string sRet = "";
			idLVS = 0;
			if (mode == 0)
			{
				log.Debug("Downlod no data");
			}
			else
			{
				// Vorerst nur die letzten gespeicherten Lizenzdaten abholen
				string readSql;
				if (string.IsNullOrEmpty(lvsname))
				{
					readSql = $@"
select v.* 
from tblLVSActivation a inner join tblLicValueSet v on a.idxLicValueSet = v.idLicValueSet 
where a.idxWASActivation = {act.idWASActivation}
order by v.created DESC";
				}
				else
				{
					readSql = $@"
select v.* 
from tblLVSActivation a inner join tblLicValueSet v on a.idxLicValueSet = v.idLicValueSet
where a.idxWASActivation = {act.idWASActivation}
and v.LVSName = '{escapeSql(lvsname)}'";
				}

				LVSBO lvsbo = new LVSBO(connectionString);
				string resString = string.Empty;
				int iErr = lvsbo.readLVS(readSql, code, mode, useUnicode, act.idWASActivation, ref resString, separator);
				if (iErr == 0)
				{
					idLVS = lvsbo.myLicValueSet.idLicValueSet;
					sRet = resString;
				}
			}
			return sRet;
		}


		/// <summary>
		/// Checks if an existing Activation in DB can (still) be used
		/// Tests a fixed list of conditions
		/// </summary>
		/// <param name="act">The Activation itself</param>
		/// <param name="maxTries">The default value to check for number of Tries when activation says "tries == 0").
		/// When activation was written with tries(!=0) this is the correct number of tries</param>
		/// <param name="isAbused">Will be set if this key was abused before</param>
		/// <returns>
		///  0 	key is found and can be used
		///	 1	key is found but infinite usage is allowed
		/// -1	key is found but can not any more be used due to number of tries
		/// -2	key is found but has been deactivated
		/// -3	key is found but can not any more be used due to other reaons
		/// -4	key is found but can not be used because it has expired
		/// -5  key is found but is can not be used because of outdated version
		/// </returns>
		public int checkKeyOk(ASActivation act, int maxTries, ref bool isAbused, string currentversion)
		{
			isAbused = act.IsAbused == 1;
			if (isAbused)
			{
				log.Warn($@"Key '{act.Entrykey}' seems to be abused!");
			}

			// -3 remains only if no branch below sets a value. With the checks as written, every
			// path sets one.
			int retval = -3;

			if (act.IsLocked)
			{
				log.Info(String.Format("Key '{0}' is locked!", act.Entrykey));
				retval = -2;
			}
			else if (!LPUtils.isDateNotSet(act.ExpiresAt) && act.ExpiresAt.Date < DateTime.Now.Date)
			{
				log.Info(String.Format("Key '{0}' has expired!", act.Entrykey));
				retval = -4;
			}
			else
			{
				// Version outdated?
				if (LPUtils.IsVersionOutdated(act.MaxVersion, currentversion))
				{
					log.Info(String.Format("Version {0} is outdated({1})!", act.MaxVersion, currentversion));
					retval = -5;
				}
				else
				{
					// Für wieviele Slots darf dieses Keyverwendet werden?
					// Wenn act.MaxTries == 0, dann gilt der übergebene Wert maxTries
					int iMaxTries = maxTries;
					if (act.MaxTries.GetValueOrDefault() != 0)
					{
						iMaxTries = act.MaxTries.GetValueOrDefault();
						log.Info(String.Format("Key '{0}' - MaxTries-value {1} will be used.", act.Entrykey, iMaxTries));
					}
					// Tries are checked before the -1 limit, so an infinite key with 0 tries
					// returns 0, not 1. Example: Tries 2, limit 3 gives 0, and Tries 3, limit 3
					// gives -1.
					if (act.Tries.GetValueOrDefault() < iMaxTries)
					{
						log.Info(String.Format("Key '{0}' - (Another) usage is allowed.", act.Entrykey));
						retval = 0;
					}
					else if (iMaxTries == -1)
					{
						log.Info(String.Format("Key '{0}' - is found but infinite usage is allowed.", act.Entrykey));
						retval = 1;
					}
					else
					{
						log.Info(String.Format("Key '{0}' has exceeded the allowed tries ({1}).", act.Entrykey, iMaxTries));
						retval = -1;
					}

				}
			}

			return retval;
		}

		/// <summary>
		/// Checks if the actual call is a reactivation or not.
		/// </summary>
		/// <param name="idxWASActivation">This activation</param>
		/// <param name="req_bo">The request BO(=Request + Inst.codes)</param>
		/// <param name="alCheckInstCodeTypes"></param>
		/// <param name="iMinIdenticalInstcodes"></param>
		/// <param name="ignoreLocalInstCodes"></param>
		/// <param name="useSimpleDeactivateMatching"></param>
		/// <param name="useHostnameMatching"></param>
		/// <param name="act_tries"></param>
		/// <param name="act_maxtries"></param>
		/// <param name="infiniteSlots">If the Activation supports infinite number of Tries/Slots</param>
		/// <param name="allowReactivation">If matching slots may be reused in case of also matching</param>
		/// <returns>true, between the last reguest and the new one could be found a logical match</returns>
		public bool isThisAReActivation
			(int idxWASActivation, ASRequestBO req_bo
			, ArrayList alCheckInstCodeTypes, int iMinIdenticalInstcodes, bool ignoreLocalInstCodes, bool useSimpleDeactivateMatching, bool useHostnameMatching
			, int act_tries, int act_maxtries, bool infiniteSlots
			, bool allowReactivation
			)
		{
			bool retVal = false;
			try
			{
				log.Debug($@"Checking if this is a reactivation for key {req_bo.request.TheKey} ({idxWASActivation})...");

				// Find active slots and return the matching one
				using (MySqlConnection conn = new MySqlConnection(connectionString))
				{
					conn.Open();
					ASRequestService svc_req = new ASRequestService(conn);
					ASInstCodeService svc_inc = new ASInstCodeService(conn);
					ASActivationSlotService svc_slot = new ASActivationSlotService(conn);
					ASHistoryService svc_hist = new ASHistoryService(conn);

					// first: all slots of this activation
					ASActivationSlotAggregate slots = svc_slot.LoadByQuery($@"
SELECT * 
FROM tblWASActivationSlot
WHERE idxWASActivation = {act.idWASActivation}", null);
					List<ASSlotBO> slotBOs = new List<ASSlotBO>();
					foreach (ASActivationSlot s in slots)
					{
						ASSlotBO slotBO = new ASSlotBO();
						slotBO.slot = s;
						if (!slotBO.LoadRequestAndInstcodes(svc_req, svc_inc))
						{
							throw new Exception($@"Error loading request WASActivationSlot {s.idWASActivationSlot}");
						}
						slotBOs.Add(slotBO);
					}
					// 1st pass: only try to match an active slot
					ASSlotBO notMatchedSlotButMaybe = null;
					foreach(ASSlotBO sBO in slotBOs)
					{
						log.Debug($@"### id {sBO.slot.idWASActivationSlot} created at {sBO.slot.Created} modified at {sBO.slot.Modified}");
						int match = sBO.matchesRequestWithType(req_bo
							, alCheckInstCodeTypes, iMinIdenticalInstcodes, ignoreLocalInstCodes, useHostnameMatching
							);
						if (match != 0)
						{
							if (sBO.slot.Active)
							{
								if (allowReactivation)
								{
									slot = sBO.slot;
									toack.RollbackScript += $@"UPDATE tblWASActivationSlot SET ReactRecogType = '{slot.ReactRecogType}' WHERE idWASActivationSlot = {slot.idWASActivationSlot};";
									slot.ReactRecogType = LPWebConstants.convertMatchType(match);
									retVal = true;
									break;
								}
							}
							else
							{
								if (allowReactivation)
								{
									notMatchedSlotButMaybe = sBO;
									notMatchedSlotButMaybe.slot.ReactRecogType = LPWebConstants.convertMatchType(match);
								}
								else
								{
									slot = sBO.slot;
									toack.RollbackScript += $@"UPDATE tblWASActivationSlot SET ReactRecogType = '{slot.ReactRecogType}' WHERE idWASActivationSlot = {slot.idWASActivationSlot};";
									slot.ReactRecogType = LPWebConstants.convertMatchType(match);
								}
							}
						}
					}

					// 2nd pass: when we have not found a slot, create a new one, only because we do not know if it will be reused afterwards
					if (slot == null)
					{
						if (act_tries < act_maxtries || infiniteSlots)
						{
							// if we have found a matching slot that is NOT active we can use this
							if (notMatchedSlotButMaybe != null)
							{
								log.Debug("Using former inactive but matching slot");
								slot = notMatchedSlotButMaybe.slot;
							}
							// 2021-02-11
							// else we have to create a new one if tries remain upt to the maximum tries number
							else
							{
								// The slot count limits new slots. Example: 2 slots and a maximum
								// of 3 means a new slot may be created.
								if (slotBOs.Count < act_maxtries)
								{
									log.Debug("Using a new Slot.");
									toack.RollbackScript += $@"DELETE FROM tblWASRequestActivationLink WHERE idxWASActivationSlot = %%slotid%%;";
									toack.RollbackScript += $@"DELETE FROM tblWASActivationSlot WHERE idWASActivationSlot = %%slotid%%;";
									slot = new ASActivationSlot();
									// Slot creation will be done during next routines. We indicate this by definition sting content
									slot.ReactRecogType = "";
								}
								else
								{
									// 2021-02-11
									// find not active slot and use it
									bool itWorked = false;
									foreach(ASSlotBO sBO in slotBOs)
									{
										if (!sBO.slot.Active)
										{
											slot = sBO.slot;
											itWorked = true;
											break;
										}
									}
									if (!itWorked)
									{
										if (infiniteSlots)
										{
											log.Debug("Using a new Slot for infinite number of slots.");
											toack.RollbackScript += $@"DELETE FROM tblWASRequestActivationLink WHERE idxWASActivationSlot = %%slotid%%;";
											toack.RollbackScript += $@"DELETE FROM tblWASActivationSlot WHERE idWASActivationSlot = %%slotid%%;";
											slot = new ASActivationSlot();
											// Slot creation will be done during next routines. We indicate this by definition sting content
											slot.ReactRecogType = "";
										}
										else
										{
											// Here we find an inconsistency of the activation-tries count: There are existing slots but not in the activation.tries count
											// We decrement it to the actual number of slots
											act.Tries = slots.Count;
											log.Error($@"Problem at WASActivation {idxWASActivation}: tries is {act_tries}, maxtries is {act_maxtries} but there are {slots.Count} active Slots. Tries will be chenged to {slots.Count}");
											SWUtilMySql.execQuery(connectionString, $@"
UPDATE tblWASActivation
SET Tries = {slots.Count}
WHERE idWASActivation = {idxWASActivation}");

										}
									}
									else
									{
										toack.RollbackScript += $@"UPDATE tblWASActivationSlot SET ReactRecogType = '{slot.ReactRecogType}' WHERE idWASActivationSlot = {slot.idWASActivationSlot};";
										slot.ReactRecogType = "";
									}
								}
							}
						}
						else
						{
							// The GUI should avoid now, thus
							// here only okay to do.
						}
					}
				}
			}
			catch (Exception ex)
			{
				log.Error("Check for Reactivation failed.", ex);
				retVal = false;
			}
			if (retVal)
			{
				log.Debug($@"Checked as a reactivation for key {req_bo.request.TheKey} ({idxWASActivation}).");
			}
			else
			{
				log.Debug($@"Checked as NO reactivation for key {req_bo.request.TheKey} ({idxWASActivation}).");
			}
			return retVal;
		}

	}
}
