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
    /// Class CustomerInfoReferenceIdService for performing Services (aka Use Cases) with CustomerInfoReferenceId objects.  From SfBRefImpEditor
    /// </summary>
    public class CustomerInfoReferenceIdService : PelteLin.NET.Dapper.Domain.Services.EntityService<CustomerInfoReferenceIdRepository, CustomerInfoReferenceId>
    {
        // MyAggregates is stored as a member field
        CustomerInfoReferenceIdAggregate _myAggregates;
        ///<summary>Get MyAggregates property which is a CustomerInfoReferenceIdAggregate of the objects loaded in this service.</summary>
        public CustomerInfoReferenceIdAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                    _myAggregates = new CustomerInfoReferenceIdAggregate(LoadAll(null)); //This loads all with repository.LoadAll()

                return _myAggregates;
            }
        }

        ///<summary>Contructor taking a connection as the only parameter. Initialises both Repository and MyAggregates</summary>
        public CustomerInfoReferenceIdService(IDbConnection con)
            : base(new CustomerInfoReferenceIdRepository(con))
        {
            _myAggregates = null;
        }

        /// <summary>
        /// LoadByQuery(string qry) - Loads  objects by custom query from database by calling repository.LoadByQuery(qry,trans) 
        /// </summary>
        /// <param name="qry">An sql-query provided by the user in form of a string returning the requested CustomerInfoReferenceId 
        /// objects after execution</param>
        public CustomerInfoReferenceIdAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            // Stays null on failure, as errors are logged, not thrown. An empty aggregate means no
            // rows matched.
            CustomerInfoReferenceIdAggregate aggregate = null;
            bool conMine = false;

            try
            {
                // Opens the connection only when it is closed, and conMine ensures only such a
                // connection is closed in finally.
                if (Repository.Connection.State == ConnectionState.Closed)
                {
                    conMine = true;
                    Repository.Connection.Open();
                }

                aggregate = new CustomerInfoReferenceIdAggregate(Repository.LoadByQuery(qry, trans));
            }
            catch (Exception ex)
            {
                log.Error("Error loading CustomerInfoReferenceId by query", ex);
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
        public static CustomerInfoReferenceIdAggregate getByQuery(string connectionString, string qry)
        {
            // One connection per call, disposed afterwards. The query text runs as given, and null
            // is returned on failure.
            CustomerInfoReferenceIdAggregate aggregate = null;

            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    CustomerInfoReferenceIdService cis = new CustomerInfoReferenceIdService(conn);
                    aggregate = cis.LoadByQuery(qry);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error getting CustomerInfoReferenceId by query"), ex);
            }

            return aggregate;
        }

        //.. ---------------- save
        public static bool save(string connectionString, CustomerInfoReferenceId obj)
        {
            // Returns false when Save fails or throws. Exceptions are logged and not rethrown.
            bool ret = false;

            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    CustomerInfoReferenceIdService cis = new CustomerInfoReferenceIdService(conn);
                    ret = cis.Save(obj);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error saving CustomerInfoReferenceId"), ex);
            }

            return ret;
        }

        #endregion
    }
}
