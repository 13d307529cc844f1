using System.Data;
using Dapper;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores CPLanguage rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class CPLanguageRepository : Repository
    {
        public CPLanguageRepository(IDbConnection con) : base(con)
        {
        }

        public CPLanguageAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new CPLanguageAggregate(LoadByQuery<CPLanguage>(query, trans));
        }

        public CPLanguageAggregate LoadByQuery(string query, DynamicParameters param)
        {
            return new CPLanguageAggregate(LoadByQuery<CPLanguage>(query, null, param));
        }
    }
}
