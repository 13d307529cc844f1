/*
 * Extends CallBase for a module-check request. Six reply tokens become typed properties, and
 * fillAdvRequest adds the caller's request type and the decoded system ID.
 */
using PelteLinMySQL.NET;
using System.Reflection;

namespace SelvaLix.service
{
    public class CallCheckModule : CallBase
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Reads back as -1 while NAS has not been set in the reply.
        /// </summary>
        public int NewWebActivationState
        {
            get
            {
                return getResultByToken("NAS", -1);
            }
            set
            {
                setResultByToken("NAS", (int)value);
            }
        }

        public string NextValidation
        {
            get
            {
                return getResultByToken("NV", string.Empty);
            }
            set
            {
                setResultByToken("NV", value);
            }
        }

        public string EndValidation
        {
            get
            {
                return getResultByToken("EV", string.Empty);
            }
            set
            {
                setResultByToken("EV", value);
            }
        }

        public string Keys
        {
            get
            {
                return getResultByToken("KY", string.Empty);
            }
            set
            {
                setResultByToken("KY", value);
            }
        }

        /// <summary>
        /// Reads and writes the reply's LD, hiding the inherited LicData that reads LD from the
        /// request. Code holding a CallBase reference still gets the request value.
        /// </summary>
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
        /// The base fill runs first so that its raw SID copy can be replaced by the decoded
        /// SystemID. Requesttype becomes reqType whatever the base returned.
        /// </summary>
        public int fillAdvRequest(LPAdvRequest advreq, int reqType)
        {
            int dummy = fillAdvRequest(advreq);
            advreq.Requesttype = reqType;

            if (dummy == 0)
                advreq.SystemID = SystemID;            

            return dummy;
        }
        #endregion

        public CallCheckModule(ASRPs myASRPs)
            : base(myASRPs)
        {
        }
    }
}
