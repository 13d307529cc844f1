/*
 * Exposes a check-module call's results as typed properties over short tokens: new activation
 * state, next and end validation, keys, licence data and additional data. It also fills an
 * advanced request with a given request type.
 */
using System;
using System.Web;

using System.Reflection;


using log4net;

namespace LpWeb
{
    /// <summary>
    /// Summary description for CallCheckModule
    /// </summary>
    public class CallCheckModule : CallBase
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public Int32 NewWebActivationState
        {
            // Reads and writes the "NAS" result token, with -1 as the default when it is absent.
            // The other properties work the same way with String.Empty as default.
            get { return getResultByToken("NAS", -1); }
            set { setResultByToken("NAS", value); }
        }

        public String NextValidation
        {
            get { return getResultByToken("NV", String.Empty); }
            set {setResultByToken("NV", value); }
        }

        public String EndValidation
        {
            get { return getResultByToken("EV", String.Empty); }
            set {setResultByToken("EV", value); }
        }

        public String Keys
        {
            get { return getResultByToken("KY", String.Empty); }
            set {setResultByToken("KY", value); }
        }

        public String LicData
        {
            get { return getResultByToken("LD", String.Empty); }
            set {setResultByToken("LD", value); }
        }

        public String Additional
        {
            get { return getResultByToken("ADD", String.Empty); }
            set { setResultByToken("ADD", value); }
        }

        /// <summary>
        /// Requesttype is set from reqType even when the single-argument fillAdvRequest failed.
        /// SystemID is copied only when that fill returned NoError.
        /// </summary>
        public Int32 fillAdvRequest(LPAdvRequest advreq, Int32 reqType)
        {
            Int32 ret = fillAdvRequest(advreq);
            advreq.Requesttype = reqType;
            if (ret == (Int32)errors.NoError)
            {
                advreq.SystemID = SystemID;
            }
            return ret;
        }

        public CallCheckModule(ASRPs myASRPs) : base(myASRPs)
        {
        }
    }
}
