/*
 * Moves license value set data between transport strings and the database through one shared LVSBO
 * object, which the constructor builds from the connection string. buildObjectsFromTransportstring
 * decodes an uploaded string into lines, loads the value set for an activation, names it if needed
 * and applies the lines. storeUploadedLic then writes whatever myLVS holds inside a transaction.
 * downloadLic reads a value set back into a string, and checkForDownload compares a code with a
 * stored one using the same re-encoding as uploads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelvaLix.Domain.BObjects;
using System.Reflection;
using log4net;
using PelteLinMySQL.NET;
using MySql.Data.MySqlClient;

namespace SelvaLix.service
{
    public class LicUploader
    {
        public LVSBO myLVS = null;
        public LicUploader(string connectionString)
        {
            myLVS = new LVSBO(connectionString);
        }
        /// <summary>
        /// The transport string is decrypted with an empty key, decoded and split on clsVB.Chr(0).
        /// When the first piece equals the flag "$##$ID4##$$#$", it is dropped and every other
        /// piece goes through SWUtil.Hex4StringToString. Without the flag, only an error is logged
        /// and the pieces are applied unchanged. Any exception returns 3998.
        /// </summary>
        public int buildObjectsFromTransportstring(
            string connString, 
            string lvsname, 
            string lic, 
            int idWASActivation, 
            int sourcetype, 
            string code, 
            bool bMultipleLVS, 
            string lvsDefaultName,
            bool overwriteServerChanges)
        {
            int retv = lpConnConst.lpcNoError;
            try
            {
                log.Debug(String.Format("Decrypting string of size {0}...", lic.Length));
                string s = lic;
                s = PelteLin64.decryptBase64(s, "");
                log.Debug(String.Format("Decrypted, now decoding string of size {0}...", s.Length));
                s = PelteLin64.decode64(s);
                log.Debug(String.Format("decoded, result has size {0}", s.Length));
                string[] separators = new string[] { clsVB.Chr(0) };
                string[] restrings = s.Split(separators, System.StringSplitOptions.None);
                System.Collections.Generic.List<string> restringlist = new System.Collections.Generic.List<string>();
                restringlist.AddRange(restrings);
                if (restringlist.Count > 0)
                {
                    if (restringlist[0].ToString() == "$##$ID4##$$#$")
                    {
                        restringlist.RemoveAt(0);
                        for(int i=0; i < restringlist.Count; i++)
                        {
                            restringlist[i] = SWUtil.Hex4StringToString(restringlist[i].ToString());
                        }
                    }
                    else
                    {
                        log.Error(String.Format("No recognized transport flag"));
                    }
                }
                else
                {
                    log.Warn(String.Format("Array to import contains {0} items", restringlist.Count));
                }
                // This is a query fragment without a select clause. It is limited to the
                // activation and, in multiple-set mode, to the escaped set name, with a null name
                // treated as empty.
                string wherestr = "from tblLVSActivation a inner join tblLicValueSet v on a.idxLicValueSet = v.idLicValueSet " +
                    "where a.idxWASActivation = " + idWASActivation.ToString() + " ";
                if (bMultipleLVS)
                {
                    wherestr = wherestr + "and v.LVSName = '" + MySqlHelper.EscapeString(lvsname ?? "") + "'";
                }
                retv = myLVS.readLVSbyQuery(wherestr);
                if (retv == lpConnConst.lpcNoError)
                {
                    // Runs only when the loaded set has no name. An empty lvsname falls back to
                    // lvsDefaultName. In single-set mode, sourcetype 2 always takes the default,
                    // and other source types take it only when it is not "default". Example:
                    // single mode, sourcetype 1 and lvsname "A" keeps "A" with default "default"
                    // but gives "B" with default "B".
                    if (String.IsNullOrEmpty(myLVS.myLicValueSet.LVSName))
                    {
                        if (String.IsNullOrEmpty(lvsname))
                        {
                            lvsname = lvsDefaultName;
                        }
                        if(!bMultipleLVS)
                        {
                            if (sourcetype == 2)
                            {
                                lvsname = lvsDefaultName;
                            }
                            else
                            {
                                if(!lvsDefaultName.Equals("default"))
                                {
                                    lvsname = lvsDefaultName;
                                }
                            }
                        }
                        myLVS.myLicValueSet.LVSName = lvsname;
                        myLVS.myLicValueSet.Sourcetype = sourcetype;
                    }
                    // The code is stored re-encoded, and tagAllLicValues runs before
                    // applyTransportData, which receives overwriteServerChanges.
                    myLVS.myLicValueSet.code = LicUploader.encodeForUpload(code);
                    myLVS.tagAllLicValues();
                    retv = myLVS.applyTransportData(restringlist, overwriteServerChanges);
                    if (retv == lpConnConst.lpcNoError)
                    {
                    }
                    else
                    {
                        log.Error("Applying transport data failed with error " + retv.ToString());
                    }
                }
            }
            catch (System.Exception ex)
            {
                log.Error("buildObjectsFromTransportstring failed", ex);
                retv = 3998;
            }
            return retv;
        }
        /// <summary>
        /// Stores whatever state myLVS holds, so after buildObjectsFromTransportstring it writes
        /// the applied data. A second connection is always created and disposed, but it is opened
        /// and used only when con is null; a caller's con is neither opened nor closed here. A
        /// transaction is begun only when trans is null, and only that transaction is committed or
        /// rolled back here.
        /// </summary>
        public int storeUploadedLic(string connectionString, 
            MySqlConnection con, 
            MySqlTransaction trans, 
            int idWASActivation , 
            SelvaLix.Domain.Entities.ASActivation wasact,
            bool storeTheNewActivation)
        {
            int retv = 3998;
            try
            {
                using (var con2 = new MySqlConnection(connectionString))
                {
                    if (con == null)
                    {
                        con = con2;
                        con.Open();
                    }
                    bool bTransStarted = false;
                    try
                    {
                        if (trans==null)
                        {
                            trans = con.BeginTransaction();
                            bTransStarted = true;
                        }else
                        {
                            bTransStarted = false;
                        }
                        retv = myLVS.storeUploadedLic(con, trans, storeTheNewActivation,wasact, idWASActivation);
                    }
                    catch(Exception ex)
                    {
                        // An exception from the store call gives 3008 and still reaches the
                        // rollback below; an exception elsewhere, such as while opening the
                        // connection, gives 3998.
                        log.Error("Error storing data", ex);
                        retv = 3008;
                    }
                    if (bTransStarted)
                    {
                        if (retv==lpConnConst.lpcNoError)
                        {
                            trans.Commit();
                            // SaveLicValsAsync is called only after committing a transaction begun
                            // in this method.
                            myLVS.SaveLicValsAsync(connectionString, myLVS.myLicValueSet.idLicValueSet);
                        }
                        else
                        {
                            trans.Rollback();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                log.Error("storeUploadedLic failed", ex);
                retv = 3998;
            }
            return retv;
        }
        /// <summary>
        /// idLVS is reset to 0 first so it stays 0 on failure, and full selects download type 1,
        /// otherwise 2. In multiple-set mode the query also filters by sourcetype and, when lvsname
        /// is given, by the escaped name. In single-set mode it filters only by activation, and
        /// readLVS fills lic.
        /// </summary>
        public int downloadLic(string lvsname, int idWASActivation, int sourcetype,  bool full, bool useUnicode, string code, 
            ref string lic, bool bMultipleLVS, ref int idLVS, string separator)
        {
            int retv = 3998;

            idLVS = 0;

            int download_type;
            if (full)
            {
                download_type = 1;
            }else
            {
                download_type = 2;
            }
            string wherestr;
            if (bMultipleLVS)
            {
                wherestr = "select v.* from tblLVSActivation a inner join tblLicValueSet v on a.idxLicValueSet = v.idLicValueSet " +
                    "where v.sourcetype = " + sourcetype.ToString() + " and a.idxWASActivation = " + idWASActivation.ToString() + " ";
                if (!String.IsNullOrEmpty(lvsname))
                {
                    wherestr = wherestr + "and v.LVSName = '" + MySqlHelper.EscapeString(lvsname) + "'";
                }
            }
            else
            {
                wherestr = "select v.* from tblLVSActivation a inner join tblLicValueSet v on a.idxLicValueSet = v.idLicValueSet " +
                    "where a.idxWASActivation = " + idWASActivation.ToString() + " ";
            }
            retv = myLVS.readLVS(wherestr, code, download_type, useUnicode, idWASActivation, ref lic, separator);
            if (retv == lpConnConst.lpcNoError)
            {
                idLVS = myLVS.myLicValueSet.idLicValueSet;
            }
            return retv;
        }
        //
        // encode code
        private static string encodeForUpload(string code)
        {
            // Decrypts with an empty key and re-encrypts with a fixed upload key; null or empty
            // input yields an empty string.
            string s = code;
            if (! String.IsNullOrEmpty(code))
            {
                s = PelteLin64.decryptBase64(s, "");
                s = PelteLin64.encryptBase64(s, "CHANGE_ME_UPLOAD_KEY");
            }else{
                s = "";
            }
            return s;
        }
        //
        // get id
        public int getIDofLicValueSet()
        {
            // Returns 0 when no value set is loaded.
            int result = 0;
            if (myLVS.myLicValueSet != null)
            {
                result = myLVS.myLicValueSet.idLicValueSet;
            }
            return result;
        }
        /// <summary>
        /// Returns true when no code is stored. Otherwise code is re-encoded and, if longer than
        /// codeLVS, cut to its length before an exact comparison. Example: encoded "ABCDEF" against
        /// stored "ABC" gives true, stored "ABCDEFG" gives false, and an empty code against a
        /// non-empty stored code gives false.
        /// </summary>
        public static bool checkForDownload(string code, string codeLVS)
        {
            bool r = false;
            if (String.IsNullOrEmpty(codeLVS))
            {
                r = true;
            }
            else
            {
                string c = LicUploader.encodeForUpload(code);
                string c1 = c;
                string c2 = codeLVS;
                if (c2.Length < c1.Length)
                {
                    c1 = c1.Substring(0, c2.Length);
                }
                if (c2.Equals(c1))
                {
                    r = true;
                }
                else
                {
                    r = false;
                }
            }
            return r ;
        }
        // log
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
