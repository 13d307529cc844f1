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
    /// Class FieldMappingService for performing Services (aka Use Cases) with FieldMapping objects.  From SfBRefImpEditor
    /// </summary>
    public class FieldMappingService : PelteLin.NET.Dapper.Domain.Services.EntityService<FieldMappingRepository, FieldMapping>
    {
        // MyAggregates is stored as a member field
        FieldMappingAggregate _myAggregates;
        ///<summary>Get MyAggregates property which is a FieldMappingAggregate of the objects loaded in this service.</summary>
        public FieldMappingAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                    _myAggregates = new FieldMappingAggregate(LoadAll(null)); //This loads all with repository.LoadAll()

                return _myAggregates;
            }
        }

        ///<summary>Contructor taking a connection as the only parameter. Initialises both Repository and MyAggregates</summary>
        public FieldMappingService(IDbConnection con)
            : base(new FieldMappingRepository(con))
        {
            _myAggregates = null;
        }

        /// <summary>
        /// LoadByQuery(string qry) - Loads  objects by custom query from database by calling repository.LoadByQuery(qry,trans) 
        /// </summary>
        /// <param name="qry">An sql-query provided by the user in form of a string returning the requested FieldMapping 
        /// objects after execution</param>
        public FieldMappingAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            // Stays null on failure. An empty aggregate means the query ran and matched nothing.
            FieldMappingAggregate aggregate = null;
            bool conMine = false;

            try
            {
                // The connection is opened here only if closed, and closed in finally only in that
                // case, so a caller's open connection is left open.
                if (Repository.Connection.State == ConnectionState.Closed)
                {
                    conMine = true;
                    Repository.Connection.Open();
                }

                aggregate = new FieldMappingAggregate(Repository.LoadByQuery(qry, trans));
            }
            catch (Exception ex)
            {
                log.Error("Error loading FieldMapping by query", ex);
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


        //.. ---------------- getByQuery
        public static FieldMappingAggregate getByQuery(string connectionString, string qry)
        {
            // One connection per call, disposed afterwards. On failure the error is logged and
            // null is returned.
            FieldMappingAggregate aggregate = null;

            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    FieldMappingService cis = new FieldMappingService(conn);
                    aggregate = cis.LoadByQuery(qry);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error getting FieldMapping by query"), ex);
            }

            return aggregate;
        }

        //.. ---------------- save
        public static bool save(string connectionString, FieldMapping obj)
        {
            // Returns false when Save fails or throws; the exception is only logged.
            bool ret = false;

            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    FieldMappingService cis = new FieldMappingService(conn);
                    ret = cis.Save(obj);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error saving FieldMapping"), ex);
            }

            return ret;
        }

        #endregion
    }
}
