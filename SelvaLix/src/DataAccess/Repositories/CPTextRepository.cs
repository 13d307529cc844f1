using System.Data;
using Dapper;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores CPText rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class CPTextRepository : Repository
    {
        public CPTextRepository(IDbConnection con) : base(con)
        {
        }

        public CPTextAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new CPTextAggregate(LoadByQuery<CPText>(query, trans));
        }

        public CPTextAggregate LoadByQuery(string query, DynamicParameters param)
        {
            return new CPTextAggregate(LoadByQuery<CPText>(query, null, param));
        }
    }
}
