// Written for this build: a request of the LP client as the web service receives it (the data
// class of the ActivateModule operation). protocolRequest records it in tblWASRequest.
using System;
using log4net;
using MySql.Data.MySqlClient;
using SelvaLix.Domain.BObjects;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;

namespace SelvaLix.service
{
    public class LPRequest
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public string Projectname { get; set; } = "";
        public string Modulename { get; set; } = "";
        public string EntryKey { get; set; } = "";
        public string Customername { get; set; } = "";
        public string EMailAdr { get; set; } = "";
        public string InstCodes { get; set; } = "";
        public string SystemID { get; set; } = "";
        public string Hostname { get; set; } = "";
        public string Domain { get; set; } = "";
        public string Username { get; set; } = "";
        public string OS { get; set; } = "";
        public string OEMName { get; set; } = "";
        public string Reseller { get; set; } = "";
        public string LPVersion { get; set; } = "";
        public string AppVersion { get; set; } = "";
        public string Additional { get; set; } = "";
        public int RunNo { get; set; } = -1;
        public int Requesttype { get; set; } = -1;
        /// <summary>
        /// Who made the call ("LP" client software, "CP" customer portal, ...).
        /// </summary>
        public string CallerType { get; set; } = "";

        /// <summary>
        /// Stores the request and its installation codes (codes only after the request has its
        /// id) and returns them as a business object, or null when the request could not be
        /// stored. systemtype is the client's host type.
        /// </summary>
        public ASRequestBO protocolRequest(string connectionString, string ip, int systemtype)
        {
            ASRequestBO bo = new ASRequestBO();
            try
            {
                fillRequest(bo.request, ip, systemtype);
                if (!string.IsNullOrEmpty(InstCodes))
                {
                    bo.insertInstcodes(InstCodes);
                }
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    if (!new ASRequestService(conn).Save(bo.request, null))
                    {
                        log.Error("WASRequest could not be stored.");
                        return null;
                    }
                    ASInstCodeService icService = new ASInstCodeService(conn);
                    foreach (ASInstCode ic in bo.instcodes)
                    {
                        ic.idxWASRequest = bo.request.idWASRequest;
                        if (!icService.Save(ic, null))
                        {
                            log.Warn("InstCode for WASRequest could not be stored.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Protocolling the request failed", ex);
                return null;
            }
            return bo;
        }

        protected virtual void fillRequest(ASRequest r, string ip, int systemtype)
        {
            r.Requesttype = Requesttype;
            r.RequestTime = DateTime.Now;
            r.Projectname = Projectname;
            r.ModuleID = Modulename;
            r.TheKey = EntryKey;
            r.Customername = Customername;
            r.eMail = EMailAdr;
            r.SystemID = SystemID;
            r.IPAddress = ip;
            r.Hostname = Hostname;
            r.Hosttype = systemtype;
            r.Domain = Domain;
            r.Username = Username;
            r.OS = OS;
            r.OEMname = OEMName;
            r.Reseller = Reseller;
            r.LPVersion = LPVersion;
            r.AppVersion = AppVersion;
            r.Additional = Additional;
            r.RunNo = RunNo;
            r.CallerType = CallerType;
            r.LicenceID = "";
            r.LVSName = "";
            r.Code = "";
            r.Result = 0;
            r.Downloaded = false;
            r.Uploaded = false;
        }
    }
}
