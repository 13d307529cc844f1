// Written for this build: constants of the activation web service that DataWorker uses.
namespace SelvaLix.service
{
    public class LPWebConstants
    {
        /// <summary>
        /// The text stored in tblWASActivationSlot.ReactRecogType for a match found by
        /// ASSlotBO.matchesRequestWithType: 1 installation codes, 2 host name; 0 is no match and
        /// gives "". Other values are stored as their number.
        /// </summary>
        public static string convertMatchType(int match)
        {
            switch (match)
            {
                case 0:
                    return "";
                case 1:
                    return "Instcode";
                case 2:
                    return "Hostname";
                default:
                    return match.ToString();
            }
        }
    }
}
