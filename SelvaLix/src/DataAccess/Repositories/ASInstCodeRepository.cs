using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores ASInstCode rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class ASInstCodeRepository : Repository
    {
        public ASInstCodeRepository(IDbConnection con) : base(con)
        {
        }

        public ASInstCodeAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new ASInstCodeAggregate(LoadByQuery<ASInstCode>(query, trans));
        }
    }
}
