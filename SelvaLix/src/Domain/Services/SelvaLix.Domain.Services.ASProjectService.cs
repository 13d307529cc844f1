/*
 * Reads and saves project records through an entity service built on a repository over an
 * IDbConnection. LoadByQuery runs raw SQL on the service's connection. It opens that connection
 * only if it finds it closed, and closes it again afterwards. The static helpers each open their
 * own MySqlConnection from a connection string and run a short-lived service on it. Errors are
 * logged and come back as a null aggregate or false instead of being thrown.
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
    public class ASProjectService : EntityService<ASProjectRepository, ASProject>
    {
        private ASProjectAggregate _myAggregates;

        public ASProjectService(IDbConnection con) 
            : base(new ASProjectRepository(con))
        {
            _myAggregates = null;
        }

        /// <summary>
        /// While the backing field is null, this calls the base LoadAll first and then returns
        /// whatever the field holds.
        /// </summary>
        public ASProjectAggregate MyAggregates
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

        /// <summary>
        /// The optional transaction goes straight to the repository. Returns null when anything
        /// throws, because the exception is logged here and not rethrown.
        /// </summary>
        public ASProjectAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            ASProjectAggregate res = null;
            bool wasClosed = false;

            try
            {
                // wasClosed makes the finally block close only a connection this method opened. A
                // connection the caller already opened is left open for its owner.
                if (Repository.Connection.State == ConnectionState.Closed)
                {
                    wasClosed = true;
                    Repository.Connection.Open();
                }

                res = new ASProjectAggregate(Repository.LoadByQuery(qry, trans));
            }
            catch (Exception ex)
            {
                log.Error("Error loading ASProject by query", ex);
            }
            finally
            {
                if (wasClosed)
                    Repository.Connection.Close();
            }

            return res;
        }




        /// <summary>
        /// A single static logger for the class, named after the declaring type found by
        /// reflection.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// The connection is opened before the service is built, so LoadByQuery sees it open and
        /// leaves it alone. The using block then disposes it. Returns null if opening or loading
        /// fails.
        /// </summary>
        public static ASProjectAggregate getByQuery(string connectionString, string qry)
        {
            ASProjectAggregate lst = null;
            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();
                    ASProjectService serv = new ASProjectService(con);
                    lst = serv.LoadByQuery(qry);
                }
            }
            catch (Exception e)
            {
                log.Error($"Error getting Project by query", e);
            }
            return lst;
        }

        public static ASProjectAggregate getAllProjects(string connectionString)
        {
            ASProjectAggregate lst;
            lst = getByQuery(connectionString, "SELECT * FROM tblProject;");
            return lst;
        }



        public static ASProjectAggregate getByProjectId(string connectionString, int idProject)
        {
            ASProjectAggregate lst;
            // The id is an int and is interpolated into the text, so idProject 42 gives "SELECT *
            // FROM tblProject WHERE idProject = 42;".
            lst = getByQuery(connectionString, $"SELECT * FROM tblProject WHERE idProject = {idProject};");
            return lst;
        }


        /// <summary>
        /// Returns the base Save result, or false when the connection or the save throws.
        /// </summary>
        public static bool save(string connectionString, ASProject obj)
        {
            bool b = false;
            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();
                    ASProjectService serv = new ASProjectService(con);
                    b = serv.Save(obj);
                }
            }
            catch (Exception e)
            {
                log.Error($"Error saving Project", e);
            }
            return b;
        }
    }
}
