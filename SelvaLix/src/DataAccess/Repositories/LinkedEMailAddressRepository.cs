using System.Data;
using Dapper;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    /// <summary>
    /// Loads and stores LinkedEMailAddress rows; the queries return the typed aggregate the services expect.
    /// </summary>
    public class LinkedEMailAddressRepository : Repository
    {
        public LinkedEMailAddressRepository(IDbConnection con) : base(con)
        {
        }

        public LinkedEMailAddressAggregate LoadByQuery(string query, IDbTransaction trans = null)
        {
            return new LinkedEMailAddressAggregate(LoadByQuery<LinkedEMailAddress>(query, trans));
        }

        /// <summary>
        /// The rows linking exactly this primary and linked address, compared as stored.
        /// </summary>
        public LinkedEMailAddressAggregate LoadByEMails(string primaryEMail, string linkedEMail, IDbTransaction trans = null)
        {
            DynamicParameters dp = new DynamicParameters();
            dp.Add("@primary", primaryEMail);
            dp.Add("@linked", linkedEMail);
            return new LinkedEMailAddressAggregate(LoadByQuery<LinkedEMailAddress>("SELECT * FROM tblLinkedEMailAddress WHERE PrimaryEmail = @primary AND LinkedEmail = @linked", trans, dp));
        }
    }
}
