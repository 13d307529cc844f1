/*
 * Wraps the base Repository's generic row load in an ASActivationAggregate, either inside a
 * caller's transaction or with Dapper parameters bound into the query.
 */
using System.Data;
using Dapper;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores ASActivation rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class ASActivationRepository : Repository
    {
        public ASActivationRepository(IDbConnection con) : base(con)
        {
        }

        public ASActivationAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new ASActivationAggregate(LoadByQuery<ASActivation>(query, trans));
        }

        /// <summary>
        /// Passes no transaction to the base load. A literal null second argument would make the
        /// call ambiguous between the two overloads.
        /// </summary>
        public ASActivationAggregate LoadByQuery(string query, DynamicParameters param)
        {
            return new ASActivationAggregate(LoadByQuery<ASActivation>(query, null, param));
        }
    }
}
