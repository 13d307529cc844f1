using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores ASUser rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class ASUserRepository : Repository
    {
        public ASUserRepository(IDbConnection con) : base(con)
        {
        }

        public ASUserAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new ASUserAggregate(LoadByQuery<ASUser>(query, trans));
        }
    }
}
