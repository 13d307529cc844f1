/*
 * Defines the numeric result codes the service layer returns, with lpcNoError (0) as the success
 * value that callers compare against.
 */
namespace SelvaLix.service
{
    public class lpConnConst
    {
        //
        // server return values
        public static int lpcNoError = 0;
        /// <summary>
        /// Like lpcNoError, these are static fields rather than constants, so each can be
        /// reassigned at run time.
        /// </summary>
        public static int lpcNoProducts = 1;
        public static int lpcLoadConfigFailed = 2;
        public static int lpcNoModules = 3;
        public static int lpcLoadModFailed = 4;
        public static int lpcProductData = 5;
        public static int lpcModuleData = 6;
        public static int lpcLoadOrderFailed = 7;
        public static int lpcOrderData = 8;
        public static int lpcProcessOrderFailed = 9;
        public static int lpcWriteFailed = 10;
        public static int lpcLicenceTrouble = 11;
        public static int lpcWrongArguments = 12;
        public static int lpcWrongLicenceRelease = 13;
        //
        // get local language strings
        public static string GetErrorStr(int iCode)
        {
            // Returns an empty string for every code; iCode is not used.
            string r = "";
            return r;
        }
    }
}
