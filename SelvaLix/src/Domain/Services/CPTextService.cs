/*
 * Reads and saves CPText rows from tblCPText and fills in each loaded text's LangToken from
 * language data. getAllForLanguage resolves a language token to its ids in a subquery and writes
 * that token onto every returned row. getByToken loads every text with one Token and looks up each
 * row's language by id in a full language list fetched through CPLanguageService. Static helpers
 * own a MySQL connection opened from a connection string for the length of one call. The instance
 * LoadByQuery opens and closes the connection only when it finds it closed. Failures are logged
 * and returned as null or false.
 */
using System;
using System.Linq;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Aggregates;
using System.Data;
using Microsoft.SqlServer.Server;
using MySql.Data.MySqlClient;
using Dapper;
using PelteLinMySQL.NET;


namespace SelvaLix.Domain.Services
{
    /// <summary>
    /// Class CPTextService for performing Services (aka Use Cases) with CPText objects.  From SfBRefImpEditor
    /// </summary>
    public class CPTextService : PelteLin.NET.Dapper.Domain.Services.EntityService<CPTextRepository, CPText>
    {

        // MyAggregates is stored as a member field
        CPTextAggregate _myAggregates;
        ///<summary>Get MyAggregates property which is a CPTextAggregate of the objects loaded in this service.</summary>
        public CPTextAggregate MyAggregates
        {
            // This cache is filled through the base LoadAll rather than a SELECT. It loads on
            // first read and keeps reloading on later reads while it is still null.
            get
            {
                if (_myAggregates == null)
                    _myAggregates = new CPTextAggregate(LoadAll(null)); //This loads all with repository.LoadAll()

                return _myAggregates;
            }
        }

        ///<summary>Contructor taking a connection as the only parameter. Initialises both Repository and MyAggregates</summary>
        public CPTextService(IDbConnection con)
            : base(new CPTextRepository(con))
        {
            _myAggregates = null;
        }

        /// <summary>
        /// LoadByQuery(string qry) - Loads  objects by custom query from database by calling repository.LoadByQuery(qry,trans) 
        /// </summary>
        /// <param name="qry">An sql-query provided by the user in form of a string returning the requested CPText 
        /// objects after execution</param>
        public CPTextAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            CPTextAggregate aggregate = null;
            bool conMine = false;

            try
            {
                // Opens the connection only when it is closed. conMine makes the finally block
                // close only a connection this call opened.
                if (Repository.Connection.State == ConnectionState.Closed)
                {
                    conMine = true;
                    Repository.Connection.Open();
                }

                // Errors are logged in the catch and leave aggregate null.
                aggregate = new CPTextAggregate(Repository.LoadByQuery(qry, trans));
            }
            catch (Exception ex)
            {
                log.Error("Error loading CPText by query", ex);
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
        /// Returns all texts of the language with the given LangToken, sorted by Token, each with
        /// LangToken set to the argument. A token that matches no language gives an empty
        /// aggregate, and a failed query gives null.
        /// </summary>
        public static CPTextAggregate getAllForLanguage(string connectionstring, string langtoken)
        {
            CPTextAggregate aggregate = null;

            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionstring))
                {
                    conn.Open();
                    CPTextService cs = new CPTextService(conn);

                    // The IN subquery accepts more than one language row with the same token, and
                    // the texts of all of them are returned together.
                    string qry = string.Format(@"
SELECT *
FROM tblCPText
WHERE idxCPLanguage in (SELECT idCPLanguage FROM tblCPLanguage WHERE LangToken = @lgtoken)
ORDER BY Token");
                    DynamicParameters dp = new DynamicParameters();
                    dp.Add("@lgtoken", langtoken);
                    aggregate = cs.Repository.LoadByQuery(qry, dp);
                    // The rows come from tblCPText alone, so the requested token is written onto
                    // each text here.
                    foreach(CPText txt in aggregate)
                    {
                        txt.LangToken = langtoken;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error getting Texts for Language"), ex);
            }

            return aggregate;
        }

        /// <summary>
        /// Returns every text with this Token, ordered by idxCPLanguage, with each LangToken taken
        /// from the language row whose id matches.
        /// </summary>
        public static CPTextAggregate getByToken(string connectionstring, string token)
        {
            CPTextAggregate aggregate = null;

            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionstring))
                {
                    conn.Open();
                    CPTextService cs = new CPTextService(conn);

                    string qry = string.Format(@"
SELECT *
FROM tblCPText
WHERE Token = @token
ORDER BY idxCPLanguage");
                    DynamicParameters dp = new DynamicParameters();
                    dp.Add("token", token);
                    aggregate = cs.Repository.LoadByQuery(qry, dp);


                    // getByQuery opens its own second connection while this one is still open. If
                    // it returns null, the loop below throws into the catch, and the texts already
                    // loaded are returned without LangToken set.
                    CPLanguageAggregate langAggregate = CPLanguageService.getByQuery(connectionstring, "SELECT * FROM tblCPLanguage");
                    foreach (CPText txt in aggregate)
                    {
                        // Linear search for each text. Example: a text with idxCPLanguage 2 and
                        // languages with ids 1 and 2 takes the LangToken of id 2 and stops. A text
                        // whose id matches no language keeps the LangToken it was loaded with.
                        foreach(CPLanguage lg in langAggregate)
                        {
                            if (lg.idCPLanguage == txt.idxCPLanguage)
                            {
                                txt.LangToken = lg.LangToken;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error getting Texts for Language"), ex);
            }

            return aggregate;
        }


        //.. ---------------- getByQuery
        public static CPTextAggregate getByQuery(string connectionString, string qry)
        {
            CPTextAggregate aggregate = null;

            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    CPTextService cis = new CPTextService(conn);
                    // A load failure is logged inside LoadByQuery, which returns null, so this
                    // method returns null too.
                    aggregate = cis.LoadByQuery(qry);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error getting CPText by query"), ex);
            }

            return aggregate;
        }

        //.. ---------------- save
        public static bool save(string connectionString, CPText obj)
        {
            bool ret = false;

            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    CPTextService cis = new CPTextService(conn);
                    // Returns the base Save result, or false when connecting or saving throws.
                    ret = cis.Save(obj);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error saving CPText"), ex);
            }

            return ret;
        }
        #endregion
    }
}
