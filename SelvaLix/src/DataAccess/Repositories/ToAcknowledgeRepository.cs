using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores ToAcknowledge rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class ToAcknowledgeRepository : Repository
    {
        public ToAcknowledgeRepository(IDbConnection con) : base(con)
        {
        }

        public ToAcknowledgeAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new ToAcknowledgeAggregate(LoadByQuery<ToAcknowledge>(query, trans));
        }
    }
}
