using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores ASHistory rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class ASHistoryRepository : Repository
    {
        public ASHistoryRepository(IDbConnection con) : base(con)
        {
        }

        public ASHistoryAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new ASHistoryAggregate(LoadByQuery<ASHistory>(query, trans));
        }
    }
}
