// Written for this build: the base address of the billing service's REST API, which the subscription pages named
// as a fixed outside address; the web.config setting CleverBridgeUrl (a stand-in on 127.0.0.1, stubs/Billing).
using System.Configuration;

namespace MelriRa.helper
{
    public static class BillingService
    {
        public static string Url => ConfigurationManager.AppSettings["CleverBridgeUrl"];
    }
}
