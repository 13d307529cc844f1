// Written for this build from its caller (Notice.aspx.cs uses NoticeService but the first commit does not hold it):
// loads, saves and deletes the notices (tblNotice) of activations.
using System.Data;
using System.Linq;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using PelteLin.NET.Dapper.Domain.Services;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Services
{
    public class NoticeService : EntityService<Repository, Notice>
    {
        public NoticeService(IDbConnection con) : base(new Repository(con))
        {
        }

        /// <summary>
        /// The notice with the id, or null.
        /// </summary>
        public Notice Load(int idNotice)
        {
            return LoadByQuery("SELECT * FROM tblNotice WHERE idNotice = @id", null, new { id = idNotice }).FirstOrDefault();
        }
    }
}
