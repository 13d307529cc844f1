/*
 * Service over AccessListRepository with the same pattern as the other entity services. The
 * constructor passes the connection to a new repository, MyAggregates caches the result of
 * LoadAll, and LoadByQuery runs a query string as given. LoadByQuery opens a closed connection for
 * the duration of the call and closes it in finally, leaving an already open one alone. Exceptions
 * are logged and yield null.
 */
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Extensions;
using log4net;
using System;
using System.Reflection;

using System.Data;
using PelteLin.NET.Dapper.Domain.Services;
using System.Data.Common;

using System.ComponentModel.DataAnnotations;

namespace SelvaLix.Domain.Services
{
    public class AccessListService :
        EntityService<AccessListRepository, AccessList>
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Filled lazily by MyAggregates and never reset in this class.
        /// </summary>
        private AccessListAggregate _myAggregates;

        public AccessListService(IDbConnection con)
            : base(new AccessListRepository(con))
        {
            _myAggregates = null;
        }

        /// <summary>
        /// Calls LoadAll when nothing is cached and keeps the result in _myAggregates.
        /// </summary>
        public AccessListAggregate MyAggregates
        {
            get
            {
                //add load, if needed
                if (_myAggregates == null)
                    _myAggregates = new AccessListAggregate(base.LoadAll());
                return _myAggregates;
            }
        }

        public AccessListAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            AccessListAggregate aggregates = null;
            bool Closed = false;
            try
            {
                // Only a Closed state is opened here; the flag makes finally undo exactly that.
                if (Repository.Connection.State == ConnectionState.Closed)
                {
                    Closed = true;
                    Repository.Connection.Open();
                }
                aggregates = new AccessListAggregate(Repository.LoadByQuery(qry,trans));
            }
            catch (Exception ex)
            {
                log.Error("Error loading AccessList by query", ex);
            }
            finally
            {
                if (Closed)
                    Repository.Connection.Close();
            }
            return aggregates;
        }
    }
}
