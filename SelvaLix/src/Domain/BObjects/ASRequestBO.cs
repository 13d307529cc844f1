// Written for this build (missing in the first commit), from its callers LPRequest, DataWorker, WSWorker,
// LPMData and the EditKey pages: a request with its installation codes.
using System;
using System.Reflection;
using log4net;
using MySql.Data.MySqlClient;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using SelvaLix.service;

namespace SelvaLix.Domain.BObjects
{
    /// <summary>
    /// One request (tblWASRequest) together with its installation codes (tblInstcode).
    /// </summary>
    public class ASRequestBO
    {
        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public ASRequest request = new ASRequest();
        public ASInstCodeAggregate instcodes = new ASInstCodeAggregate();

        /// <summary>
        /// Splits the codes at ';' and numbers them from 1 in the order they were given, e.g.
        /// "a;b;c" gives codes 1, 2 and 3. An empty part still becomes its own code. The request id
        /// is copied when the request already has one; otherwise the caller sets it after saving.
        /// </summary>
        public bool insertInstcodes(string codes)
        {
            string[] parts = (codes ?? "").Split(';');
            for (int i = 0; i < parts.Length; i++)
            {
                instcodes.Add(new ASInstCode { idxWASRequest = request.idWASRequest, Code = i + 1, Instcode = parts[i] });
            }
            return true;
        }

        /// <summary>
        /// Replaces the codes by those stored for this request; false when they could not be loaded.
        /// </summary>
        public bool loadInstcodes(ASInstCodeService svc_inc)
        {
            try
            {
                instcodes = new ASInstCodeAggregate(svc_inc.LoadByQuery("SELECT * FROM tblInstcode WHERE idxWASRequest = @id ORDER BY Code", null, new { id = request.idWASRequest }));
                return true;
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error loading the Instcodes of WASRequest {0}", request.idWASRequest), ex);
                return false;
            }
        }

        /// <summary>
        /// The request as an LPAdvRequest of the given request type, e.g. to repeat it as a
        /// deactivation. The installation codes are loaded first when none are in memory.
        /// </summary>
        public LPAdvRequest buildLPAdvResult(int reqType, string connectionString)
        {
            if (instcodes.Count == 0 && request.idWASRequest > 0)
            {
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    loadInstcodes(new ASInstCodeService(conn));
                }
            }
            string[] codes = new string[instcodes.getMaxInstcodetype()];
            for (int i = 0; i < codes.Length; i++)
            {
                codes[i] = instcodes.getCode(i + 1);
            }
            LPAdvRequest lpAdv = new LPAdvRequest();
            lpAdv.Additional = request.Additional ?? "";
            lpAdv.AppVersion = request.AppVersion ?? "";
            lpAdv.Code = request.Code ?? "";
            lpAdv.Customername = request.Customername ?? "";
            lpAdv.Domain = request.Domain ?? "";
            lpAdv.EMailAdr = request.eMail ?? "";
            lpAdv.EntryKey = request.TheKey ?? "";
            lpAdv.Hostname = request.Hostname ?? "";
            lpAdv.InstCodes = string.Join(";", codes);
            lpAdv.LicFileID = request.LicenceID ?? "";
            lpAdv.LicFileVersion = request.FileVersion;
            lpAdv.LVSName = request.LVSName ?? "";
            lpAdv.Modulename = request.ModuleID ?? "";
            lpAdv.OEMName = request.OEMname ?? "";
            lpAdv.OS = request.OS ?? "";
            lpAdv.Projectname = request.Projectname ?? "";
            lpAdv.Reseller = request.Reseller ?? "";
            lpAdv.Requesttype = reqType;
            lpAdv.RunNo = request.RunNo;
            lpAdv.SystemID = request.SystemID ?? "";
            lpAdv.Username = request.Username ?? "";
            lpAdv.LPVersion = request.LPVersion ?? "";
            lpAdv.CallerType = request.CallerType ?? "";
            return lpAdv;
        }
    }
}
