using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores CompanyInformation rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class CompanyInformationRepository : Repository
    {
        public CompanyInformationRepository(IDbConnection con) : base(con)
        {
        }

        public CompanyInformationAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new CompanyInformationAggregate(LoadByQuery<CompanyInformation>(query, trans));
        }
    }
}
