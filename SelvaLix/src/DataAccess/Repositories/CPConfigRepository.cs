using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores CPConfig rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class CPConfigRepository : Repository
    {
        public CPConfigRepository(IDbConnection con) : base(con)
        {
        }

        public CPConfigAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new CPConfigAggregate(LoadByQuery<CPConfig>(query, trans));
        }
    }
}
