/*
 * Service for ASLPM entities over the connection given to its constructor. Its query loader wraps
 * repository results in an ASLPMAggregate and opens the connection only for the duration of the
 * call when it is closed. The static getByQuery and save helpers work from a connection string
 * instead: each opens a MySqlConnection, runs one instance call on it and disposes it.
 */
using PelteLin.NET.Dapper.Domain.Services;
using SelvaLix.Domain.Entities;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using System;
using MySql.Data.MySqlClient;
using log4net;

namespace SelvaLix.Domain.Services
{
    public class ASLPMService : EntityService<ASLPMRepository, ASLPM>
    {
        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private ASLPMAggregate _myAggregates;

        public ASLPMService(System.Data.IDbConnection con) : base(new ASLPMRepository(con))
        {
            //default value of the aggregate should be null so that it is not loaded directly
            _myAggregates = null;
        }

        /// <summary>
        /// Calls LoadAll while the field is still null and returns the field afterwards.
        /// </summary>
        public ASLPMAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {LoadAll(); }

                return _myAggregates;
            }
        }

        /// <summary>
        /// Any exception is logged and the method returns null instead of throwing. A connection
        /// that was already open is left open.
        /// </summary>
        public ASLPMAggregate LoadByQuery(string qry, System.Data.IDbTransaction trans = null)
        {
            ASLPMAggregate myAggregates = null;
            // Set when this call opened the connection, so only that connection is closed in the
            // finally block.
            bool con_state = false;
            try
            {
                if (Repository.Connection.State == System.Data.ConnectionState.Closed)
                {
                    con_state = true;
                    Repository.Connection.Open();
                }

                myAggregates = new ASLPMAggregate(Repository.LoadByQuery(qry, trans));
            }
            catch (Exception ex)
            { log.Error(@"Error loading ASLPM by query", ex); 
            }
            finally
            {
                if (con_state)
                {
                    Repository.Connection.Close();
                }
            }

            return myAggregates;
        }
        
        /// <summary>
        /// Since the connection is already open, LoadByQuery does not close it; the using block
        /// does. A failed open or load is logged and returns null.
        /// </summary>
        public static ASLPMAggregate getByQuery(string connectionString, string qry)
        {
            ASLPMAggregate myAggregates = null;

            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();

                    ASLPMService srv = new ASLPMService(con);

                    myAggregates = srv.LoadByQuery(qry);
                };
            }
            catch (Exception ex)
            { log.Error(string.Format(@"Error getting ASLPM by query"), ex);

            }

            return myAggregates;
        }

        /// <summary>
        /// The result is whatever the base Save reports. Exceptions, including connection failures,
        /// are logged and give false.
        /// </summary>
        public static bool save(string connectionString, ASLPM obj)
        {
            bool bResult = false;

            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();

                    ASLPMService srv = new ASLPMService(con);

                    bResult = srv.Save(obj);
                };
            }
            catch (Exception ex)
            {
                log.Error(string.Format(@"Error saving ASLPM"), ex);

            }

            return bResult;
        }
    }
}
