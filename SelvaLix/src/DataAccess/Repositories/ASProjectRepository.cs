using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores ASProject rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class ASProjectRepository : Repository
    {
        public ASProjectRepository(IDbConnection con) : base(con)
        {
        }

        public ASProjectAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new ASProjectAggregate(LoadByQuery<ASProject>(query, trans));
        }
    }
}
