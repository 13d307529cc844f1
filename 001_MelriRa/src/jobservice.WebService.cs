// Written for this build: the web service class of jobservice.asmx, which the first commit's
// LpWeb/jobservice.asmx.cs does not hold (that file has only the protocol helpers). Its operations
// are those of the SOAP interface in 002 Registerserver00000000/MelreZaASPNetWebServiceSoapClient.cs
// that a handler of the first commit does: each hands its request to WSWorker, DataWorker and the
// SelvaLix.service Call* classes and returns their result.
// Left out: Acknowledge and ASReq's "Acknowledge" type (the first commit stores tblToAcknowledge rows with
// their rollback scripts and CallAcknowledge reads AckID/S, but no code loads a row by its id, marks it
// acknowledged or runs its rollback script), Refresh and TestMethod (no code does their work).
using System;
using System.Reflection;
using System.Web.Services;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MySql.Data.MySqlClient;
using PelteLinMySQL.NET;
using SelvaLix.Domain.Aggregates;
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
        /// Activation of a module for the licence entry of the key: the entry is checked (or made)
        /// and the keys for the module and the system id come back, with the id to acknowledge.
        /// </summary>
        [WebMethod]
        public LPResult ActivateModule(LPRequest request)
        {
            LPResult res = new LPResult();
            checkLicence(request, request.Modulename, 0, res);
            return res;
        }

        /// <summary>
        /// Check of the licence entry of the key for a module; answers the next and end of
        /// validation.
        /// </summary>
        [WebMethod]
        public LPAdvResult CheckModule(LPAdvRequest request)
        {
            LPAdvResult res = new LPAdvResult();
            checkLicence(request, "", 0, res);
            return res;
        }

        /// <summary>
        /// Frees the computer of the request from the key's licence entry (no module, or module
        /// "Licence") or module entry.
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

        // Records the request and finds the licence entry of its key (dw.act); 0, 3063 for an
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
            int n = dw.getNumberOfActivationsForCheckLicence(proj.Projectname, request.EntryKey);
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
            if (string.IsNullOrEmpty(request.Modulename) || request.Modulename == "Licence")
            {
                return Worker.doDeactivateLicence(proj.Projectname, request.EntryKey, dw, proj, "");
            }
            return Worker.doDeactivateModule(proj.Projectname, request.Modulename, request.EntryKey, request.InstCodes,
                request.Hostname, request.SystemID, dw, proj, "");
        }
    }
}
