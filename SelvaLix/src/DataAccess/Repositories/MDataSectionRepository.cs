using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores MDataSection rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class MDataSectionRepository : Repository
    {
        public MDataSectionRepository(IDbConnection con) : base(con)
        {
        }

        public MDataSectionAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new MDataSectionAggregate(LoadByQuery<MDataSection>(query, trans));
        }
    }
}
