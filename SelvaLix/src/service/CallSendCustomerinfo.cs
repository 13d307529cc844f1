/*
 * Copies a customer-information request into an LPCustomerinfo, one token per field. Empty strings
 * and false stand in for anything the request lacks.
 */
using System.Reflection;

namespace SelvaLix.service
{
    public class CallSendCustomerinfo : CallBase
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Param Filler

        public int fillCustomerinfo(LPCustomerinfo cust)
        {
            int retco = 0;

            #region Übertragung der Parameter
            // Ticket is cleared, and nothing in this method fills it.
            cust.Ticket = string.Empty;
            // CompanyName comes from CN through the inherited Customername property.
            cust.CompanyName = Customername;
            cust.FirstName = getParamByToken("FIN", string.Empty);
            cust.LastName = getParamByToken("LAN", string.Empty);
            cust.Salutation = getParamByToken("SAL", string.Empty);
            cust.AcademicTitle = getParamByToken("ATI", string.Empty);
            cust.JobTitle = getParamByToken("JOT", string.Empty);
            cust.StreetAddress1 = getParamByToken("SA1", string.Empty);
            cust.StreetAddress2 = getParamByToken("SA2", string.Empty);
            cust.ZIP = getParamByToken("ZIP", string.Empty);
            cust.City = getParamByToken("CTY", string.Empty);
            cust.State = getParamByToken("STA", string.Empty);
            cust.Country = getParamByToken("COU", string.Empty);
            cust.Phone1 = getParamByToken("PH1", string.Empty);
            cust.Phone2 = getParamByToken("PH2", string.Empty);
            // EMA is a separate token from the EM token behind EMailAdr.
            cust.EMail = getParamByToken("EMA", string.Empty);
            cust.Language = getParamByToken("LG", string.Empty);
            cust.WebAddress = getParamByToken("WEA", string.Empty);
            // Newsletter flags use the bool overload: a present token is judged by isStrYes, and
            // an absent one gives false.
            cust.Newsletter1 = getParamByToken("NW1", false);
            cust.Newsletter2 = getParamByToken("NW2", false);
            cust.Newsletter3 = getParamByToken("NW3", false);
            cust.Newsletter4 = getParamByToken("NW4", false);
            cust.Customer1 = getParamByToken("CU1", string.Empty);
            cust.Customer2 = getParamByToken("CU2", string.Empty);
            cust.EntryKey = EntryKey;
            cust.Projectname = Projectname;            
            #endregion
            // Returns 0 in every case, since none of the copies can fail.
            return retco;
        }

        #endregion

        public CallSendCustomerinfo(ASRPs myASRPs)
            : base(myASRPs)
        {
        }

    }
}
