/*
 * Wraps a repository for ASActivationSlot rows in the generic entity service and adds a loader
 * that turns any SQL query result into an ASActivationSlotAggregate. The service is bound to the
 * connection given to the constructor. LoadByQuery opens that connection only when it is closed
 * and closes it again afterwards, so a caller that already holds it open keeps it open.
 */
using PelteLin.NET.Dapper.Domain.Services;
using SelvaLix.Domain.Entities;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using System;

namespace SelvaLix.Domain.Services
{
    public class ASActivationSlotService : EntityService<ASActivationSlotRepository, ASActivationSlot>
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private ASActivationSlotAggregate _myAggregates;

        public ASActivationSlotService(System.Data.IDbConnection con) : base(new ASActivationSlotRepository(con))
        {
            //default value of the aggregate should be null so that it is not loaded directly
            _myAggregates = null;
        }

        /// <summary>
        /// When the field is null the getter calls LoadAll, then returns the field.
        /// </summary>
        public ASActivationSlotAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {LoadAll(); }

                return _myAggregates;
            }
        }

        /// <summary>
        /// Errors while opening or querying are logged and swallowed. A null result therefore means
        /// the load failed, not that nothing matched. The optional transaction goes straight to the
        /// repository.
        /// </summary>
        public ASActivationSlotAggregate LoadByQuery(string qry, System.Data.IDbTransaction trans = null)
        {
            ASActivationSlotAggregate myAggregates = null;
            // Set only when this call opened the connection, so the finally block never closes a
            // connection the caller opened.
            bool con_state = false;
            try
            {
                if (Repository.Connection.State == System.Data.ConnectionState.Closed)
                {
                    con_state = true;
                    Repository.Connection.Open();
                }

                myAggregates = new ASActivationSlotAggregate(Repository.LoadByQuery(qry, trans));
            }
            catch (Exception ex)
            { log.Error(@"Error loading ASActivationSlot by query", ex); 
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
