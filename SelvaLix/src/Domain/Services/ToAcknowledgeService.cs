using System.Data;
using PelteLin.NET.Dapper.Domain.Services;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Services
{
    /// <summary>
    /// Loads and stores ToAcknowledge rows through the EntityService base.
    /// </summary>
    public class ToAcknowledgeService : EntityService<ToAcknowledgeRepository, ToAcknowledge>
    {
        public ToAcknowledgeService(IDbConnection con) : base(new ToAcknowledgeRepository(con))
        {
        }
    }
}
