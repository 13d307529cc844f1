// Written for this build (missing in the first commit), from its caller DataWorker: an activation slot
// with the request whose installation codes it holds.
using System;
using System.Collections;
using System.Reflection;
using log4net;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;

namespace SelvaLix.Domain.BObjects
{
    /// <summary>
    /// One activation slot together with the request whose installation codes it holds
    /// (idxRequestForInstcodes), to recognise the same computer again.
    /// </summary>
    public class ASSlotBO
    {
        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public ASActivationSlot slot;
        public ASRequestBO requestBO = new ASRequestBO();

        /// <summary>
        /// Loads the slot's request and its installation codes. A slot without such a request keeps
        /// an empty one; false only when loading fails.
        /// </summary>
        public bool LoadRequestAndInstcodes(ASRequestService svc_req, ASInstCodeService svc_inc)
        {
            int idReq = slot.idxRequestForInstcodes.GetValueOrDefault();
            if (idReq <= 0)
            {
                return true;
            }
            try
            {
                foreach (ASRequest r in svc_req.LoadByQuery("SELECT * FROM tblWASRequest WHERE idWASRequest = @id", null, new { id = idReq }))
                {
                    requestBO.request = r;
                }
                return requestBO.request.idWASRequest != idReq || requestBO.loadInstcodes(svc_inc);
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error loading WASRequest {0} of WASActivationSlot {1}", idReq, slot.idWASActivationSlot), ex);
                return false;
            }
        }

        /// <summary>
        /// 1 when the installation codes of req match the slot's (rules of
        /// ASInstCodeAggregate.checkSameInstcodes), else 2 when host-name matching is on and the
        /// slot's host name equals the request's host name (its IP address when it has none),
        /// ignoring case; 0 for no match.
        /// </summary>
        public int matchesRequestWithType(ASRequestBO req, ArrayList alCheckInstCodeTypes, int iMinIdenticalInstcodes, bool ignoreLocalInstCodes, bool useHostnameMatching)
        {
            if (requestBO.instcodes.Count > 0
                && requestBO.instcodes.checkSameInstcodes(req.instcodes, alCheckInstCodeTypes ?? new ArrayList(), iMinIdenticalInstcodes, ignoreLocalInstCodes))
            {
                return 1;
            }
            if (useHostnameMatching)
            {
                string host = string.IsNullOrEmpty(req.request.Hostname) ? req.request.IPAddress : req.request.Hostname;
                if (!string.IsNullOrEmpty(slot.Hostname) && slot.Hostname.Equals(host, StringComparison.InvariantCultureIgnoreCase))
                {
                    return 2;
                }
            }
            return 0;
        }
    }
}
