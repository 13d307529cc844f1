using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores MData rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class MDataRepository : Repository
    {
        public MDataRepository(IDbConnection con) : base(con)
        {
        }

        public MDataAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new MDataAggregate(LoadByQuery<MData>(query, trans));
        }
    }
}
