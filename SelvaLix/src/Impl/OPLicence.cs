// Written for this build: the on-premise licence client that ASConfiguration and CPConfiguration
// call. It stands in for the maker's client, which is not part of the repository. As the project
// rules require, it never licenses this server: every module reports unlicensed and every serial is
// refused.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using log4net;

namespace SelvaLix.Impl
{
    public static class OPLicence
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Status and online result given for every module: the key is not known to any licence
        /// server, so nothing is licensed.
        /// </summary>
        private const int NotLicensed = 3015;

        private static readonly string[] modules = { "SHY001", "SHY002" };

        private static string uuid = null;

        /// <summary>
        /// Stable id of this machine: an MD5 over the machine name and the system's machine-id
        /// file, written as a GUID. It stays the same across restarts of the program.
        /// </summary>
        public static string UUID
        {
            get
            {
                if (uuid == null)
                {
                    string machineId = "";
                    foreach (string f in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
                    {
                        if (File.Exists(f))
                        {
                            machineId = File.ReadAllText(f).Trim();
                            break;
                        }
                    }
                    using (MD5 md5 = MD5.Create())
                    {
                        byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + machineId));
                        uuid = new Guid(hash).ToString().ToUpper();
                    }
                }
                return uuid;
            }
        }

        /// <summary>
        /// One entry per server module (SHY001 Windows, SHY002 Mac), each unlicensed and without a
        /// serial.
        /// </summary>
        public static List<ModData> getInfo(string connectionString, string companyName, string mirageId)
        {
            List<ModData> result = new List<ModData>();
            foreach (string m in modules)
            {
                ModData md = new ModData();
                md.Name = m;
                md.Status = NotLicensed;
                md.Instcode = UUID;
                md.LastChecked = DateTime.Now;
                md.Serial = "";
                result.Add(md);
            }
            log.Debug(string.Format("Licence info for {0}: no module is licensed.", string.IsNullOrEmpty(companyName) ? "-" : companyName));
            return result;
        }

        /// <summary>
        /// Refuses every serial; nothing is stored.
        /// </summary>
        public static int applyNewSerial(string connectionString, string serial)
        {
            log.Warn("A serial was given to the on-premise licence client; it is refused.");
            return NotLicensed;
        }

        public static LastOnlineResult getLastOnlineResult(string moduleId)
        {
            return new LastOnlineResult { ID = moduleId, Serial = "", OnlineResult = NotLicensed };
        }

        /// <summary>
        /// No serial is ever stored, so no serial has an online result.
        /// </summary>
        public static LastOnlineResult getLastOnlineResultForSerial(string serial)
        {
            return null;
        }

        public static string getIDforModule(string moduleId)
        {
            switch (moduleId)
            {
                case "SHY001":
                    return "Win";
                case "SHY002":
                    return "Mac";
                default:
                    return moduleId;
            }
        }
    }
}
