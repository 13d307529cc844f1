using System.Data;
using Dapper;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores ASRequest rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class ASRequestRepository : Repository
    {
        public ASRequestRepository(IDbConnection con) : base(con)
        {
        }

        public ASRequestAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new ASRequestAggregate(LoadByQuery<ASRequest>(query, trans));
        }

        public ASRequestAggregate LoadByQuery(string query, DynamicParameters param)
        {
            return new ASRequestAggregate(LoadByQuery<ASRequest>(query, null, param));
        }
    }
}
