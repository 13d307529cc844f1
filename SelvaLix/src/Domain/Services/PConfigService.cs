/*
 * Gives data access to PConfig records over one database connection. MyAggregates loads every
 * record once through the inherited LoadAll and caches the result. LoadByQuery runs
 * caller-supplied SQL, opening the connection only if it was closed and closing it again only in
 * that case. Errors in LoadByQuery are logged and give null.
 */
using System;

using PelteLin;
using PelteLin.NET.Dapper.Domain.Services;

using SelvaLix.Domain.Entities;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;

using System.Data;
using MySql.Data.MySqlClient;
using PelteLinMySQL.NET;

namespace SelvaLix.Domain.Services
{
    public class PConfigService : EntityService<PConfigRepository, PConfig>
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(
                               System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// MyAggregates fills it from LoadAll in the base class on first read.
        /// </summary>
        private PConfigAggregate _myAggregates;

        public PConfigService(IDbConnection con)
            : base(new PConfigRepository(con))
        {
            // Left null so the first read of MyAggregates performs the load.
            _myAggregates = null;
        }


        public PConfigAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {
                    // Cached for the life of the instance; if LoadAll throws, the field stays null
                    // and the next read retries.
                    _myAggregates = new PConfigAggregate(LoadAll());
                }
                return _myAggregates;
            }
        }

        public PConfigAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            PConfigAggregate retv = null;

            // Lets the finally block close only a connection this call opened.
            bool weOpenedConnection = false;

            try
            {
                if (this.Repository.Connection.State == ConnectionState.Closed)
                {
                    weOpenedConnection = true;
                    this.Repository.Connection.Open();
                }

                retv = new PConfigAggregate(this.Repository.LoadByQuery(qry, trans));

            }
            catch (Exception e)
            {
                log.Error("Error loading PConfig by query", e);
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


    }   // end class PConfigService
}   // end namespace SelvaLix.Domain.Services
