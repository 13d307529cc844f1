/*
 * Mirrors the licence download call for uploads: LD and ADD are reply tokens, and fillAdvRequest
 * applies the caller's request type.
 */
using System.Reflection;

namespace SelvaLix.service
{
    public class CallUploadLic : CallBase
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string LicData
        {
            get
            {
                return getResultByToken("LD", string.Empty);
            }
            set
            {
                setResultByToken("LD", value);
            }
        }

        public string Additional
        {
            get
            {
                return getResultByToken("ADD", string.Empty);
            }
            set
            {
                setResultByToken("ADD", value);
            }
        }

        #region Hilfsfunktionen für das Füllen von Parametern
        /// <summary>
        /// Requesttype is replaced after the base fill, and SystemID keeps the raw SID value.
        /// </summary>
        public int fillAdvRequest(LPAdvRequest advreq, int reqType)
        {
            int dummy = fillAdvRequest(advreq);
            advreq.Requesttype = reqType;

            return dummy;
        }
        #endregion

        public CallUploadLic(ASRPs myASRPs)
            : base(myASRPs)
        {
        }
    }
}
