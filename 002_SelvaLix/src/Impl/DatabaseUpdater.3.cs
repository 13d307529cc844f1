using log4net;
using System.Data.Common;
using System.Reflection;

namespace SelvaLix.Impl
{
    public static class DatabaseUpdater
    {
        /// <summary>
        /// Logger named after the declaring type, so log4net configuration can filter this class by
        /// its full type name.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
