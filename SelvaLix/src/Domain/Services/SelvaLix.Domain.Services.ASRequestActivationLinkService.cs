/*
 * Puts ASRequestActivationLink records behind an entity service over a caller-supplied
 * IDbConnection. LoadByQuery runs raw SQL through the repository, optionally inside the caller's
 * transaction, and returns the rows as an ASRequestActivationLinkAggregate. The connection is
 * opened only if it was closed and is then closed again in finally. Failures are logged and give
 * null.
 */
using System;
using System.Reflection;
using System.Data;
using log4net;

using Dapper;

using PelteLin.NET.Dapper.DataAccess.Repositories;
using PelteLin.NET.Dapper.Domain.Entities;
using PelteLin.NET.Dapper.Domain.Aggregates;
using PelteLin.NET.Dapper.Domain.Services;

using SelvaLix.DataAccess;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Aggregates;

namespace SelvaLix.Domain.Services
{
    public class ASRequestActivationLinkService : EntityService<ASRequestActivationLinkRepository, ASRequestActivationLink>
    {
        private ASRequestActivationLinkAggregate _myAggregates;

        public ASRequestActivationLinkService(IDbConnection con) 
            : base(new ASRequestActivationLinkRepository(con))
        {
            _myAggregates = null;
        }

        /// <summary>
        /// Calls the base LoadAll while the backing field is null, then returns the field.
        /// </summary>
        public ASRequestActivationLinkAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {
                    this.LoadAll();
                }
                return _myAggregates;
            }
        }

        public ASRequestActivationLinkAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            ASRequestActivationLinkAggregate res = null;
            bool wasClosed = false;

            try
            {
                // wasClosed records whether this call opened the connection. An already-open
                // connection, for example one carrying a transaction, is not closed here.
                if (Repository.Connection.State == ConnectionState.Closed)
                {
                    wasClosed = true;
                    Repository.Connection.Open();
                }

                res = new ASRequestActivationLinkAggregate(Repository.LoadByQuery(qry, trans));
            }
            catch (Exception ex)
            {
                log.Error("Error loading ASRequestActivationLink by query", ex);
            }
            finally
            {
                if (wasClosed)
                    Repository.Connection.Close();
            }

            return res;
        }




        /// <summary>
        /// A per-class static logger, named after the declaring type found by reflection.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    }
}
