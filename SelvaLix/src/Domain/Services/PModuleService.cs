/*
 * Gives data access to PModule records over one database connection. MyAggregates loads all
 * records once through the inherited LoadAll and caches them. LoadByQuery runs caller-supplied
 * SQL, opening the connection only when it was closed and closing it again only then; errors are
 * logged and return null.
 */
using System;
using System.Data;

using PelteLin;

using PelteLinMySQL.NET;
using PelteLin.NET.Dapper.Domain.Services;

using SelvaLix.Domain.Entities;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;

using MySql.Data.MySqlClient;

namespace SelvaLix.Domain.Services
{
    public class PModuleService : EntityService<PModuleRepository, PModule>
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(
                               System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Filled by MyAggregates from the result of LoadAll on first access.
        /// </summary>
        private PModuleAggregate _myAggregates;

        public PModuleService(IDbConnection con)
            : base(new PModuleRepository(con))
        {
            // Left null so the first read of MyAggregates does the load.
            _myAggregates = null;
        }


        public PModuleAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {
                    // Cached for the life of the instance; if LoadAll throws, the field stays null
                    // and the next read retries.
                    _myAggregates = new PModuleAggregate(LoadAll());
                }
                return _myAggregates;
            }
        }

        public PModuleAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            PModuleAggregate retv = null;

            // Lets the finally block close only a connection this call opened itself.
            bool weOpenedConnection = false;

            try
            {
                if (this.Repository.Connection.State == ConnectionState.Closed)
                {
                    weOpenedConnection = true;
                    this.Repository.Connection.Open();
                }

                retv = new PModuleAggregate(this.Repository.LoadByQuery(qry, trans));

            }
            catch (Exception e)
            {
                log.Error("Error loading PModule by query", e);
            }
            finally
            {
                if (weOpenedConnection)
                {
                    this.Repository.Connection.Close();
                }
            }
            return retv;
        }
    }   // end class PModuleService
}   // end namespace SelvaLix.Domain.Services
