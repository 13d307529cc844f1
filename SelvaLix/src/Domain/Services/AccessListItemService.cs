/*
 * Service over AccessListItemRepository. The constructor hands a connection to a new repository,
 * MyAggregates loads and caches all rows on first use, and LoadByQuery wraps the rows of a
 * caller-supplied query in an AccessListItemAggregate. LoadByQuery opens the connection only when
 * it is closed and closes it again afterwards, so a connection the caller opened stays open.
 * Failures are logged and give null.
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
    public class AccessListItemService :
        EntityService<AccessListItemRepository, AccessListItem>
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set by MyAggregates on first access; nothing here clears it, so later changes are not
        /// reloaded.
        /// </summary>
        private AccessListItemAggregate _myAggregates;

        public AccessListItemService(IDbConnection con)
            : base(new AccessListItemRepository(con))
        {
            _myAggregates = null;
        }

        /// <summary>
        /// Calls LoadAll when nothing is cached and keeps the result in _myAggregates.
        /// </summary>
        public AccessListItemAggregate MyAggregates
        {
            get
            {
                //add load, if needed
                if (_myAggregates == null)
                    _myAggregates = new AccessListItemAggregate(base.LoadAll());
                return _myAggregates;
            }
        }

        public AccessListItemAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            AccessListItemAggregate aggregates = null;
            bool Closed = false;
            try
            {
                // Closed tells finally to close only a connection this call opened; trans lets the
                // query join the caller's transaction.
                if (Repository.Connection.State == ConnectionState.Closed)
                {
                    Closed = true;
                    Repository.Connection.Open();
                }
                aggregates = new AccessListItemAggregate(Repository.LoadByQuery(qry,trans));
            }
            catch (Exception ex)
            {
                log.Error("Error loading AccessListItem by query", ex);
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
