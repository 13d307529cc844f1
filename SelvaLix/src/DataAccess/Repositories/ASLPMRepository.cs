using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores ASLPM rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class ASLPMRepository : Repository
    {
        public ASLPMRepository(IDbConnection con) : base(con)
        {
        }

        public ASLPMAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new ASLPMAggregate(LoadByQuery<ASLPM>(query, trans));
        }
    }
}
