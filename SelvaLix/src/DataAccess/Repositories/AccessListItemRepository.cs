using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores AccessListItem rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class AccessListItemRepository : Repository
    {
        public AccessListItemRepository(IDbConnection con) : base(con)
        {
        }

        public AccessListItemAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new AccessListItemAggregate(LoadByQuery<AccessListItem>(query, trans));
        }
    }
}
