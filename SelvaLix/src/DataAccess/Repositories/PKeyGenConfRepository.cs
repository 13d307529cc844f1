using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores PKeyGenConf rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class PKeyGenConfRepository : Repository
    {
        public PKeyGenConfRepository(IDbConnection con) : base(con)
        {
        }

        public PKeyGenConfAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new PKeyGenConfAggregate(LoadByQuery<PKeyGenConf>(query, trans));
        }
    }
}
