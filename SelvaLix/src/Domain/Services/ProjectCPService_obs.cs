/*
 * Gives data access to rows of tblProjectCP. An instance wraps a repository on one connection, and
 * MyAggregates loads the whole table with a SELECT through LoadByQuery instead of the inherited
 * LoadAll. The static helpers open their own connection per call: getByQuery runs any SQL text,
 * getForProject limits it to one project id, and save stores a record. Failures are logged and
 * show up as null or false.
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
    public class ProjectCPService_obs : EntityService<ProjectCPRepository_obs, ProjectCP_obs>
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(
                               System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Loaded from tblProjectCP on the first read of MyAggregates.
        /// </summary>
        private ProjectCPAggregate_obs _myAggregates;

        public ProjectCPService_obs(IDbConnection con)
            : base(new ProjectCPRepository_obs(con))
        {
            // Left null so the first read of MyAggregates runs the load.
            _myAggregates = null;
        }


        public ProjectCPAggregate_obs MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {
                    // LoadByQuery logs and returns null on failure, so a failed load is not cached
                    // and the next read runs the query again.
                    _myAggregates = LoadByQuery("SELECT * FROM tblProjectCP");
                }
                return _myAggregates;
            }
        }

        public ProjectCPAggregate_obs LoadByQuery(string qry, IDbTransaction trans = null)
        {
            ProjectCPAggregate_obs retv = null;

            // Lets the finally block close only a connection this call opened.
            bool weOpenedConnection = false;

            try
            {
                if (this.Repository.Connection.State == ConnectionState.Closed)
                {
                    weOpenedConnection = true;
                    this.Repository.Connection.Open();
                }

                retv = new ProjectCPAggregate_obs(this.Repository.LoadByQuery(qry, trans));

            }
            catch (Exception e)
            {
                log.Error("Error loading ProjectCP by query", e);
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



        /// <summary>
        /// The connection is already open when LoadByQuery runs, so it is left open and disposed by
        /// the using block; returns null on any failure.
        /// </summary>
        public static ProjectCPAggregate_obs getByQuery(string connectionString, string qry)
        {
            ProjectCPAggregate_obs retv = null;
            try
            {
                // open connection
                using (MySqlConnection connection = new MySqlConnection(connectionString))
                {
                    connection.Open();
                    ProjectCPService_obs service = new ProjectCPService_obs(connection);
                    retv = service.LoadByQuery(qry);
                }   // end using (connection try) open connection
            }   // end try
            catch (Exception e)
            {
                log.Error(string.Format("Error getting ProjectCP by query"), e);
            }   //end catch
            return retv;
        }   // end getByQuery

        /// <summary>
        /// Example: idproject 42 gives SELECT * FROM tblProjectCP WHERE idxProject = 42, and the
        /// result is whatever getByQuery returns, null on failure.
        /// </summary>
        public static ProjectCPAggregate_obs getForProject(string connectionString, int idproject)
        {
            return getByQuery(connectionString, string.Format("SELECT * FROM tblProjectCP WHERE idxProject = {0}", idproject));
        }

        /// <summary>
        /// Returns the inherited Save result, or false when opening the connection or saving
        /// throws.
        /// </summary>
        public static bool save(string connectionString, ProjectCP_obs obj)
        {
            bool result = false;
            try
            {
                // open connection
                using (MySqlConnection connection = new MySqlConnection(connectionString))
                {
                    connection.Open();
                    ProjectCPService_obs service = new ProjectCPService_obs(connection);
                    result = service.Save(obj);
                }   // end using (connection try) open connection
            }   // end try
            catch (Exception e)
            {
                log.Error(string.Format("Error saving ProjectCP"), e);
            }   //end catch
            return result;
        }   // end save


    }   // end class ProjectCPService_obs
}   // end namespace SelvaLix.Domain.Services
