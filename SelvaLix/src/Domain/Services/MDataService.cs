using System.Data;
using PelteLin.NET.Dapper.Domain.Services;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Services
{
    /// <summary>
    /// Loads and stores MData rows through the EntityService base.
    /// </summary>
    public class MDataService : EntityService<MDataRepository, MData>
    {
        public MDataService(IDbConnection con) : base(new MDataRepository(con))
        {
        }
    }
}
