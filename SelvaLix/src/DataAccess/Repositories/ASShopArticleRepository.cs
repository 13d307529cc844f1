using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores ASShopArticle rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class ASShopArticleRepository : Repository
    {
        public ASShopArticleRepository(IDbConnection con) : base(con)
        {
        }

        public ASShopArticleAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new ASShopArticleAggregate(LoadByQuery<ASShopArticle>(query, trans));
        }
    }
}
