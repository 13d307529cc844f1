/*
 * Reads an acknowledge call's request parameters: the numeric acknowledge ID and a yes/no success
 * flag. Missing parameters are logged as errors and mapped to -1 and false.
 */
using System;
using System.Reflection;

using PelteLin.NET;

using log4net;

namespace LpWeb
{
    /// <summary>
    /// Summary description for CallAcknowledge.
    /// </summary>
    public class CallAcknowledge : CallBase
    {
        /// <summary>LogService for log4Net</summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The parameter is looked up as "ACK", then as "Ack". A value that is present but not
        /// numeric gives -1 with no log entry, while a missing parameter gives -1 with an error
        /// logged.
        /// </summary>
        public Int32 AckID {
            get
            {
                ASRP asrpAckID = asrps["ACK"];
                if (asrpAckID == null) asrpAckID = asrps["Ack"];
                Int32 foundIdx = -1;
                if (asrpAckID != null) {
                    foundIdx = SWUtil.strToIntDef(asrpAckID.ValueString, -1);
                }
                else 
                {
                    log.Error("AckID does not exist in Params!");
                    foundIdx = -1;
                }
                return foundIdx;
            }
        }

        /// <summary>
        /// The "S" parameter is parsed with SWUtil.isStrYes. When it is missing, the result is
        /// false and an error is logged.
        /// </summary>
        public Boolean Success
        {
            get
            {
                ASRP asrpSuccessful = asrps["S"];
                Boolean foundIsSuccesful = false;
                if (asrpSuccessful != null)
                {
                    foundIsSuccesful = SWUtil.isStrYes(asrpSuccessful.ValueString);
                }
                else
                {
                    log.Error("Success does not exist in Params!");
                    foundIsSuccesful = false;
                }
                return foundIsSuccesful;
            }
        }

        public CallAcknowledge(ASRPs myASRPs)
            : base(myASRPs)
        {
        }
    }
}
