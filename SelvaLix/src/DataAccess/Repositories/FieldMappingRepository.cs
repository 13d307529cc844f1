using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores FieldMapping rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class FieldMappingRepository : Repository
    {
        public FieldMappingRepository(IDbConnection con) : base(con)
        {
        }

        public FieldMappingAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new FieldMappingAggregate(LoadByQuery<FieldMapping>(query, trans));
        }
    }
}
