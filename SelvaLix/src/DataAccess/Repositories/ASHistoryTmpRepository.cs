using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores ASHistoryTmp rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class ASHistoryTmpRepository : Repository
    {
        public ASHistoryTmpRepository(IDbConnection con) : base(con)
        {
        }

        public ASHistoryTmpAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new ASHistoryTmpAggregate(LoadByQuery<ASHistoryTmp>(query, trans));
        }
    }
}
