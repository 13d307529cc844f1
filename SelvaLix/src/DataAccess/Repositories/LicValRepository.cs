using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores LicVal rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class LicValRepository : Repository
    {
        public LicValRepository(IDbConnection con) : base(con)
        {
        }

        public LicValAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new LicValAggregate(LoadByQuery<LicVal>(query, trans));
        }
    }
}
