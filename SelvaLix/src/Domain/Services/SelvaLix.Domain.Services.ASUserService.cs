/*
 * Puts ASUser records behind an entity service bound to a caller-supplied IDbConnection.
 * LoadByQuery runs raw SQL, optionally inside the caller's transaction, and wraps the rows in an
 * ASUserAggregate. It opens the connection only when it is closed and closes it in finally. Errors
 * are logged and return null.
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
    public class ASUserService : EntityService<ASUserRepository, ASUser>
    {
        private ASUserAggregate _myAggregates;

        public ASUserService(IDbConnection con) 
            : base(new ASUserRepository(con))
        {
            _myAggregates = null;
        }

        /// <summary>
        /// Calls the base LoadAll while the field is null, then returns the field.
        /// </summary>
        public ASUserAggregate MyAggregates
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

        public ASUserAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            ASUserAggregate res = null;
            bool wasClosed = false;

            try
            {
                // Opens only a closed connection, and the flag limits the close in finally to that
                // case.
                if (Repository.Connection.State == ConnectionState.Closed)
                {
                    wasClosed = true;
                    Repository.Connection.Open();
                }

                res = new ASUserAggregate(Repository.LoadByQuery(qry, trans));
            }
            catch (Exception ex)
            {
                log.Error("Error loading ASUser by query", ex);
            }
            finally
            {
                if (wasClosed)
                    Repository.Connection.Close();
            }

            return res;
        }




        /// <summary>
        /// A static logger per class, named from the declaring type found by reflection.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    }
}
