/*
 * Wraps an MDataHeadRepository for the given connection in the generic entity service. Beyond a
 * logger and the constructor it adds nothing, so all loading and saving behaviour comes from
 * EntityService.
 */
using System.Data;

using PelteLin.NET.Dapper.Domain.Services;
using log4net;

using ActivationServer.DataAccess.Repositories;
using ActivationServer.Domain.Entities;

namespace ActivationServer.Domain.Services
{
   public class MDataHeadService : EntityService<MDataHeadRepository,MDataHead>
   {
      private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

      #region Construktoren
      public MDataHeadService(IDbConnection con)
         : base(new MDataHeadRepository(con))
      {

      }
      #endregion
   }
}
