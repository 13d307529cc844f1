/*
 * Service for ASHistory entities on the connection given to the constructor. It adds a loader that
 * runs an arbitrary query through the repository and wraps the rows in an ASHistoryAggregate. The
 * connection is opened for that call only if it is closed.
 */
using PelteLin.NET.Dapper.Domain.Services;
using SelvaLix.Domain.Entities;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using System;

namespace SelvaLix.Domain.Services
{
    public class ASHistoryService : EntityService<ASHistoryRepository, ASHistory>
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private ASHistoryAggregate _myAggregates;

        public ASHistoryService(System.Data.IDbConnection con) : base(new ASHistoryRepository(con))
        {
            //default value of the aggregate should be null so that it is not loaded directly
            _myAggregates = null;
        }

        /// <summary>
        /// The getter calls LoadAll whenever the field is null before returning it.
        /// </summary>
        public ASHistoryAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {LoadAll(); }

                return _myAggregates;
            }
        }

        /// <summary>
        /// Logs and swallows failures, so null signals an error rather than an empty result.
        /// </summary>
        public ASHistoryAggregate LoadByQuery(string qry, System.Data.IDbTransaction trans = null)
        {
            ASHistoryAggregate myAggregates = null;
            // Marks that this call opened the connection, so the finally block closes it only in
            // that case.
            bool con_state = false;
            try
            {
                if (Repository.Connection.State == System.Data.ConnectionState.Closed)
                {
                    con_state = true;
                    Repository.Connection.Open();
                }

                myAggregates = new ASHistoryAggregate(Repository.LoadByQuery(qry, trans));
            }
            catch (Exception ex)
            { log.Error(@"Error loading ASHistory by query", ex); 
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
    }
}
