/*
 * Merges several customer records into one new record and offers a test entry point for doing so.
 * joinCustomers first saves the single given CustomerInfo to obtain a new id. Then, in one
 * transaction, it moves the reference-id and WAS-activation link rows of each listed record onto
 * that id, drops links the target already has, and deletes each listed record. If the transaction
 * fails, the newly created record is deleted again. The result is an integer status, 0 on success,
 * and testJoinCustomers builds a sample record and runs a real join with it.
 */
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Services;
using SelvaLix.service;
using log4net;
using MySql.Data.MySqlClient;
using PelteLinMySQL.NET;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SelvaLix.Impl
{
    /// <summary>
    /// Implementation for special CustomerInfo actions - joining customers, ...
    /// </summary>
    public class CustomerHandling
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Joins the Referenes from all CI with the idsCI into the single CI having idCI
        /// </summary>
        /// <param name="cis">1 CI one that all others should be joined</param>
        /// <param name="idCI_list_to_join">List of CI that will be joined</param>
        /// <returns>0 if join was successful</returns>
        public static int joinCustomers(ASCustomerInfoAggregate cis, List<int> idCI_list_to_join)
        {
            // This value is returned unchanged only when an exception reaches the outer catch.
            int result = 3999;

            try
            {
                // Exactly one CustomerInfo is required, and it becomes the merge target. Any other
                // count returns 3067 without touching the database.
                if (cis.Count == 1)
                {
                    var ciToJoin = cis[0];
                    int idToJoin = 0;
                    
                    try
                    {
                        // The target is saved on its own connection outside the later transaction.
                        // It is therefore committed before any merge step and has to be removed
                        // again explicitly if the merge fails.
                        using (MySqlConnection con = new MySqlConnection(ASConfiguration.ConnectionString))
                        {
                            con.Open();
                            ASCustomerInfoService cisvc = new ASCustomerInfoService(con);
                            if (cisvc.Save(ciToJoin))
                            {
                                idToJoin = ciToJoin.idCustomerInfo;
                                log.Debug(string.Format("Successfully created new CustomerInfo record with id {0}", idToJoin));
                            }
                            else
                            {
                                result = 3008;
                                log.Error(string.Format("Error creating new CustomerInfo record"));
                                // Both this -1 and the 0 left by an exception stop the merge
                                // below, so result stays 3008.
                                idToJoin = -1;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error(string.Format("Error creating new CustomerInfo record"), ex);
                        result = 3008;
                    }

                    if (idToJoin>0)
                    {
                        using (MySqlConnection con = new MySqlConnection(ASConfiguration.ConnectionString))
                        {
                            con.Open();
                            // All deletes and updates for all listed ids share this transaction,
                            // so either every record is merged or, on a MySqlException, none is.
                            MySqlTransaction trans = con.BeginTransaction();
                            try
                            {
                                using (MySqlCommand cmd = new MySqlCommand())
                                {
                                    cmd.Connection = con;
                                    cmd.Transaction = trans;

                                    foreach (int idToHandle in idCI_list_to_join)
                                    {
                                        // Ids of zero or below are skipped with a debug message;
                                        // the remaining ids are processed in list order.
                                        if(idToHandle > 0) {
                                            log.Debug(string.Format("Using id {0} from list...", idToHandle));

                                            // First Step: Delete duplicate CustomerInfoReference
                                            cmd.CommandText = string.Format(@"
DELETE FROM tblCustomerInfoReferenceId
WHERE idxCustomerInfo = {0}
AND ReferenceId IN 
(
	SELECT * FROM (
		SELECT ReferenceId 
		FROM tblCustomerInfoReferenceId 
		WHERE idxCustomerInfo = {1}) as x
)", idToHandle, idToJoin);
                                            // Links of the old record whose ReferenceId the target
                                            // already holds are deleted first, so the following
                                            // UPDATE cannot give the target the same ReferenceId
                                            // twice. The inner SELECT is wrapped in a derived
                                            // table because MySQL does not let a DELETE read its
                                            // own table in a plain subquery.
                                            int num = cmd.ExecuteNonQuery();
                                            log.Debug(string.Format("{0} duplicate CustomerInfoReference records from CI {1} have been deleted.", num, idToHandle));

                                            // Second Step: Update others
                                            cmd.CommandText = string.Format(@"
UPDATE tblCustomerInfoReferenceId
SET idxCustomerInfo = {1}
WHERE idxCustomerInfo = {0}", idToHandle, idToJoin);
                                            // All remaining reference links of the old record now
                                            // point to the target.
                                            num = cmd.ExecuteNonQuery();
                                            log.Debug(string.Format("{0} CustomerInfoReference records from CI {1} have been joined.", num, idToHandle));

                                            // First Step: Delete duplicate CustomerInfoWASActivation
                                            cmd.CommandText = string.Format(@"
DELETE FROM tblCustomerInfoWASActivation
WHERE idxCustomerInfo = {0}
AND idxWASActivation IN 
(
    SELECT * FROM (
	    SELECT idxWASActivation 
	    FROM tblCustomerInfoWASActivation 
	    WHERE idxCustomerInfo = {1}) as x
)", idToHandle, idToJoin);
                                            // The same two steps are applied to WAS activations:
                                            // first drop those the target already has, then move
                                            // the rest.
                                            num = cmd.ExecuteNonQuery();
                                            log.Debug(string.Format("{0} duplicate CustomerInfoWASActivation records from CI {1} have been deleted.", num, idToHandle));

                                            // Second Step: Update others
                                            cmd.CommandText = string.Format(@"
UPDATE tblCustomerInfoWASActivation
SET idxCustomerInfo = {1}
WHERE idxCustomerInfo = {0}", idToHandle, idToJoin);
                                            num = cmd.ExecuteNonQuery();
                                            log.Debug(string.Format("{0} CustomerInfoReference records from CI {1} have been joined.", num, idToHandle));

                                            // Now remove the CI from the database
                                            cmd.CommandText = string.Format(@"
DELETE FROM tblCustomerInfo
WHERE idCustomerInfo = {0}", idToHandle, idToJoin);
                                            // A count other than 1 is only logged; the loop
                                            // continues and the transaction still commits.
                                            num = cmd.ExecuteNonQuery();
                                            if(num == 1) {
                                                log.Debug(string.Format("CustomerInfo {0} has been removed.", idToHandle));
                                            } else {
                                                log.Warn(string.Format("CustomerInfo {0} has not been removed. Result was {1}", idToHandle, num));
                                            }
                                        } else {
                                            log.Debug(string.Format("Ignoring invalid id {0} in list", idToHandle));
                                        }
                                    }
                                }
                                trans.Commit();
                                // The result becomes 0 only after Commit has returned.
                                result = 0;

                                log.Debug(string.Format("Successfully joined {0} CustomerInfos onto the new CustomerInfo with id {1}", idCI_list_to_join.Count, idToJoin));
                            }
                            catch (MySqlException ex)
                            {
                                try
                                {
                                    // A failing rollback is only logged, and the result is still
                                    // set to 3008 below.
                                    trans.Rollback();
                                }
                                catch (MySqlException exRollback)
                                {
                                    log.Error("Error rolling back", exRollback);
                                }
                                log.Error("Error joining records. Rolled back!", ex);
                                result = 3008;
                            }
                            // This undoes the save made before the transaction: when merging did
                            // not succeed, the new target record is deleted again on the same
                            // connection.
                            if(result != 0 && idToJoin > 0) {
                                log.Debug(string.Format("Removing previously created CustomerInfo with id {0}...", idToJoin));
                                SWUtilMySql.execQuery(con, string.Format("DELETE FROM tblCustomerInfo WHERE idCustomerInfo = {0}", idToJoin));
                                
                            }
                        }
                    }
                }
                else
                {
                    log.Error(string.Format("Provided CustomerInfos collections contains {0} objects, but exactly one is required!", cis.Count));
                    result = 3067;
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("joining customers failed"), ex);
            }

            return result;
        }

        public static string testJoinCustomers(string listWithComma)
        {
            string result = "";
            // Entries that SWUtil.strToIntDef turns into -1000 are left out. Other values,
            // including zero or negative ones, are passed on and skipped later by joinCustomers.
            string[] ids = listWithComma.Split(new char[] {','});
            List<int> idsAsInt = new List<int>();

            foreach (string id in ids)
            {
                int v = SWUtil.strToIntDef(id, -1000);
                if(v!=-1000) {
                    idsAsInt.Add(v);
                }
            }

            Random rnd = new Random();
            // For example, rndx 42 gives CustomerNumber "42", CompanyName "MyCompany 10042" and
            // Customer1 "x42", so sample records differ between runs.
            int rndx = rnd.Next(0, 10000);
            ASCustomerInfoAggregate cis = new ASCustomerInfoAggregate();
            SelvaLix.Domain.Entities.ASCustomerInfo ci = new SelvaLix.Domain.Entities.ASCustomerInfo();
            ci.CustomerNumber = rndx.ToString();
            ci.CompanyName = string.Format("MyCompany {0}", 10000 + rndx);
            ci.FirstName = "Max";
            ci.LastName = "Mustermann";
            ci.Salutation = "Herr";
            ci.AcademicTitle = "";
            ci.JobTitle = "QS Consultant";
            ci.StreetAddress1 = "Musterstrasse 1";
            ci.City = "Musterstadt";
            ci.eMail = "test@samplefirm.example";
            ci.WebAddress = "www.samplefirm.example";
            ci.Customer1 = string.Format("x{0}",rndx);
            ci.AddressType = 1;

            cis.Add(ci);

            // This runs the real join against the configured database: the listed records are
            // merged into the new sample record and then deleted.
            result = joinCustomers(cis, idsAsInt).ToString();

            return result;
        }
    }
}
