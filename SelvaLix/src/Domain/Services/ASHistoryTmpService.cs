/*
 * Service for ASHistoryTmp entities over the connection passed to its constructor. Its query
 * loader wraps repository results in an ASHistoryTmpAggregate, opening the connection just for the
 * call when it is closed.
 */
using PelteLin.NET.Dapper.Domain.Services;
using SelvaLix.Domain.Entities;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using System;

namespace SelvaLix.Domain.Services
{
    public class ASHistoryTmpService : EntityService<ASHistoryTmpRepository, ASHistoryTmp>
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private ASHistoryTmpAggregate _myAggregates;

        public ASHistoryTmpService(System.Data.IDbConnection con) : base(new ASHistoryTmpRepository(con))
        {
            //default value of the aggregate should be null so that it is not loaded directly
            _myAggregates = null;
        }

        /// <summary>
        /// While the field is null, each get calls LoadAll first and then returns the field.
        /// </summary>
        public ASHistoryTmpAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {LoadAll(); }

                return _myAggregates;
            }
        }

        /// <summary>
        /// Failures are logged and swallowed, so a null return is the only sign that the query or
        /// the open failed.
        /// </summary>
        public ASHistoryTmpAggregate LoadByQuery(string qry, System.Data.IDbTransaction trans = null)
        {
            ASHistoryTmpAggregate myAggregates = null;
            // Lets the finally block close the connection only when this method was the one that
            // opened it.
            bool con_state = false;
            try
            {
                if (Repository.Connection.State == System.Data.ConnectionState.Closed)
                {
                    con_state = true;
                    Repository.Connection.Open();
                }

                myAggregates = new ASHistoryTmpAggregate(Repository.LoadByQuery(qry, trans));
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
