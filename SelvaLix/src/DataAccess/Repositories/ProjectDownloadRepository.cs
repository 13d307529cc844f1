using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores ProjectDownload rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class ProjectDownloadRepository : Repository
    {
        public ProjectDownloadRepository(IDbConnection con) : base(con)
        {
        }

        public ProjectDownloadAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new ProjectDownloadAggregate(LoadByQuery<ProjectDownload>(query, trans));
        }
    }
}
