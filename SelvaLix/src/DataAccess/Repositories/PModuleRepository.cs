using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores PModule rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class PModuleRepository : Repository
    {
        public PModuleRepository(IDbConnection con) : base(con)
        {
        }

        public PModuleAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new PModuleAggregate(LoadByQuery<PModule>(query, trans));
        }
    }
}
