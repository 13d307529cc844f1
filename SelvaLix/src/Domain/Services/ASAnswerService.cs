/*
 * Service for ASAnswer entities, bound to the connection handed to its constructor. Besides what
 * the base service offers, it runs a caller-supplied query through the repository and wraps the
 * rows in an ASAnswerAggregate. It opens the connection just for that call when it finds it
 * closed.
 */
using PelteLin.NET.Dapper.Domain.Services;
using SelvaLix.Domain.Entities;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using System;

namespace SelvaLix.Domain.Services
{
    public class ASAnswerService : EntityService<ASAnswerRepository, ASAnswer>
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private ASAnswerAggregate _myAggregates;

        public ASAnswerService(System.Data.IDbConnection con) : base(new ASAnswerRepository(con))
        {
            //default value of the aggregate should be null so that it is not loaded directly
            _myAggregates = null;
        }

        /// <summary>
        /// LoadAll runs only while the field is still null. The getter returns the field as it
        /// stands afterwards.
        /// </summary>
        public ASAnswerAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {LoadAll(); }

                return _myAggregates;
            }
        }

        /// <summary>
        /// Returns null when opening the connection or running the query throws. The exception is
        /// logged, not passed on.
        /// </summary>
        public ASAnswerAggregate LoadByQuery(string qry, System.Data.IDbTransaction trans = null)
        {
            ASAnswerAggregate myAggregates = null;
            // Remembers whether this call opened the connection, so only a connection opened here
            // is closed again in the finally block.
            bool con_state = false;
            try
            {
                if (Repository.Connection.State == System.Data.ConnectionState.Closed)
                {
                    con_state = true;
                    Repository.Connection.Open();
                }

                myAggregates = new ASAnswerAggregate(Repository.LoadByQuery(qry, trans));
            }
            catch (Exception ex)
            { log.Error(@"Error loading ASAnswer by query", ex); 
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
