using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores ASProjectUser rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class ASProjectUserRepository : Repository
    {
        public ASProjectUserRepository(IDbConnection con) : base(con)
        {
        }

        public ASProjectUserAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new ASProjectUserAggregate(LoadByQuery<ASProjectUser>(query, trans));
        }
    }
}
