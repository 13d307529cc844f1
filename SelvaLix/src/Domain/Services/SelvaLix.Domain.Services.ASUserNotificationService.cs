/*
 * Reads and saves ASUserNotification records. Instance members use the IDbConnection given to the
 * constructor. LoadByQuery opens it only if it is closed, closes it again afterwards, and returns
 * rows as an ASUserNotificationAggregate. The static getByQuery and save each open a fresh
 * MySqlConnection from a connection string, run a temporary service on it, and dispose the
 * connection at the end of the using block. Every path logs its exceptions and reports failure as
 * null or false.
 */
using System;
using System.Reflection;
using System.Data;

using log4net;

using MySql.Data.MySqlClient;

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
    public class ASUserNotificationService : EntityService<ASUserNotificationRepository, ASUserNotification>
    {
        private ASUserNotificationAggregate _myAggregates;

        public ASUserNotificationService(IDbConnection con) 
            : base(new ASUserNotificationRepository(con))
        {
            _myAggregates = null;
        }

        /// <summary>
        /// While the field is null, this calls the base LoadAll before returning the field.
        /// </summary>
        public ASUserNotificationAggregate MyAggregates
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

        public ASUserNotificationAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            ASUserNotificationAggregate res = null;
            bool wasClosed = false;

            try
            {
                // wasClosed is set only when this call opens the connection, so finally never
                // closes one the caller opened.
                if (Repository.Connection.State == ConnectionState.Closed)
                {
                    wasClosed = true;
                    Repository.Connection.Open();
                }

                res = new ASUserNotificationAggregate(Repository.LoadByQuery(qry, trans));
            }
            catch (Exception ex)
            {
                log.Error("Error loading ASUserNotification by query", ex);
            }
            finally
            {
                if (wasClosed)
                    Repository.Connection.Close();
            }

            return res;
        }




        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Because the connection is opened first, LoadByQuery leaves it open and the using block
        /// disposes it. A failure while opening is caught here and gives null.
        /// </summary>
        public static ASUserNotificationAggregate getByQuery(string connectionString, string qry)
        {
            ASUserNotificationAggregate lst = null;
            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();
                    ASUserNotificationService serv = new ASUserNotificationService(con);
                    lst = serv.LoadByQuery(qry);
                }
            }
            catch (Exception e)
            {
                log.Error($"Error getting ASUserNotification by query", e);
            }
            return lst;
        }

        /// <summary>
        /// Returns the base Save result, or false if opening the connection or saving throws.
        /// </summary>
        public static bool save(string connectionString, ASUserNotification obj)
        {
            bool b = false;
            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();
                    ASUserNotificationService serv = new ASUserNotificationService(con);
                    b = serv.Save(obj);
                }
            }
            catch (Exception e)
            {
                log.Error($"Error saving ASUserNotification", e);
            }
            return b;
        }

    }
}
