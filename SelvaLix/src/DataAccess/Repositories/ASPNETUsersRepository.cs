using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores ASPNETUsers rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class ASPNETUsersRepository : Repository
    {
        public ASPNETUsersRepository(IDbConnection con) : base(con)
        {
        }

        public ASPNETUsersAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new ASPNETUsersAggregate(LoadByQuery<ASPNETUsers>(query, trans));
        }
    }
}
