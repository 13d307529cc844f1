using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores ASUserNotification rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class ASUserNotificationRepository : Repository
    {
        public ASUserNotificationRepository(IDbConnection con) : base(con)
        {
        }

        public ASUserNotificationAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new ASUserNotificationAggregate(LoadByQuery<ASUserNotification>(query, trans));
        }
    }
}
