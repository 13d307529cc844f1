using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores CustomerInfoReferenceId rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class CustomerInfoReferenceIdRepository : Repository
    {
        public CustomerInfoReferenceIdRepository(IDbConnection con) : base(con)
        {
        }

        public CustomerInfoReferenceIdAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new CustomerInfoReferenceIdAggregate(LoadByQuery<CustomerInfoReferenceId>(query, trans));
        }
    }
}
