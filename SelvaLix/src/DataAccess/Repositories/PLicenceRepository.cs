using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores PLicence rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class PLicenceRepository : Repository
    {
        public PLicenceRepository(IDbConnection con) : base(con)
        {
        }

        public PLicenceAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new PLicenceAggregate(LoadByQuery<PLicence>(query, trans));
        }
    }
}
