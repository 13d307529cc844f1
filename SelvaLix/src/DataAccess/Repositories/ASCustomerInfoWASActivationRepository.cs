using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores ASCustomerInfoWASActivation rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class ASCustomerInfoWASActivationRepository : Repository
    {
        public ASCustomerInfoWASActivationRepository(IDbConnection con) : base(con)
        {
        }

        public ASCustomerInfoWASActivationAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new ASCustomerInfoWASActivationAggregate(LoadByQuery<ASCustomerInfoWASActivation>(query, trans));
        }
    }
}
