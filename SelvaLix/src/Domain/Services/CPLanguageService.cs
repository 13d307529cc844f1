/*
 * Reads and saves CPLanguage rows from tblCPLanguage. An instance service wraps a repository on a
 * given connection, and static helpers open a MySQL connection from a connection string, use a
 * short-lived service on it and dispose it. getCPLanguage looks up one language by its LangToken
 * using a bound parameter. It calls the repository's parameterized LoadByQuery directly instead of
 * the instance wrapper. Failures are logged and reported as null or false, and an unknown token
 * also yields null.
 */
using System;
using System.Linq;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Aggregates;
using System.Data;
using Microsoft.SqlServer.Server;
using MySql.Data.MySqlClient;
using PelteLinMySQL.NET;
using PelteLin.NET;
using Dapper;
using System.Data.Common;

namespace SelvaLix.Domain.Services
{
    /// <summary>
    /// Class CPLanguageService for performing Services (aka Use Cases) with CPLanguage objects.  From SfBRefImpEditor
    /// </summary>
    public class CPLanguageService : PelteLin.NET.Dapper.Domain.Services.EntityService<CPLanguageRepository, CPLanguage>
    {

        // MyAggregates is stored as a member field
        CPLanguageAggregate _myAggregates;
        ///<summary>Get MyAggregates property which is a CPLanguageAggregate of the objects loaded in this service.</summary>
        public CPLanguageAggregate MyAggregates
        {
            // Caches the full language list on first read. A failed load leaves the field null, so
            // the next read queries again.
            get
            {
                if (_myAggregates == null)
                    _myAggregates = LoadByQuery("SELECT * FROM tblCPLanguage"); //This loads all languages
                return _myAggregates;
            }
        }

        ///<summary>Contructor taking a connection as the only parameter. Initialises both Repository and MyAggregates</summary>
        public CPLanguageService(IDbConnection con)
            : base(new CPLanguageRepository(con))
        {
            _myAggregates = null;
        }

        /// <summary>
        /// LoadByQuery(string qry) - Loads  objects by custom query from database by calling repository.LoadByQuery(qry,trans) 
        /// </summary>
        /// <param name="qry">An sql-query provided by the user in form of a string returning the requested CPLanguage 
        /// objects after execution</param>
        public CPLanguageAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            CPLanguageAggregate aggregate = null;
            bool conMine = false;

            try
            {
                // Opens the connection only when it is closed and records that in conMine. The
                // finally block then closes only a connection this call opened, and a caller's
                // open connection stays open.
                if (Repository.Connection.State == ConnectionState.Closed)
                {
                    conMine = true;
                    Repository.Connection.Open();
                }

                // Exceptions from the query are logged in the catch and leave aggregate null.
                aggregate = new CPLanguageAggregate(Repository.LoadByQuery(qry, trans));
            }
            catch (Exception ex)
            {
                log.Error("Error loading CPLanguage by query", ex);
            }
            finally
            {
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


        /// <summary>
        /// Returns the first row whose LangToken matches, or null when nothing matches or the
        /// lookup fails. If several rows share the token, only the first in the order the query
        /// returns them is used.
        /// </summary>
        public static CPLanguage getCPLanguage(string connectionstring, string langtoken)
        {
            CPLanguage lg = null;

            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionstring))
                {
                    // Opened here because this path skips the instance LoadByQuery and its open
                    // and close handling, calling the repository directly.
                    conn.Open();
                    CPLanguageService cs = new CPLanguageService(conn);

                    string qry = string.Format(@"SELECT * FROM tblCPLanguage WHERE LangToken = @lgtoken");
                    // The token is bound as @lgtoken rather than written into the SQL text.
                    DynamicParameters dp = new DynamicParameters();
                    dp.Add("@lgtoken", langtoken);
                    CPLanguageAggregate aggregate = cs.Repository.LoadByQuery(qry, dp);

                    // An empty result leaves lg null.
                    if (aggregate.Count > 0)
                    {
                        lg = aggregate[0];
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error getting Language {0}", langtoken), ex);
            }

            return lg;
        }


        //.. ---------------- getByQuery
        public static CPLanguageAggregate getByQuery(string connectionString, string qry)
        {
            CPLanguageAggregate aggregate = null;

            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    // Opening before the service is built makes LoadByQuery leave the connection
                    // to the using block.
                    conn.Open();
                    CPLanguageService cis = new CPLanguageService(conn);
                    // A failed load is already logged inside LoadByQuery, which returns null, so
                    // this method returns null without reaching its own catch.
                    aggregate = cis.LoadByQuery(qry);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error getting CPLanguage by query"), ex);
            }

            return aggregate;
        }

        //.. ---------------- save
        public static bool save(string connectionString, CPLanguage obj)
        {
            bool ret = false;

            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    CPLanguageService cis = new CPLanguageService(conn);
                    // Returns the base Save result. Connection or save errors are logged and give
                    // false.
                    ret = cis.Save(obj);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error saving CPLanguage"), ex);
            }

            return ret;
        }

        

        #endregion
    }
}
