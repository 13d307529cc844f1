using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores ASAnswer rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class ASAnswerRepository : Repository
    {
        public ASAnswerRepository(IDbConnection con) : base(con)
        {
        }

        public ASAnswerAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new ASAnswerAggregate(LoadByQuery<ASAnswer>(query, trans));
        }
    }
}
