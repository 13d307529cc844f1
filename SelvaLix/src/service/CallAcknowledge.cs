/*
 * Reads an acknowledgement request, exposing the acknowledged ID and a success flag taken from the
 * request parameters held by CallBase.
 */
using PelteLinMySQL.NET;
using System.Reflection;

namespace SelvaLix.service
{
    public class CallAcknowledge : CallBase
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public int AckID
        {
            get
            {
                // ACK is looked up first, then Ack. If neither exists, the result is -1 and an
                // error is logged; otherwise the value is converted with -1 as the fallback.
                ASRP par = asrps["ACK"];
                if (par == null)
                {
                    par = asrps["Ack"];
                }

                int dummy = -1;

                if (par != null)
                {
                    dummy = SWUtil.strToIntDef(par.ValueString, -1);
                }
                else
                {
                    log.Error("AckID does not exist in Params!");
                    dummy = -1;
                }
                return dummy;
            }
        }

        public bool Success
        {
            get
            {
                // S is judged by isStrYes. A missing S yields false and logs an error.
                ASRP par = asrps["S"];
                bool dummy = false;
                if (par != null)
                {
                    dummy = SWUtil.isStrYes(par.ValueString);
                }
                else
                {
                    log.Error("Success does not exist in Params!");
                    dummy = false;
                }
                return dummy;
            }
        }

        public CallAcknowledge(ASRPs myASRPs)
            : base(myASRPs)
        {
        }
    }
}
