/*
 * Loads and saves CPConfig rows through a repository built on a supplied connection. It also
 * offers static helpers, and each of them opens its own MySQL connection from a connection string,
 * builds a short-lived service on it and lets a using block dispose it. The instance LoadByQuery
 * opens the repository's connection only when it finds it closed, and closes it only in that case,
 * so the helpers keep control of the connection they opened first. getIt treats the table as
 * holding a single configuration row. Failures are logged through the class logger and reported as
 * null or false.
 */
using System;
using System.Linq;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Aggregates;
using System.Data;
using MySql.Data.MySqlClient;

namespace SelvaLix.Domain.Services
{
    /// <summary>
    /// Class CPConfigService for performing Services (aka Use Cases) with CPConfig objects.  From SfBRefImpEditor
    /// </summary>
    public class CPConfigService : PelteLin.NET.Dapper.Domain.Services.EntityService<CPConfigRepository, CPConfig>
    {
        // MyAggregates is stored as a member field
        CPConfigAggregate _myAggregates;
        ///<summary>Get MyAggregates property which is a CPConfigAggregate of the objects loaded in this service.</summary>
        public CPConfigAggregate MyAggregates
        {
            // Loads every row on first read and keeps the result. LoadByQuery returns null after a
            // failure, so a failed load is not cached and the next read queries the table again.
            get
            {
                if (_myAggregates == null)
                    _myAggregates = LoadByQuery("SELECT * FROM tblCPConfig"); //This loads all rows of tblCPConfig

                return _myAggregates;
            }
        }

        ///<summary>Contructor taking a connection as the only parameter. Initialises both Repository and MyAggregates</summary>
        public CPConfigService(IDbConnection con)
            : base(new CPConfigRepository(con))
        {
            // Starts with no cached rows, so the first read of MyAggregates queries the table.
            _myAggregates = null;
        }

        /// <summary>
        /// LoadByQuery(string qry) - Loads  objects by custom query from database by calling repository.LoadByQuery(qry,trans) 
        /// </summary>
        /// <param name="qry">An sql-query provided by the user in form of a string returning the requested CPConfig 
        /// objects after execution</param>
        public CPConfigAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            // Stays null when the load throws, which is how callers see a failure.
            CPConfigAggregate aggregate = null;
            bool conMine = false;

            try
            {
                // Only a closed connection is opened here. An already open one, such as the one
                // the static helpers pass in, is used as it is and left open.
                if (Repository.Connection.State == ConnectionState.Closed)
                {
                    conMine = true;
                    Repository.Connection.Open();
                }

                // Any exception from the repository query lands in the catch below and leaves
                // aggregate null.
                aggregate = new CPConfigAggregate(Repository.LoadByQuery(qry, trans));
            }
            catch (Exception ex)
            {
                log.Error("Error loading CPConfig by query", ex);
            }
            finally
            {
                // conMine is true only when this call opened the connection, so a caller's open
                // connection is never closed here.
                if (conMine)
                {
                    Repository.Connection.Close();
                }
            }

            return aggregate;
        }


        // ---------------------------------------------------------------------------------------
        #region my custom methods
        // ---------------------------------------------------------------------------------------

        // Define other methods and custom logic for this class 
        static new log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        //.. ---------------- getByQuery
        public static CPConfigAggregate getByQuery(string connectionString, string qry)
        {
            CPConfigAggregate aggregate = null;

            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    // The connection is opened before the service is built, so LoadByQuery leaves
                    // it open and the using block disposes it after the load.
                    conn.Open();
                    CPConfigService cis = new CPConfigService(conn);
                    aggregate = cis.LoadByQuery(qry);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error getting CPConfig by query"), ex);
            }

            return aggregate;
        }

        //.. ---------------- getIt
        public static CPConfig getIt(string connectionString)
        {
            // Remains null if connecting fails or LoadByQuery returns null. Callers must tell this
            // apart from the empty-table case, which yields a new object.
            CPConfig entity = null;

            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    CPConfigService cis = new CPConfigService(conn);

                    CPConfigAggregate ag = cis.LoadByQuery("SELECT * FROM tblCPConfig");
                    
                    if (ag != null)
                    {
                        // Example: 0 rows gives a new CPConfig that is not in the table, and 1 row
                        // gives that row. 3 rows log a warning naming 3 and return the first row
                        // in result order.
                        switch (ag.Count)
                        {
                            case 0:
                                log.Debug(string.Format("No record of CPConfig availlable - using a new one"));
                                entity = new CPConfig();
                                break;
                            case 1:
                                entity = ag[0];
                                break;
                            default:
                                log.Warn(string.Format("There are {0} records for CPConfig instead of the expected one record! Using the first.", ag.Count));
                                entity = ag[0];
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error getting the only CPConfig"), ex);
            }

            return entity;
        }

        //.. ---------------- save
        public static bool save(string connectionString, CPConfig obj)
        {
            bool ret = false;

            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    CPConfigService cis = new CPConfigService(conn);
                    // Returns whatever the base Save reports. An exception while connecting or
                    // saving is logged and yields false.
                    ret = cis.Save(obj);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error saving CPConfig"), ex);
            }

            return ret;
        }

        #endregion
    }
}
