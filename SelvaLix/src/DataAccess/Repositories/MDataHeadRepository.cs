using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores MDataHead rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class MDataHeadRepository : Repository
    {
        public MDataHeadRepository(IDbConnection con) : base(con)
        {
        }

        public MDataHeadAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new MDataHeadAggregate(LoadByQuery<MDataHead>(query, trans));
        }
    }
}
