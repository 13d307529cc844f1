/*
 * Loads and stores licence values through static methods that each open their own MySQL connection
 * from a connection string and dispose it before returning. getByQuery runs the caller's query
 * through the repository of a fresh LicValService, and saveLicVals deletes or saves each value of
 * an aggregate inside one transaction. Both log any exception and report failure by their return
 * value, null or false, instead of throwing.
 */
using System;
using System.Data;
using System.Reflection;
using log4net;
using MySql.Data.MySqlClient;
using PelteLin.NET.Dapper.Domain.Services;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Services
{
    /// <summary>
    /// Reads and stores the licence values (tblLicVal) of a licence value set.
    /// </summary>
    public class LicValService : EntityService<LicValRepository, LicVal>
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public LicValService(IDbConnection con) : base(new LicValRepository(con))
        {
        }

        /// <summary>
        /// Null when the query fails.
        /// </summary>
        public static LicValAggregate getByQuery(string connectionString, string qry)
        {
            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    // The connection is already open when the repository gets it, and the using
                    // block disposes it after the loaded aggregate is returned.
                    return new LicValService(conn).Repository.LoadByQuery(qry);
                }
            }
            catch (Exception ex)
            {
                log.Error("Error getting LicVals by query", ex);
                return null;
            }
        }

        /// <summary>
        /// Deletes the values marked by deleteMe and saves the others, all in one transaction;
        /// false, with nothing stored, when one of them fails.
        /// </summary>
        public static bool saveLicVals(string connectionString, LicValAggregate licvals)
        {
            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    LicValService svc = new LicValService(conn);
                    using (MySqlTransaction trans = conn.BeginTransaction())
                    {
                        foreach (LicVal lv in licvals)
                        {
                            // The deleted flag chooses Delete over Save. A false result from
                            // either becomes an exception, so the loop stops and Commit is
                            // skipped.
                            if (!(lv.deleted ? svc.Delete(lv, trans) : svc.Save(lv, trans)))
                            {
                                throw new Exception(string.Format("LicVal {0} could not be stored", lv.idLicVal));
                            }
                        }
                        // Commit is reached only after every value succeeded. An exception leaves
                        // the block with the transaction uncommitted, and disposing it rolls the
                        // work back.
                        trans.Commit();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                log.Error("Error saving LicVals", ex);
                // Connection, transaction and per-value failures all end here, so the caller sees
                // only false.
                return false;
            }
        }
    }
}
