using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores PConfig rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class PConfigRepository : Repository
    {
        public PConfigRepository(IDbConnection con) : base(con)
        {
        }

        public PConfigAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new PConfigAggregate(LoadByQuery<PConfig>(query, trans));
        }
    }
}
