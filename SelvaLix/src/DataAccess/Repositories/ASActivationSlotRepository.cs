using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores ASActivationSlot rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class ASActivationSlotRepository : Repository
    {
        public ASActivationSlotRepository(IDbConnection con) : base(con)
        {
        }

        public ASActivationSlotAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new ASActivationSlotAggregate(LoadByQuery<ASActivationSlot>(query, trans));
        }
    }
}
