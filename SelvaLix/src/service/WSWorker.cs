// Written for this build: the activation service's worker that the pages keep in
// Application["wsworker"]. Each job records the request and runs it through DataWorker
// (activation bookkeeping) and KeyGeneration (keys), as the client calls do.
using System;
using log4net;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.BObjects;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;

namespace SelvaLix.service
{
    public class WSWorker
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Result code for a project that is not configured (or not active).
        /// </summary>
        public const int UnknownProject = 3063;

        /// <summary>
        /// Licence check of a client by HTTP: records the request, then checks (or, for a new key
        /// where the project allows it, creates) the licence entry. ct is the caller's request
        /// type. Answer (JSON): ChkLicError (0 = licensed), NextCheck (ISO date, or the days when
        /// 0 or less), LicenceInfo and MaxVersion of the entry, Id (the request id given).
        /// </summary>
        public string ChkLic(string project, int ct, string entry, string sysid, string customer, string email,
            string version, string ip, string host, string id)
        {
            JObject answer = new JObject();
            int rc;
            string keys = "";
            ASActivation act = null;
            WebProject proj = ASConfiguration.Projects.getProject(project ?? "");
            if (proj == null)
            {
                log.Warn(string.Format("ChkLic for unknown project {0}", project));
                rc = UnknownProject;
            }
            else
            {
                LPAdvRequest req = newRequest(project, "Licence", entry, customer, email, sysid, host, ct, "LP");
                req.AppVersion = version ?? "";
                DataWorker dw = new DataWorker(ASConfiguration.ConnectionString, id);
                rc = checkLicence(dw, req, ip, proj, "", 0, ref keys);
                act = dw.act;
            }
            answer.Add("ChkLicError", rc);
            answer.Add("NextCheck", rc == 0 ? keys.Split(';')[0] : "");
            answer.Add("LicenceInfo", rc == 0 && act != null ? act.LicenceInfo ?? "" : "");
            answer.Add("MaxVersion", rc == 0 && act != null ? act.MaxVersion ?? "" : "");
            answer.Add("Id", id ?? "");
            return answer.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Activation key for a user of the admin app ("LP") or the customer portal ("CP"): checks
        /// the licence entry of the key like a client call and returns the unlock key made for
        /// the module and the user's system id with the given installation code type.
        /// </summary>
        public ActivationKeyForCP getActivationKeyForUser(string project, string module, string key, string customer,
            string email, string sysid, int instcodeType, string ip, string caller)
        {
            ActivationKeyForCP result = new ActivationKeyForCP();
            WebProject proj = ASConfiguration.Projects.getProject(project ?? "");
            if (proj == null)
            {
                log.Warn(string.Format("getActivationKeyForUser for unknown project {0}", project));
                result.ResultCode = UnknownProject;
                return result;
            }
            LPAdvRequest req = newRequest(project, module, key, customer, email, sysid, "", (int)LPAdvRequest.EnumRequesttype.art_InitLicence, caller);
            string keys = "";
            DataWorker dw = new DataWorker(ASConfiguration.ConnectionString, LPUtils.GetNewID());
            result.ResultCode = checkLicence(dw, req, ip, proj, module, instcodeType, ref keys);
            if (result.ResultCode == 0)
            {
                // keys: "<next check>;<unlock key>;<module>;<further key>;<module>..."
                string[] parts = keys.Split(';');
                result.ActivationKey = parts.Length > 1 ? parts[1] : "";
                if (string.IsNullOrEmpty(result.ActivationKey))
                {
                    result.ResultCode = 3101;
                }
            }
            return result;
        }

        /// <summary>
        /// Frees one slot of an activation from the admin app ("User") or the portal ("CP"):
        /// records the deactivation request, marks the slot inactive and gives the try back.
        /// Returns 0, 3015 when activation or slot is unknown, 3010 when the slot is not active,
        /// 3009 when storing fails.
        /// </summary>
        public int deactivateSlotByGUI(string ip, int idWASActivation, int idWASActivationSlot, string user, string caller)
        {
            try
            {
                using (MySqlConnection conn = new MySqlConnection(ASConfiguration.ConnectionString))
                {
                    conn.Open();
                    ASActivationAggregate acts = new ASActivationAggregate(new ASActivationService(conn).LoadByQuery(
                        "SELECT * FROM tblWASActivation WHERE idWASActivation = @id", null, new { id = idWASActivation }));
                    ASActivationSlotAggregate slots = new ASActivationSlotAggregate(new ASActivationSlotService(conn).LoadByQuery(
                        "SELECT * FROM tblWASActivationSlot WHERE idWASActivationSlot = @slot AND idxWASActivation = @id", null, new { slot = idWASActivationSlot, id = idWASActivation }));
                    if (acts.Count == 0 || slots.Count == 0)
                    {
                        log.Warn(string.Format("Slot {0} of activation {1} not found", idWASActivationSlot, idWASActivation));
                        return 3015;
                    }
                    ASActivation act = acts[0];
                    ASActivationSlot slot = slots[0];
                    if (!slot.Active)
                    {
                        log.Info(string.Format("Slot {0} is not active", idWASActivationSlot));
                        return 3010;
                    }
                    LPAdvRequest req = newRequest(act.Projectname, act.ModuleID, act.Entrykey, "", "", "", slot.Hostname, (int)LPAdvRequest.EnumRequesttype.art_DeactivateModule, caller);
                    ASRequestBO bo = req.protocolRequest(ASConfiguration.ConnectionString, ip, slot.Hosttype);
                    if (bo == null)
                    {
                        return 3009;
                    }
                    bo.request.Deactivated = DateTime.Now;
                    // tblWASRequest.DeactivatedBy holds 40 characters; a longer e-mail is cut.
                    string by = string.IsNullOrEmpty(user) ? caller : user;
                    bo.request.DeactivatedBy = by.Length > 40 ? by.Substring(0, 40) : by;
                    slot.Active = false;
                    slot.idxRequestOfLastDeactivation = bo.request.idWASRequest;
                    if (act.Tries.GetValueOrDefault() > 0)
                    {
                        act.Tries = act.Tries.GetValueOrDefault() - 1;
                    }
                    ASRequestActivationLink link = new ASRequestActivationLink();
                    link.idxWASRequest = bo.request.idWASRequest;
                    link.idxWASActivation = act.idWASActivation;
                    link.idxWASActivationSlot = slot.idWASActivationSlot;

                    MySqlTransaction trans = conn.BeginTransaction();
                    try
                    {
                        if (!new ASActivationService(conn).Save(act, trans)
                            || !new ASActivationSlotService(conn).Save(slot, trans)
                            || !new ASRequestActivationLinkService(conn).Save(link, trans)
                            || !new ASRequestService(conn).Save(bo.request, trans))
                        {
                            throw new Exception("Saving the deactivation failed.");
                        }
                        trans.Commit();
                    }
                    catch (Exception)
                    {
                        trans.Rollback();
                        throw;
                    }
                    log.Info(string.Format("Slot {0} of activation {1} deactivated by {2} ({3})", idWASActivationSlot, idWASActivation, bo.request.DeactivatedBy, caller));
                    return 0;
                }
            }
            catch (Exception ex)
            {
                log.Error("deactivateSlotByGUI failed", ex);
                return 3009;
            }
        }

        /// <summary>
        /// Deactivates the licence entry of the key (Keytype 3) on the slot that matches the
        /// request in dw; a dw without request gets one recorded for this call.
        /// </summary>
        public LPAdvResult doDeactivateLicence(string project, string entrykey, DataWorker dw, WebProject proj, string user)
        {
            return deactivate(project, "", entrykey, 3, "", "", "", dw, proj, user);
        }

        /// <summary>
        /// As doDeactivateLicence for a module key (Keytype 2); instcodes, hostname and systemid
        /// describe the computer to free when dw holds no request yet.
        /// </summary>
        public LPAdvResult doDeactivateModule(string project, string module, string entrykey, string instcodes, string hostname,
            string systemid, DataWorker dw, WebProject proj, string user)
        {
            return deactivate(project, module, entrykey, 2, instcodes, hostname, systemid, dw, proj, user);
        }

        private LPAdvResult deactivate(string project, string module, string entrykey, int keytype, string instcodes, string hostname,
            string systemid, DataWorker dw, WebProject proj, string user)
        {
            LPAdvResult res = new LPAdvResult();
            if (proj == null)
            {
                res.Returncode = UnknownProject;
                res.Errormessage = string.Format("Project {0} is not configured", project);
                return res;
            }
            if (dw.req_bo == null)
            {
                LPAdvRequest req = newRequest(project, module, entrykey, "", "", systemid, hostname, (int)LPAdvRequest.EnumRequesttype.art_DeactivateModule, "User");
                req.InstCodes = instcodes ?? "";
                if (!dw.protocolAdvRequest("", req, 0) || !dw.createObjects())
                {
                    res.Returncode = 3008;
                    res.Errormessage = "The request could not be stored";
                    return res;
                }
            }
            res.Returncode = dw.processDeactivate(project, module, entrykey, keytype, proj, user);
            if (res.Returncode != lpConnConst.lpcNoError)
            {
                res.Errormessage = string.Format("Deactivation of key {0} failed with {1}", entrykey, res.Returncode);
                if (dw.onlyStoreRequest)
                {
                    int ackId = -1;
                    dw.storeAll(res.Returncode, ref ackId, true);
                }
            }
            return res;
        }

        // Runs a licence check through DataWorker and stores its outcome; keys gets the check's
        // answer ("<next check>;<keys>").
        private int checkLicence(DataWorker dw, LPAdvRequest req, string ip, WebProject proj, string product, int instcodeType, ref string keys)
        {
            if (!dw.protocolAdvRequest(ip ?? "", req, 0) || !dw.createObjects())
            {
                return 3008;
            }
            string error = "";
            bool isAbused = false;
            int rc = dw.processCheckLicence(proj.Projectname, req.EntryKey, product, req.Customername, instcodeType,
                req.SystemID, proj, ref keys, ref error, ref isAbused, proj.ExpiresAfterDay, proj.DefaultLicenceInfo,
                proj.DefaultMaxVersion, req.AppVersion);
            if (rc != 0)
            {
                log.Info(string.Format("Licence check of {0} for project {1} gives {2} {3}", string.IsNullOrEmpty(req.EntryKey) ? "-" : "***", proj.Projectname, rc, error));
            }
            int ackId = -1;
            int stored = dw.storeAll(rc, ref ackId, true);
            return rc != 0 ? rc : stored;
        }

        private static LPAdvRequest newRequest(string project, string module, string entry, string customer, string email,
            string sysid, string host, int requesttype, string caller)
        {
            LPAdvRequest req = new LPAdvRequest();
            req.Projectname = project ?? "";
            req.Modulename = module ?? "";
            req.EntryKey = entry ?? "";
            req.Customername = customer ?? "";
            req.EMailAdr = email ?? "";
            req.SystemID = sysid ?? "";
            req.Hostname = host ?? "";
            req.Requesttype = requesttype;
            req.CallerType = caller ?? "";
            return req;
        }
    }
}
