/*
 * Service for the ASCustomerInfoWASActivation link entities, bound to the connection passed to the
 * constructor. It adds a query loader that wraps the repository result in an
 * ASCustomerInfoWASActivationAggregate. The loader opens the connection temporarily when it is
 * closed and leaves an already open connection as it found it.
 */
using PelteLin.NET.Dapper.Domain.Services;
using SelvaLix.Domain.Entities;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using System;

namespace SelvaLix.Domain.Services
{
    public class ASCustomerInfoWASActivationService : EntityService<ASCustomerInfoWASActivationRepository, ASCustomerInfoWASActivation>
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private ASCustomerInfoWASActivationAggregate _myAggregates;

        public ASCustomerInfoWASActivationService(System.Data.IDbConnection con) : base(new ASCustomerInfoWASActivationRepository(con))
        {
            //default value of the aggregate should be null so that it is not loaded directly
            _myAggregates = null;
        }

        /// <summary>
        /// Calls LoadAll while the field is null, then hands back the field.
        /// </summary>
        public ASCustomerInfoWASActivationAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {LoadAll(); }

                return _myAggregates;
            }
        }

        /// <summary>
        /// Any exception from opening or querying is logged and null is returned, so callers must
        /// check for null. The transaction, if given, is passed through unchanged.
        /// </summary>
        public ASCustomerInfoWASActivationAggregate LoadByQuery(string qry, System.Data.IDbTransaction trans = null)
        {
            ASCustomerInfoWASActivationAggregate myAggregates = null;
            // True only when this call opened the connection. The finally block uses it so that a
            // caller's open connection is not closed under it.
            bool con_state = false;
            try
            {
                if (Repository.Connection.State == System.Data.ConnectionState.Closed)
                {
                    con_state = true;
                    Repository.Connection.Open();
                }

                myAggregates = new ASCustomerInfoWASActivationAggregate(Repository.LoadByQuery(qry, trans));
            }
            catch (Exception ex)
            { log.Error(@"Error loading ASCustomerInfoWASActivation by query", ex); 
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
