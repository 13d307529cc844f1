using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores ASCustomerInfo rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class ASCustomerInfoRepository : Repository
    {
        public ASCustomerInfoRepository(IDbConnection con) : base(con)
        {
        }

        public ASCustomerInfoAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new ASCustomerInfoAggregate(LoadByQuery<ASCustomerInfo>(query, trans));
        }
    }
}
