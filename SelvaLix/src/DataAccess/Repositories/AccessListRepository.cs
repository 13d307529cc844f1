using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores AccessList rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class AccessListRepository : Repository
    {
        public AccessListRepository(IDbConnection con) : base(con)
        {
        }

        public AccessListAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new AccessListAggregate(LoadByQuery<AccessList>(query, trans));
        }
    }
}
