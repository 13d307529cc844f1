// Members EditKey calls that the first commit does not hold: RequestType (the request type of a deactivation, as WSWorker stores
// it) and NoticeService.SaveAutoNotice (stores the automated notice of an activation in tblNotice).
using System.Data;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using PelteLin.NET.Dapper.Domain.Services;
using SelvaLix.Domain.Entities;
using SelvaLix.service;

namespace BririFen
{
    public enum RequestType
    {
        deactivate = (int)LPAdvRequest.EnumRequesttype.art_DeactivateModule
    }
}

namespace SelvaLix.Domain.Services
{
    public class NoticeService : EntityService<Repository, Notice>
    {
        public NoticeService(IDbConnection con) : base(new Repository(con))
        {
        }

        public bool SaveAutoNotice(Notice notice) => Save(notice);
    }
}
