/*
 * Copies customer details from the request parameters held by the CallBase base class into a
 * caller-supplied LPCustomerinfo record. Each string field falls back to an empty string, and each
 * newsletter flag falls back to false, when its token yields the given default. Company name,
 * entry key and project name come from base-class members rather than from tokens.
 */
using System;
using PelteLin.NET;
using log4net;


namespace LpWeb
{
    /// <summary>
    /// Request handler built on CallBase; the ASRPs instance goes straight to the base constructor.
    /// </summary>
    public class CallSendCustomerinfo : CallBase
    {
        private static readonly log4net.ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        #region ####################### Parameters ###################################

        #endregion ####################### Parameters ###################################

        #region ################ Constructors / Destructors ##########################
        public CallSendCustomerinfo(ASRPs myASRPs) :
            base(myASRPs)
        { }

        #endregion

        #region ################ Methods ##############################################

        /// <summary>
        /// Overwrites every listed field of cust, so values already in the object are replaced.
        /// cust must not be null. No path in the shown code changes result, so the method returns
        /// 0.
        /// </summary>
        public int fillCustomerinfo(LPCustomerinfo cust)
        {
            int result = 0;
            // The ticket is cleared here, not read from the request.
            cust.Ticket = string.Empty;
            cust.CompanyName = Customername;
            cust.FirstName = getParamByToken("FIN", String.Empty);
            cust.LastName = getParamByToken("LAN", String.Empty);
            cust.Salutation = getParamByToken("SAL", String.Empty);
            cust.AcademicTitle = getParamByToken("ATI", String.Empty);
            cust.JobTitle = getParamByToken("JOT", String.Empty);
            cust.StreetAddress1 = getParamByToken("SA1", String.Empty);
            cust.StreetAddress2 = getParamByToken("SA2", String.Empty);
            cust.ZIP = getParamByToken("ZIP", String.Empty);
            cust.City = getParamByToken("CTY", String.Empty);
            cust.State = getParamByToken("STA", String.Empty);
            cust.Country = getParamByToken("COU", String.Empty);
            cust.Phone1 = getParamByToken("PH1", String.Empty);
            cust.Phone2 = getParamByToken("PH2", String.Empty);
            cust.EMail = getParamByToken("EMA", String.Empty);
            cust.Language = getParamByToken("LG", String.Empty);
            cust.WebAddress = getParamByToken("WEA", String.Empty);
            // These four calls use a bool default, so a token that yields the default leaves its
            // flag false.
            cust.Newsletter1 = getParamByToken("NW1", false);
            cust.Newsletter2 = getParamByToken("NW2", false);
            cust.Newsletter3 = getParamByToken("NW3", false);
            cust.Newsletter4 = getParamByToken("NW4", false);
            cust.Customer1 = getParamByToken("CU1", String.Empty);
            cust.Customer2 = getParamByToken("CU2", String.Empty);
            cust.EntryKey = EntryKey;
            cust.Projectname = Projectname;
            return result;
        }
        #endregion
    }
}
