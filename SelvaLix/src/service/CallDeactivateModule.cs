/*
 * Prepares a module deactivation request by adding the deactivation request type and the decoded
 * system ID to the base fill.
 */
using System.Reflection;

namespace SelvaLix.service
{
    public class CallDeactivateModule : CallBase
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Hilfsfunktionen für das Füllen von Parametern
        /// <summary>
        /// Hides the base method with the same signature, so only calls made through a
        /// CallDeactivateModule reference get these extra steps.
        /// </summary>
        public int fillAdvRequest(LPAdvRequest advreq)
        {
            int retco = base.fillAdvRequest(advreq);
            advreq.Requesttype = (int)LPAdvRequest.EnumRequesttype.art_DeactivateModule;
            if (retco == 0)
            {
                advreq.SystemID = SystemID;
            }
            return retco;
        }
        #endregion        

        public CallDeactivateModule(ASRPs myASRPs)
            : base(myASRPs)
        {
        }
    }
}
