// Written for this build (missing in the first commit), from its callers LicUploader, DataWorker and the
// admin pages (ModuleView, DataView, ManageActivations): a licence value set of an activation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Dapper;
using log4net;
using MySql.Data.MySqlClient;
using PelteLinMySQL.NET;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using SelvaLix.service;

namespace SelvaLix.Domain.BObjects
{
    /// <summary>
    /// The head row of a licence value set (tblLicValueSet).
    /// </summary>
    public class LicValueSet
    {
        public int idLicValueSet { get; set; }
        public string LVSName { get; set; }
        public int Sourcetype { get; set; }
        public string code { get; set; }
    }

    /// <summary>
    /// A licence value set of an activation: its head (tblLicValueSet, linked by tblLVSActivation),
    /// its stored values (tblLicVal) and the licence tree (LVLicence) that is exchanged with the
    /// client as a list of name/value pairs (the layout of LVLicence.fill…).
    /// </summary>
    public class LVSBO
    {
        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// First item of a transport list whose items are hex4 encoded.
        /// </summary>
        public const string TransportFlagHex4 = "$##$ID4##$$#$";

        private readonly string connectionString;
        public LicValueSet myLicValueSet = null;
        public LicValAggregate myLicVals = new LicValAggregate();
        public LVLicence myLicence = new LVLicence();

        public LVSBO(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Reads the first set found by "select v.* " + fromWhere (v being tblLicValueSet) with its
        /// values; when there is none a new, empty set is prepared. 0 or 3008 on a read error.
        /// </summary>
        public int readLVSbyQuery(string fromWhere)
        {
            return load("select v.* " + fromWhere, true);
        }

        /// <summary>
        /// Marks every value of the licence tree; values not delivered again stay marked and are
        /// deleted when the tree is stored.
        /// </summary>
        public void tagAllLicValues()
        {
            myLicence.deleteTagAll();
        }

        /// <summary>
        /// Applies a transport list of name/value pairs to the licence tree: "MID", "SID" and "CID"
        /// start a module, signal or config; a number is licence data; "KEY--K{n}" a licence key;
        /// "{module}--K{n}##1/##2" a module key and its visibility; "{module}--U{n}##{token}" a
        /// module user (token 1 is the user name); "{n}--C1..C5" the config's name, value,
        /// visibility, system flag and tag; "{id}--{token}" module or signal data. 0, or 3998 for
        /// a list that does not follow this layout.
        /// </summary>
        public int applyTransportData(List<string> transport, bool overwriteServerChanges)
        {
            if (transport.Count % 2 != 0)
            {
                log.Error(string.Format("Transport data has an odd number of items ({0})", transport.Count));
                return 3998;
            }
            string module = null, signal = null, config = null, key = null;
            Dictionary<string, string> users = new Dictionary<string, string>();
            int token;
            for (int i = 0; i < transport.Count; i += 2)
            {
                string name = transport[i];
                string value = transport[i + 1];
                switch (name)
                {
                    case "MID": module = value; signal = null; config = null; users.Clear(); continue;
                    case "SID": signal = value; module = null; config = null; continue;
                    case "CID":
                        config = value; module = null; signal = null;
                        myLicence.addConfigData(config, "", false, false, false, false, false, 0, false, overwriteServerChanges);
                        continue;
                }
                if (int.TryParse(name, out token))
                {
                    myLicence.addLicenceData(token, value, overwriteServerChanges);
                    continue;
                }
                if (name.StartsWith("KEY--K"))
                {
                    myLicence.addLicenceKey(value, myLicence.getLVforLicenceKey(value).isVisible, overwriteServerChanges);
                    continue;
                }
                int sep = name.IndexOf("--");
                if (sep < 0)
                {
                    log.Error(string.Format("Unknown transport item {0}", name));
                    return 3998;
                }
                string id = name.Substring(0, sep);
                string part = name.Substring(sep + 2);
                if (config != null && part.Length == 2 && part[0] == 'C')
                {
                    switch (part[1])
                    {
                        case '1': break; // the LVName is the config name
                        case '2': myLicence.addConfigData(config, value, true, false, false, false, false, 0, false, overwriteServerChanges); break;
                        case '3': myLicence.addConfigData(config, "", false, bool.Parse(value), true, false, false, 0, false, overwriteServerChanges); break;
                        case '4': myLicence.addConfigData(config, "", false, false, false, bool.Parse(value), true, 0, false, overwriteServerChanges); break;
                        case '5': myLicence.addConfigData(config, "", false, false, false, false, false, int.Parse(value), true, overwriteServerChanges); break;
                    }
                    continue;
                }
                if (int.TryParse(part, out token))
                {
                    if (signal != null)
                        myLicence.addSignalData(id, token, value, overwriteServerChanges);
                    else
                        myLicence.addModuleData(id, token, value, overwriteServerChanges);
                    continue;
                }
                int hash = part.IndexOf("##");
                if (module == null || hash < 0 || !int.TryParse(part.Substring(hash + 2), out token))
                {
                    log.Error(string.Format("Unknown transport item {0}", name));
                    return 3998;
                }
                string item = part.Substring(0, hash);
                if (item.StartsWith("K"))
                {
                    if (token == 1)
                    {
                        key = value;
                        myLicence.addModuleKey(id, key, myLicence.getLVforModuleKey(id, key).isVisible, overwriteServerChanges);
                    }
                    else if (key != null)
                    {
                        myLicence.getLVforModuleKey(id, key).isVisible = bool.Parse(value);
                    }
                }
                else if (token == 1)
                {
                    users[item] = value;
                    myLicence.addModuleUser(id, value, "", false, false, "", overwriteServerChanges);
                }
                else if (users.ContainsKey(item))
                {
                    myLicence.addModuleUserData(id, users[item], token, value, overwriteServerChanges);
                }
            }
            return lpConnConst.lpcNoError;
        }

        /// <summary>
        /// Stores the head of the set (LastUploaded now) and links a new set to the activation, in
        /// the caller's transaction; with storeTheNewActivation the given activation is saved first
        /// and its id used. The values follow with SaveLicValsAsync after the commit. 0 or 3008.
        /// </summary>
        public int storeUploadedLic(MySqlConnection con, MySqlTransaction trans, bool storeTheNewActivation, ASActivation wasact, int idWASActivation)
        {
            try
            {
                if (storeTheNewActivation && wasact != null)
                {
                    if (!new ASActivationService(con).Save(wasact, trans))
                    {
                        log.Error("WASActivation of the uploaded licence could not be stored.");
                        return 3008;
                    }
                    idWASActivation = wasact.idWASActivation;
                }
                if (myLicValueSet.idLicValueSet > 0)
                {
                    con.Execute("UPDATE tblLicValueSet SET LVSName = @LVSName, Sourcetype = @Sourcetype, Code = @code, LastUploaded = NOW() WHERE idLicValueSet = @idLicValueSet", myLicValueSet, trans);
                }
                else
                {
                    myLicValueSet.idLicValueSet = con.ExecuteScalar<int>("INSERT INTO tblLicValueSet (LVSName, Sourcetype, Code, LastUploaded) VALUES (@LVSName, @Sourcetype, @code, NOW()); SELECT LAST_INSERT_ID();", myLicValueSet, trans);
                    con.Execute("INSERT INTO tblLVSActivation (idxLicValueSet, idxWASActivation) VALUES (@lvs, @act)", new { lvs = myLicValueSet.idLicValueSet, act = idWASActivation }, trans);
                }
                return lpConnConst.lpcNoError;
            }
            catch (Exception ex)
            {
                log.Error("Storing the licence value set failed", ex);
                return 3008;
            }
        }

        /// <summary>
        /// Writes the licence tree into the values of set idLVS (new and changed values saved,
        /// values no longer delivered deleted) in the background; the task gives false on failure.
        /// </summary>
        public Task<bool> SaveLicValsAsync(string connectionString, int idLVS)
        {
            return Task.Run(() =>
            {
                if (!myLicence.storeTo(myLicVals))
                {
                    return false;
                }
                foreach (LicVal lv in myLicVals)
                {
                    lv.idxLicValueSet = idLVS;
                }
                return LicValService.saveLicVals(connectionString, myLicVals);
            });
        }

        /// <summary>
        /// Reads the first set found by the full query sql and gives its values as transport data
        /// in lic: the pairs of LVLicence.fill… (mode 1 all values, 2 only the modified ones),
        /// hex4 encoded behind TransportFlagHex4 when useUnicode, joined by separator, then
        /// Base64 encoded. 0; 3998 when there is no set or the code does not fit it; 3008 on a
        /// read error.
        /// </summary>
        public int readLVS(string sql, string code, int download_type, bool useUnicode, int idWASActivation, ref string lic, string separator)
        {
            int ret = load(sql, false);
            if (ret != lpConnConst.lpcNoError)
            {
                return ret;
            }
            if (myLicValueSet == null)
            {
                log.Warn(string.Format("No licence value set to download for WASActivation {0}", idWASActivation));
                return 3998;
            }
            if (!LicUploader.checkForDownload(code, myLicValueSet.code))
            {
                log.Warn(string.Format("Code does not fit licence value set {0}", myLicValueSet.idLicValueSet));
                return 3998;
            }
            List<string> al = new List<string>();
            myLicence.fillLicenceData(al, download_type);
            myLicence.fillLicenceKeyData(al, download_type);
            myLicence.fillModules(al, download_type);
            myLicence.fillSignals(al, download_type);
            myLicence.fillConfigData(al, download_type);
            if (useUnicode)
            {
                al = al.Select(s => string.Concat((s ?? "").Select(c => ((int)c).ToString("X4")))).ToList();
                al.Insert(0, TransportFlagHex4);
            }
            string joined = string.Join(separator, al);
            lic = PelteLin64.encryptBase64(Convert.ToBase64String(Encoding.UTF8.GetBytes(joined)), "");
            return lpConnConst.lpcNoError;
        }

        /// <summary>
        /// Sets Modified to now on the sets that the query (over tblLicValueSet) selects, so the
        /// change made in the GUI shows.
        /// </summary>
        public static void setLVSchanged(string query, string connectionString)
        {
            using (MySqlConnection conn = new MySqlConnection(connectionString))
            {
                conn.Open();
                foreach (LicValueSet lvs in conn.Query<LicValueSet>(query).ToList())
                {
                    conn.Execute("UPDATE tblLicValueSet SET Modified = NOW() WHERE idLicValueSet = @id", new { id = lvs.idLicValueSet });
                }
            }
        }

        /// <summary>
        /// Deletes a key (activation) with its slots, request links, customer links and licence
        /// value sets, in one transaction; history, notices and metrics stay. False when the id is
        /// no number or deleting fails.
        /// </summary>
        public static bool DeleteKey(string sIdWASActivation, string connectionString)
        {
            int id;
            if (!int.TryParse(sIdWASActivation, out id))
            {
                log.Error(string.Format("DeleteKey: {0} is no WASActivation id", sIdWASActivation));
                return false;
            }
            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    using (MySqlTransaction trans = conn.BeginTransaction())
                    {
                        object p = new { id };
                        conn.Execute("DELETE FROM tblLicVal WHERE idxLicValueSet IN (SELECT idxLicValueSet FROM tblLVSActivation WHERE idxWASActivation = @id)", p, trans);
                        conn.Execute("DELETE FROM tblLicValueSet WHERE idLicValueSet IN (SELECT idxLicValueSet FROM tblLVSActivation WHERE idxWASActivation = @id)", p, trans);
                        conn.Execute("DELETE FROM tblLVSActivation WHERE idxWASActivation = @id", p, trans);
                        conn.Execute("DELETE FROM tblWASActivationSlot WHERE idxWASActivation = @id", p, trans);
                        conn.Execute("DELETE FROM tblWASRequestActivationLink WHERE idxWASActivation = @id", p, trans);
                        conn.Execute("DELETE FROM tblCustomerInfoWASActivation WHERE idxWASActivation = @id", p, trans);
                        int n = conn.Execute("DELETE FROM tblWASActivation WHERE idWASActivation = @id", p, trans);
                        trans.Commit();
                        return n > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Deleting WASActivation {0} failed", id), ex);
                return false;
            }
        }

        /// <summary>
        /// Loads the first set the query finds, its values and the licence tree built from them;
        /// provide prepares a new set when none is found.
        /// </summary>
        private int load(string sql, bool provide)
        {
            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    myLicValueSet = conn.Query<LicValueSet>(sql).FirstOrDefault();
                    myLicVals = new LicValAggregate();
                    myLicence = new LVLicence();
                    if (myLicValueSet == null)
                    {
                        if (provide)
                            myLicValueSet = new LicValueSet { LVSName = "", code = "" };
                        return lpConnConst.lpcNoError;
                    }
                    myLicVals = new LicValAggregate(new LicValService(conn).LoadByQuery("SELECT * FROM tblLicVal WHERE idxLicValueSet = @id", null, new { id = myLicValueSet.idLicValueSet }));
                }
                return myLicence.readFrom(myLicVals) ? lpConnConst.lpcNoError : 3998;
            }
            catch (Exception ex)
            {
                log.Error("Reading the licence value set failed", ex);
                return 3008;
            }
        }
    }
}
