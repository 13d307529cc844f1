/*
 * Fixes the entity type T over a repository R, so callers need not name T on each call. Each
 * method forwards to R's generic method of the same name, passing the transaction and parameters
 * unchanged.
 */
using System.Data;

using PelteLin.NET.Dapper.Domain.Entities;
using PelteLin.NET.Dapper.Domain.Aggregates;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using System.Reflection;
using log4net;

namespace PelteLin.NET.Dapper.Domain.Services
{
    public class EntityService<R, T>
        where T : Entity, new()
        where R : Repository
    {
        private R _repository;
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public EntityService(R rep)
        {
            _repository = rep;
        }

        public R Repository { get { return _repository; } }

        /// <summary>
        /// Because param is dynamic, the forwarded call is bound at run time.
        /// </summary>
        public Aggregate<T> LoadByQuery(string query, IDbTransaction trans = null, dynamic param = null)
        {
            return _repository.LoadByQuery<T>(query, trans, param);
        }
        public Aggregate<T> LoadAll(IDbTransaction trans = null)
        {
            return _repository.LoadAll<T>(trans);
        }
        public bool Save(T obj, IDbTransaction trans = null)
        {
            return _repository.Save<T>(obj, trans);
        }
        public bool Delete(T obj, IDbTransaction trans = null)
        {
            return _repository.Delete<T>(obj, trans);
        }
    }
}
