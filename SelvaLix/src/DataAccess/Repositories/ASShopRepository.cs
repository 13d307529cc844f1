using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores ASShop rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class ASShopRepository : Repository
    {
        public ASShopRepository(IDbConnection con) : base(con)
        {
        }

        public ASShopAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new ASShopAggregate(LoadByQuery<ASShop>(query, trans));
        }
    }
}
