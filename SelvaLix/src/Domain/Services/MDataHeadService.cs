using System.Data;
using PelteLin.NET.Dapper.Domain.Services;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Services
{
    /// <summary>
    /// Loads and stores MDataHead rows through the EntityService base.
    /// </summary>
    public class MDataHeadService : EntityService<MDataHeadRepository, MDataHead>
    {
        public MDataHeadService(IDbConnection con) : base(new MDataHeadRepository(con))
        {
        }
    }
}
