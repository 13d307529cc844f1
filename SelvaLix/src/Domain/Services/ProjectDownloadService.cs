/*
 * Static helpers that each create their own MySqlConnection from a connection string, hand it to a
 * fresh service instance for a single load, save or delete, and dispose of it afterwards. Loads
 * wrap the query result in a ProjectDownloadAggregate, or return null if anything throws. Save and
 * delete return the base result, or false after logging the exception.
 */
using System;
using System.Data;
using System.Reflection;
using Dapper;
using log4net;
using MySql.Data.MySqlClient;
using PelteLin.NET.Dapper.Domain.Services;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Services
{
    /// <summary>
    /// The download links of the projects (tblProjectDownload). Each call uses its own connection
    /// and logs errors instead of throwing.
    /// </summary>
    public class ProjectDownloadService : EntityService<ProjectDownloadRepository, ProjectDownload>
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ProjectDownloadService(IDbConnection con) : base(new ProjectDownloadRepository(con))
        {
        }

        /// <summary>
        /// Null when the query fails.
        /// </summary>
        public static ProjectDownloadAggregate getByQuery(string connectionString, string qry)
        {
            // The query text runs as given with no parameters, so it must be complete SQL whose
            // rows map onto ProjectDownload.
            return load(connectionString, qry, null);
        }

        public static ProjectDownloadAggregate getForProject(string connectionString, int idxProject)
        {
            // The project id is bound as a parameter instead of being placed in the SQL text.
            DynamicParameters dp = new DynamicParameters();
            dp.Add("@idxProject", idxProject);
            return load(connectionString, "SELECT * FROM tblProjectDownload WHERE idxProject = @idxProject", dp);
        }

        public static bool save(string connectionString, ProjectDownload obj)
        {
            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    // Every save uses a new connection, so separate saves never share a
                    // transaction.
                    return new ProjectDownloadService(conn).Save(obj);
                }
            }
            catch (Exception ex)
            {
                log.Error("Error saving ProjectDownload", ex);
                return false;
            }
        }

        public static bool delete(string connectionString, ProjectDownload obj)
        {
            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    // Delete uses its own connection in the same way; any exception it raises is
                    // logged and reported as false.
                    return new ProjectDownloadService(conn).Delete(obj);
                }
            }
            catch (Exception ex)
            {
                log.Error("Error deleting ProjectDownload", ex);
                return false;
            }
        }

        private static ProjectDownloadAggregate load(string connectionString, string qry, DynamicParameters dp)
        {
            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    // No transaction is passed. The connection is handed over exactly as it was
                    // constructed, with no explicit Open call.
                    return new ProjectDownloadAggregate(new ProjectDownloadService(conn).LoadByQuery(qry, null, dp));
                }
            }
            catch (Exception ex)
            {
                log.Error("Error getting ProjectDownloads by query", ex);
                return null;
            }
        }
    }
}
