using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores DpLicVal rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class DpLicValRepository : Repository
    {
        public DpLicValRepository(IDbConnection con) : base(con)
        {
        }

        public DpLicValAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new DpLicValAggregate(LoadByQuery<DpLicVal>(query, trans));
        }
    }
}
