/*
 * Reads and saves shop articles from tblShopArticle. Alongside the instance LoadByQuery and the
 * connection-string helpers, a private getByQuery overload maps rows straight to ASShopArticle
 * with Dapper's Query and bound parameters. Both loadShopArticle overloads build a parameterised
 * select, run it through that overload and keep the first row. A null aggregate means the load
 * failed and was logged, and it becomes a thrown exception. An empty result is only logged and
 * returns null. The second overload first resolves project and module objects from a WebProjects
 * collection.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Data;

using log4net;

using MySql.Data.MySqlClient;

using Dapper;

using PelteLin.NET.Dapper.DataAccess.Repositories;
using PelteLin.NET.Dapper.Domain.Entities;
using PelteLin.NET.Dapper.Domain.Aggregates;
using PelteLin.NET.Dapper.Domain.Services;

using SelvaLix.DataAccess;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Aggregates;

namespace SelvaLix.Domain.Services
{
    public class ASShopArticleService : EntityService<ASShopArticleRepository, ASShopArticle>
    {
        private ASShopArticleAggregate _myAggregates;

        public ASShopArticleService(IDbConnection con) 
            : base(new ASShopArticleRepository(con))
        {
            _myAggregates = null;
        }

        /// <summary>
        /// While the field is null, this runs the base LoadAll, then returns the field.
        /// </summary>
        public ASShopArticleAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {
                    this.LoadAll();
                }
                return _myAggregates;
            }
        }

        public ASShopArticleAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            ASShopArticleAggregate res = null;
            bool wasClosed = false;

            try
            {
                // Only a closed connection is opened, and wasClosed limits the closing in finally
                // to that case.
                if (Repository.Connection.State == ConnectionState.Closed)
                {
                    wasClosed = true;
                    Repository.Connection.Open();
                }

                res = new ASShopArticleAggregate(Repository.LoadByQuery(qry, trans));
            }
            catch (Exception ex)
            {
                log.Error("Error loading ASShopArticle by query", ex);
            }
            finally
            {
                if (wasClosed)
                    Repository.Connection.Close();
            }

            return res;
        }




        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// The connection is opened before the service exists, so LoadByQuery leaves it open and
        /// the using block disposes it. Returns null on failure.
        /// </summary>
        public static ASShopArticleAggregate getByQuery(string connectionString, string qry)
        {
            ASShopArticleAggregate lst = null;
            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();
                    ASShopArticleService serv = new ASShopArticleService(con);
                    lst = serv.LoadByQuery(qry);
                }
            }
            catch (Exception e)
            {
                log.Error($"Error getting ASShopArticle by query", e);
            }
            return lst;
        }

        /// <summary>
        /// This overload does not use the repository: Dapper's Query extension runs on the new
        /// connection with the bound parameters, and the rows are wrapped in an aggregate. Returns
        /// null when anything throws.
        /// </summary>
        private static ASShopArticleAggregate getByQuery(string connectionString, string qry, DynamicParameters dp)
        {
            ASShopArticleAggregate lst = null;
            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();
                    lst = new ASShopArticleAggregate(con.Query<ASShopArticle>(qry, dp));
                }
            }
            catch (Exception e)
            {
                log.Error($"Error getting ASShopArticle by query", e);
            }
            return lst;
        }

        /// <summary>
        /// Returns the base Save result, or false after logging an exception.
        /// </summary>
        public static bool save(string connectionString, ASShopArticle obj)
        {
            bool b = false;
            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();
                    ASShopArticleService serv = new ASShopArticleService(con);
                    b = serv.Save(obj);
                }
            }
            catch (Exception e)
            {
                log.Error($"Error saving ASShopArticle", e);
            }
            return b;
        }



        /// <summary>
        /// The id is a string and is bound as-is to the idShopArticle parameter.
        /// </summary>
        public static ASShopArticle loadShopArticle(string connectionString, string id)
        {
            ASShopArticle res = null;

            log.Debug($"Loading ShopArticle for id {id}");

            string sqlQuery = "select * from tblShopArticle where idShopArticle = @parid";

            DynamicParameters dp = new DynamicParameters();
            dp.Add("@parid", id);

            // There are three outcomes. A null aggregate means the query failed, so an exception
            // is thrown. Zero rows logs a debug line and returns null. Otherwise the first row is
            // returned and any further rows are ignored.
            ASShopArticleAggregate sca = getByQuery(connectionString, sqlQuery, dp);
            if (sca != null)
            {
                if (sca.Count > 0)
                {
                    res = sca[0];
                }
                else
                    log.Debug($"No shop article with id {id} found!");
            }
            else
                throw new Exception("Unable to load shop article!");

            return res;
        }


        /// <summary>
        /// The project and module are looked up from the given text before any database work. If
        /// either one is not found, the method throws.
        /// </summary>
        public static ASShopArticle loadShopArticle(string connectionString, service.WebProjects projects, string shopId, string project, string module)
        {
            ASShopArticle res = null;

            log.Debug($"Loading ShopArticle for shopId {shopId}, project {project} and module {module}");

            service.WebProject proj = projects.getProjectByIdOrDesc(project);
            if (proj == null)
                throw new Exception("Unable to determine project information!");

            service.LPModule mod = proj.getModuleByIdOrName(module);
            if (mod == null)
                throw new Exception("Unable to determine module information!");

            // tblProject is joined so that the project is matched by the resolved object's
            // Projectname, not by the caller's text. The module is filtered by ModuleID and the
            // shop by idxShop.
            string sqlQuery = "select SA.* from tblShopArticle SA inner join tblProject P on P.idProject = SA.idxProject where P.Projectname = @parprojectname" +
                " and SA.ModuleId = @parmoduleid and SA.idxShop = @parshopid";

            DynamicParameters dp = new DynamicParameters();
            dp.Add("@parprojectname", proj.Projectname);
            dp.Add("@parmoduleid", mod.ModuleID);
            dp.Add("@parshopid", shopId);

            // Handled the same way as the id overload: null throws, an empty result returns null,
            // and otherwise the first match is returned.
            ASShopArticleAggregate sca = getByQuery(connectionString, sqlQuery, dp);
            if (sca != null)
            {
                if (sca.Count > 0)
                {
                    res = sca[0];
                }
                else
                    log.Debug("No shop article found!");
            }
            else
                throw new Exception("Unable to load shop article!");

            return res;
        }
    }
}
