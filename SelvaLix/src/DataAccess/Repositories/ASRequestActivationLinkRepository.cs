using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores ASRequestActivationLink rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class ASRequestActivationLinkRepository : Repository
    {
        public ASRequestActivationLinkRepository(IDbConnection con) : base(con)
        {
        }

        public ASRequestActivationLinkAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new ASRequestActivationLinkAggregate(LoadByQuery<ASRequestActivationLink>(query, trans));
        }
    }
}
