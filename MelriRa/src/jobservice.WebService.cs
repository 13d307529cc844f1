// Written for this build: the web service class of jobservice.asmx, which the first commit's
// LpWeb/jobservice.asmx.cs does not hold (that file has only the protocol helpers). Its operations
// are those of the SOAP interface in SelvaLix/src/Registerserver/MelreZaASPNetWebServiceSoapClient.cs
// that a handler of the first commit does: each hands its request to WSWorker, DataWorker and the
// SelvaLix.service Call* classes and returns their result.
// Left out: TestMethod (no code does its work).
using System;
using System.Linq;
using System.Reflection;
using System.Web.Services;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MySql.Data.MySqlClient;
using PelteLinMySQL.NET;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using SelvaLix.Impl;
using SelvaLix.service;

namespace LpWeb
{
    [WebService(Namespace = "http://www.mirage-systems.de/", Name = "MelreZa-ASP.Net-WebService")]
    public class jobservice : WebService
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private WSWorker Worker
        {
            get { return (WSWorker)Application["wsworker"]; }
        }

        private string IP
        {
            get { return Context.Request.UserHostAddress; }
        }

        /// <summary>
        /// Licence check as JSON {Projectname, EntryKey, SysId, Customer, EMail, AppVersion}
        /// (the request CPConfiguration sends); answered by WSWorker.ChkLic.
        /// </summary>
        [WebMethod]
        public string ChkLic(string reqjson)
        {
            JObject req;
            try
            {
                req = JObject.Parse(reqjson ?? "");
            }
            catch (JsonException ex)
            {
                log.Warn("ChkLic called with a request that is no JSON object", ex);
                return new JObject { { "ChkLicError", 3061 } }.ToString(Formatting.None);
            }
            return Worker.ChkLic((string)req["Projectname"], 83, (string)req["EntryKey"], (string)req["SysId"],
                (string)req["Customer"], (string)req["EMail"], (string)req["AppVersion"], IP, Context.Request.UserHostName, LPUtils.GetNewID());
        }

        /// <summary>
        /// Activation of a module for the key's module entry of that module, or else its licence
        /// entry: the entry is checked (or made) and the keys for the module and the system id
        /// come back, with the id to acknowledge.
        /// </summary>
        [WebMethod]
        public LPResult ActivateModule(LPRequest request)
        {
            LPResult res = new LPResult();
            checkLicence(request, request.Modulename, 0, res);
            return res;
        }

        /// <summary>
        /// Check of the key's entry for a module (as in ActivateModule); answers the next and end
        /// of validation.
        /// </summary>
        [WebMethod]
        public LPAdvResult CheckModule(LPAdvRequest request)
        {
            LPAdvResult res = new LPAdvResult();
            checkLicence(request, "", 0, res);
            return res;
        }

        /// <summary>
        /// Frees the computer of the request from the key's module entry of the named module or,
        /// when the key has none, from its licence entry.
        /// </summary>
        [WebMethod]
        public LPAdvResult DeactivateModule(LPAdvRequest request)
        {
            request.Requesttype = (int)LPAdvRequest.EnumRequesttype.art_DeactivateModule;
            return deactivate(request, 0);
        }

        /// <summary>
        /// Licence values of the client (LicData: transport string) stored as the value set of
        /// the key's licence entry.
        /// </summary>
        [WebMethod]
        public int UploadLic(LPAdvRequest request)
        {
            return upload(request, 0).Returncode;
        }

        /// <summary>
        /// The value set of the key's licence entry as transport string (licData); all values,
        /// or with DownloadMode 2 the changed ones.
        /// </summary>
        [WebMethod]
        public LPAdvResult DownloadLic(LPAdvRequest request)
        {
            return download(request, 0);
        }

        /// <summary>
        /// Customer data for the key of the project (ticketed by the client).
        /// </summary>
        [WebMethod]
        public int SendCustomerinfo(LPCustomerinfo cust)
        {
            return sendCustomerinfo(cust, true);
        }

        /// <summary>
        /// Whether the module of the project is configured for key generation in-process: "0",
        /// "3063" for an unknown project, "3101" for an unknown module, "3102" for a licence
        /// definition without secure key.
        /// </summary>
        [WebMethod]
        public string TestConfiguration(string project, string moduleID)
        {
            WebProject proj = ASConfiguration.Projects.getProject(project ?? "");
            if (proj == null)
            {
                return WSWorker.UnknownProject.ToString();
            }
            string psk = "";
            return proj.doSimpleProduct(proj.GeneratorPath, proj.GeneratorConfig, moduleID, ref psk).ToString();
        }

        /// <summary>
        /// Redeems the id to acknowledge that an activation handed out: ok marks the answers of
        /// its request acknowledged, otherwise its rollback script undoes the activation. 0, 3014
        /// for an invalid ticket, 3015 for an unknown id.
        /// </summary>
        [WebMethod]
        public int Acknowledge(string ticket, int ackID, bool ok)
        {
            return acknowledge(ackID, ok, ticket);
        }

        /// <summary>
        /// Reads the projects anew (ASConfiguration.RefreshProjects), so projects and modules
        /// added since the start are known. 0, or 3014 for a ticket that is valid in the ticket
        /// time of no project.
        /// </summary>
        [WebMethod]
        public int Refresh(string ticket)
        {
            if (!ASConfiguration.Projects.Cast<WebProject>().Any(p => isTicketValid(ticket, p)))
            {
                log.Warn("Ticket in Refresh is invalid");
                return 3014;
            }
            ASConfiguration.RefreshProjects();
            return 0;
        }

        [WebMethod]
        public string Version(bool fullInfo)
        {
            Version v = typeof(WSWorker).Assembly.GetName().Version;
            return fullInfo ? v.ToString() : v.ToString(2);
        }

        /// <summary>
        /// A new serial for this server's own licence (ASConfiguration.ApplyNewSerial): "0" when
        /// applied, otherwise the error code.
        /// </summary>
        [WebMethod]
        public string License(string newSerial)
        {
            return ASConfiguration.ApplyNewSerial(newSerial).ToString();
        }

        [WebMethod]
        public string TestJoinCustomer(string listWithComma)
        {
            return CustomerHandling.testJoinCustomers(listWithComma);
        }

        /// <summary>
        /// A call of the LP client: parms are the coded parameters (ASRPs) of the request type,
        /// answered by the coded result (ASRRs), or "" when the request is too broken to answer.
        /// </summary>
        [WebMethod]
        public string ASReq(string projectname, int ctype, string parms)
        {
            WebProject proj = ASConfiguration.Projects.getProject(projectname ?? "");
            ASRPs asrps = new ASRPs(ctype, proj);
            int rc = asrps.unpackParams(parms);
            if (rc != 0)
            {
                log.Warn(string.Format("ASReq for project {0} refused with {1}", projectname, rc));
                return refuse(ctype, asrps.RPW, rc);
            }
            switch (asrps.Requesttype)
            {
                case "InitLicence":
                    {
                        CallInitLicence call = new CallInitLicence(asrps);
                        LPAdvRequest req = new LPAdvRequest();
                        call.fillAdvRequest(req);
                        LPAdvResult res = new LPAdvResult();
                        checkLicence(req, req.Modulename, call.Systemtype, res);
                        call.setResultByToken("KY", res.Keys);
                        return answer(call, res);
                    }
                case "CheckModule":
                    {
                        CallCheckModule call = new CallCheckModule(asrps);
                        LPAdvRequest req = new LPAdvRequest();
                        call.fillAdvRequest(req, call.getParamByToken("RT", -1));
                        LPAdvResult res = new LPAdvResult();
                        checkLicence(req, "", call.getParamByToken("ST", 0), res);
                        call.NextValidation = res.NextValidation;
                        call.EndValidation = res.EndValidation;
                        call.Keys = res.Keys;
                        call.NewWebActivationState = res.NewWebActivationState;
                        return answer(call, res);
                    }
                case "DeactivateModule":
                    {
                        CallDeactivateModule call = new CallDeactivateModule(asrps);
                        LPAdvRequest req = new LPAdvRequest();
                        call.fillAdvRequest(req);
                        return answer(call, deactivate(req, call.getParamByToken("ST", 0)));
                    }
                case "UploadLic":
                    {
                        CallUploadLic call = new CallUploadLic(asrps);
                        LPAdvRequest req = new LPAdvRequest();
                        call.fillAdvRequest(req, call.getParamByToken("RT", -1));
                        return answer(call, upload(req, call.getParamByToken("ST", 0)));
                    }
                case "DownloadLic":
                    {
                        CallDownloadLic call = new CallDownloadLic(asrps);
                        LPAdvRequest req = new LPAdvRequest();
                        call.fillAdvRequest(req, call.getParamByToken("RT", -1));
                        LPAdvResult res = download(req, call.getParamByToken("ST", 0));
                        call.LicData = res.licData;
                        return answer(call, res);
                    }
                case "SendCustomerinfo":
                    {
                        CallSendCustomerinfo call = new CallSendCustomerinfo(asrps);
                        LPCustomerinfo cust = new LPCustomerinfo();
                        call.fillCustomerinfo(cust);
                        return answer(call, new LPResult { Returncode = sendCustomerinfo(cust, false) });
                    }
                case "Acknowledge":
                    {
                        CallAcknowledge call = new CallAcknowledge(asrps);
                        return answer(call, new LPResult { Returncode = acknowledge(call.AckID, call.Success, null) });
                    }
                case "SendMData":
                    {
                        CallSendMData call = new CallSendMData(asrps);
                        LPMData md = new LPMData();
                        int mrc = call.fillMData(md, call.getParamByToken("ST", 0));
                        if (mrc == 0)
                        {
                            mrc = md.protocolCall(ASConfiguration.ConnectionString, IP) ? md.saveAll(ASConfiguration.ConnectionString, 0) : 3008;
                        }
                        return answer(call, new LPResult { Returncode = mrc });
                    }
                default:
                    log.Warn(string.Format("ASReq with unknown request type {0}", asrps.Requesttype));
                    return refuse(ctype, asrps.RPW, 3061);
            }
        }

        private static string refuse(int ctype, string rpw, int rc)
        {
            if (string.IsNullOrEmpty(rpw))
            {
                return "";
            }
            ASRRs rrs = new ASRRs(ctype, rpw);
            rrs.Returncode = rc;
            return rrs.packResult();
        }

        private static string answer(CallBase call, LPResult res)
        {
            call.Returncode = res.Returncode;
            call.ReturnMessage = res.Errormessage;
            call.Ack = res.Ack;
            return call.getResultString();
        }

        // Runs the licence check of the request through DataWorker and stores it; product names
        // the module to make keys for (none when empty). An LPAdvResult gets the next and end of
        // validation of the module; an LPResult the id to acknowledge the keys with.
        private void checkLicence(LPRequest request, string product, int systemtype, LPResult res)
        {
            WebProject proj = ASConfiguration.Projects.getProject(request.Projectname ?? "");
            if (proj == null)
            {
                res.Returncode = WSWorker.UnknownProject;
                res.Errormessage = string.Format("Project {0} is not configured", request.Projectname);
                return;
            }
            request.CallerType = "LP";
            DataWorker dw = new DataWorker(ASConfiguration.ConnectionString, LPUtils.GetNewID());
            if (!dw.protocolRequest(IP, request, systemtype) || !dw.createObjects())
            {
                res.Returncode = 3008;
                return;
            }
            string keys = "";
            string error = "";
            bool isAbused = false;
            int rc = dw.processCheckLicence(proj.Projectname, request.EntryKey, product, request.Customername, 0,
                request.SystemID, proj, ref keys, ref error, ref isAbused, proj.ExpiresAfterDay, proj.DefaultLicenceInfo,
                proj.DefaultMaxVersion, request.AppVersion);
            LPAdvResult adv = res as LPAdvResult;
            if (rc == 0 && adv != null)
            {
                adv.NextValidation = dw.getNextValidation(proj, request.Modulename);
                adv.EndValidation = dw.getEndValidation(proj, request.Modulename);
            }
            int ackId = -1;
            int stored = dw.storeAll(rc, ref ackId, adv != null);
            res.Returncode = rc != 0 ? rc : stored;
            res.Errormessage = error;
            res.Ack = ackId;
            res.Keys = res.Returncode == 0 ? keys : "";
        }

        // Records the request and finds the entry of its key (dw.act): the module entry (Keytype 2)
        // of the named module, otherwise the licence entry, as in the licence check; 0, 3063 for an
        // unknown project, 3008 when the request cannot be recorded, 3015 for an unknown key.
        private int openLicenceEntry(LPAdvRequest request, int systemtype, out DataWorker dw, out WebProject proj)
        {
            dw = null;
            proj = ASConfiguration.Projects.getProject(request.Projectname ?? "");
            if (proj == null)
            {
                return WSWorker.UnknownProject;
            }
            request.CallerType = "LP";
            dw = new DataWorker(ASConfiguration.ConnectionString, LPUtils.GetNewID());
            if (!dw.protocolAdvRequest(IP, request, systemtype) || !dw.createObjects())
            {
                dw = null;
                return 3008;
            }
            int n = dw.getNumberOfActivationsForRequest(proj.Projectname, request.EntryKey);
            if (n <= 0)
            {
                dw.onlyStoreRequest = true;
                return n == 0 ? 3015 : 3009;
            }
            return dw.processFoundActivation();
        }

        // Stores the request with the outcome rc of its job; the outcome, or 3008.
        private static int store(DataWorker dw, int rc)
        {
            if (dw == null)
            {
                return rc;
            }
            int ackId = -1;
            int stored = dw.storeAll(rc, ref ackId, true);
            return rc != 0 ? rc : stored;
        }

        private LPAdvResult upload(LPAdvRequest request, int systemtype)
        {
            DataWorker dw;
            WebProject proj;
            int rc = openLicenceEntry(request, systemtype, out dw, out proj);
            if (rc == 0)
            {
                rc = dw.licuploader.buildObjectsFromTransportstring(ASConfiguration.ConnectionString, request.LVSName, request.LicData ?? "",
                    dw.act.idWASActivation, 1, request.Code, proj.MultipleLVS, proj.LvsDefaultName, proj.LvsOverwriteServerChanges);
                dw.useLicUploader = rc == 0;
            }
            return new LPAdvResult { Returncode = store(dw, rc) };
        }

        private LPAdvResult download(LPAdvRequest request, int systemtype)
        {
            DataWorker dw;
            WebProject proj;
            LPAdvResult res = new LPAdvResult();
            int rc = openLicenceEntry(request, systemtype, out dw, out proj);
            if (rc == 0)
            {
                string lic = "";
                int idLVS = 0;
                rc = dw.licuploader.downloadLic(request.LVSName, dw.act.idWASActivation, 1, request.DownloadMode != 2, true, request.Code,
                    ref lic, proj.MultipleLVS, ref idLVS, clsVB.Chr(0));
                if (rc == 0)
                {
                    dw.downloadedLVS = idLVS;
                    res.licData = lic;
                }
            }
            res.Returncode = store(dw, rc);
            return res;
        }

        // Checks the customer data (with the client's ticket when checkTicket) and stores it with
        // the project's and key's customer records.
        private static int sendCustomerinfo(LPCustomerinfo cust, bool checkTicket)
        {
            int citype = 0;
            int rc = cust.checkCustomerinfo(ASConfiguration.Projects, ref citype, checkTicket);
            if (rc != 0)
            {
                return rc;
            }
            using (MySqlConnection conn = new MySqlConnection(ASConfiguration.ConnectionString))
            {
                conn.Open();
                ASCustomerInfoService svc = new ASCustomerInfoService(conn);
                ASCustomerInfoAggregate cis = new ASCustomerInfoAggregate(svc.LoadByQuery(
                    "SELECT * FROM tblCustomerInfo WHERE Projectname = @project AND EntryKey = @key", null,
                    new { project = cust.Projectname, key = cust.EntryKey ?? "" }));
                return cust.saveCustomerInfo(svc, cis);
            }
        }

        // A client's ticket, checked as SendCustomerinfo checks it, in the ticket time of the project.
        private static bool isTicketValid(string ticket, WebProject proj)
        {
            return proj != null && SWUtil.isTicketValid(ticket, "CHANGE_ME_TICKET_KEY", proj.TicketValidMinutes);
        }

        // Redeems the tblToAcknowledge row ackID; ticket (null when the packed call was checked
        // already) is checked in the project of the row's request.
        private static int acknowledge(int ackID, bool ok, string ticket)
        {
            using (MySqlConnection conn = new MySqlConnection(ASConfiguration.ConnectionString))
            {
                conn.Open();
                ToAcknowledgeService svc = new ToAcknowledgeService(conn);
                ToAcknowledge ack = svc.LoadByQuery("SELECT * FROM tblToAcknowledge WHERE idToAcknowledge = @id", null, new { id = ackID }).FirstOrDefault();
                if (ack == null)
                {
                    log.Warn(string.Format("Acknowledge of unknown id {0}", ackID));
                    return 3015;
                }
                if (ticket != null)
                {
                    ASRequest req = new ASRequestService(conn).LoadByQuery("SELECT * FROM tblWASRequest WHERE idWASRequest = @id", null, new { id = ack.idxWASRequest }).FirstOrDefault();
                    if (req == null || !isTicketValid(ticket, ASConfiguration.Projects.getProject(req.Projectname ?? "")))
                    {
                        log.Warn("Ticket in Acknowledge is invalid");
                        return 3014;
                    }
                }
                MySqlTransaction trans = conn.BeginTransaction();
                try
                {
                    ASAnswerService answers = new ASAnswerService(conn);
                    foreach (ASAnswer answ in answers.LoadByQuery("SELECT * FROM tblAnswer WHERE idxWASRequest = @id", trans, new { id = ack.idxWASRequest }))
                    {
                        // Rolled back, the request's answers are deleted with it (the rollback
                        // scripts of DataWorker.createWASActivation leave them to this).
                        answ.IsAcknowledged = ok;
                        if (!(ok ? answers.Save(answ, trans) : answers.Delete(answ, trans)))
                        {
                            throw new Exception("Storing the answer failed.");
                        }
                    }
                    if (!ok && !string.IsNullOrEmpty(ack.RollbackScript) && SWUtilMySql.execQuery(conn, trans, ack.RollbackScript) < 0)
                    {
                        throw new Exception("The rollback script failed.");
                    }
                    if (!svc.Delete(ack, trans))
                    {
                        throw new Exception("Removing the acknowledge failed.");
                    }
                    trans.Commit();
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    log.Error(string.Format("Acknowledge of id {0} failed", ackID), ex);
                    return 3008;
                }
                log.Info(string.Format("Id {0} acknowledged {1}", ackID, ok ? "ok" : "not ok: rolled back"));
                return 0;
            }
        }

        private LPAdvResult deactivate(LPAdvRequest request, int systemtype)
        {
            WebProject proj = ASConfiguration.Projects.getProject(request.Projectname ?? "");
            LPAdvResult res = new LPAdvResult();
            if (proj == null)
            {
                res.Returncode = WSWorker.UnknownProject;
                res.Errormessage = string.Format("Project {0} is not configured", request.Projectname);
                return res;
            }
            request.CallerType = "LP";
            DataWorker dw = new DataWorker(ASConfiguration.ConnectionString, LPUtils.GetNewID());
            if (!dw.protocolAdvRequest(IP, request, systemtype) || !dw.createObjects())
            {
                res.Returncode = 3008;
                return res;
            }
            // The entry that holds the activation: the module entry (Keytype 2) of the named
            // module, otherwise the licence entry, as in the licence check.
            if (string.IsNullOrEmpty(request.Modulename) || request.Modulename == "Licence"
                || dw.getNumberOfActivations(proj.Projectname, request.Modulename, request.EntryKey, 2) == 0)
            {
                return Worker.doDeactivateLicence(proj.Projectname, request.EntryKey, dw, proj, "");
            }
            return Worker.doDeactivateModule(proj.Projectname, request.Modulename, request.EntryKey, request.InstCodes,
                request.Hostname, request.SystemID, dw, proj, "");
        }
    }
}
