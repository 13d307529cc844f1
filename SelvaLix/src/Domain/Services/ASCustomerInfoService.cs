/*
 * Reads, saves, looks up and deletes customer records in tblCustomerInfo. Instance methods use the
 * connection given to the constructor. The static helpers each open their own MySqlConnection from
 * a connection string, build a service on it and dispose the connection when done. readByName
 * matches customers by company name or reference id; when several match, it asks
 * tblCustomerInfoWASActivation which one has the most links. deleteCustomer removes a customer
 * with its link and reference id rows in a single transaction.
 */
using PelteLin.NET.Dapper.Domain.Services;
using SelvaLix.Domain.Entities;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using System;
using PelteLinMySQL.NET;
using MySql.Data.MySqlClient;

namespace SelvaLix.Domain.Services
{
    public class ASCustomerInfoService : EntityService<ASCustomerInfoRepository, ASCustomerInfo>
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private ASCustomerInfoAggregate _myAggregates;

        public ASCustomerInfoService(System.Data.IDbConnection con) : base(new ASCustomerInfoRepository(con))
        {
            //default value of the aggregate should be null so that it is not loaded directly
            _myAggregates = null;
        }

        /// <summary>
        /// When the field is null the getter calls LoadAll before returning the field.
        /// </summary>
        public ASCustomerInfoAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {LoadAll(); }

                return _myAggregates;
            }
        }

        /// <summary>
        /// Opens the service's connection only if it is closed, and closes it again only in that
        /// case. Any error is logged and gives null.
        /// </summary>
        public ASCustomerInfoAggregate LoadByQuery(string qry, System.Data.IDbTransaction trans = null)
        {
            ASCustomerInfoAggregate myAggregates = null;
            bool con_state = false;
            try
            {
                if (Repository.Connection.State == System.Data.ConnectionState.Closed)
                {
                    con_state = true;
                    Repository.Connection.Open();
                }

                myAggregates = new ASCustomerInfoAggregate(Repository.LoadByQuery(qry, trans));
            }
            catch (Exception ex)
            { log.Error(@"Error loading ASCustomerInfo by query", ex); 
            }
            finally
            {
                if (con_state)
                {
                    Repository.Connection.Close();
                }
            }

            return myAggregates;
        }

        /// <summary>
        /// The connection is already open when LoadByQuery runs, so LoadByQuery leaves it alone and
        /// the using block closes it. Null comes back if opening fails or the load fails; both
        /// cases are logged.
        /// </summary>
        public static ASCustomerInfoAggregate getByQuery(string connectionString, string qry)
        {
            ASCustomerInfoAggregate myAggregates = null;

            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();

                    ASCustomerInfoService srv = new ASCustomerInfoService(con);

                    myAggregates = srv.LoadByQuery(qry);
                };
            }
            catch (Exception ex)
            { log.Error(string.Format(@"Error getting CustomerInfos by query"), ex);

            }

            return myAggregates;
        }

        /// <summary>
        /// Returns what the base Save reports. Any exception, including a failed open, is logged
        /// and becomes false.
        /// </summary>
        public static bool save(string connectionString, ASCustomerInfo obj)
        {
            bool bResult = false;

            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();

                    ASCustomerInfoService srv = new ASCustomerInfoService(con);

                    bResult = srv.Save(obj);
                };
            }
            catch (Exception ex)
            {
                log.Error(string.Format(@"Error saving CustomerInfo"), ex);

            }

            return bResult;
        }

        /// <summary>
        /// Returns the single match, the best linked match among several, or null when nothing
        /// matches or an error occurs. Errors are logged here and never reach the caller.
        /// </summary>
        public static ASCustomerInfo readByName(string connectionString, string name, int addressType)
        {
            ASCustomerInfo ci = null;
            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();

                    ASCustomerInfoService srv = new ASCustomerInfoService(con);
                    // The name is escaped but not wrapped in wildcards, so it matches whole unless
                    // the caller includes % or _. Rows with a null AddressType count as type 1.
                    // The left join and the missing DISTINCT let one customer appear once per
                    // reference id, so a single customer can produce several hits.
                    ASCustomerInfoAggregate cis = srv.LoadByQuery(string.Format(@"
select CI.* 
from tblCustomerInfo CI
left join tblCustomerInfoReferenceId CIR on CIR.idxCustomerInfo = CI.idCustomerInfo
where ifnull(CI.AddressType, 1) = {0}
and (CI.CompanyName like '{1}'
or CIR.ReferenceId like '{1}')", addressType, MySqlHelper.EscapeString(name ?? string.Empty)));
                    // A null aggregate means LoadByQuery failed. That case throws below and lands
                    // in the outer catch, which leaves ci null.
                    if (cis != null)
                    {
                        if (cis.Count > 0)
                        {
                            if (cis.Count == 1)
                            {
                                ci = cis[0];
                            }
                            else
                            {
                                // Builds the list for the IN clause: hits with ids 5, 9 and 12
                                // give "5, 9, 12". Duplicate rows simply repeat an id.
                                string ids = string.Empty;
                                foreach (ASCustomerInfo cus in cis)
                                {
                                    ids += (string.IsNullOrEmpty(ids)?string.Empty:", ") + cus.idCustomerInfo.ToString();
                                }
                                //try to find out the one with the most links
                                string query = string.Format(@" 
select CI.idCustomerInfo, count(CIW.idxCustomerInfo) as NumberOfLinks 
from tblCustomerInfo CI
inner join tblCustomerInfoWASActivation CIW on CIW.idxCustomerInfo = CI.idCustomerInfo
where CI.idCustomerInfo in ({0})
group by CI.idCustomerInfo
order by NumberOfLinks desc", ids);
                                log.Debug(string.Format(@"There are {0} hits. Search the one with the most links with query: {1}", cis.Count, query));
                                try
                                {
                                    // Picks the id with the most tblCustomerInfoWASActivation
                                    // links. Customers with no links drop out of the inner join.
                                    // If none has links, the default is the id of the first hit.
                                    int idcus = SWUtilMySql.getIntegerByQuery(connectionString, query, "idCustomerInfo", cis[0].idCustomerInfo);
                                    // Keeps the hit whose id equals the ranked id. When a customer
                                    // appears in several rows, the last of them is the one kept.
                                    foreach (ASCustomerInfo cus in cis)
                                    {
                                        if (cus.idCustomerInfo == idcus)
                                        {
                                            ci = cus;
                                        }
                                    }
                                }
                                catch (Exception)
                                {//should not happen
                                    // If ranking throws, the first hit is taken.
                                    ci = cis[0];
                                }
                            }
                        }
                        else
                        {//no customer with the name
                            //nothing to do
                        }
                    }
                    else
                    {
                        throw (new Exception(@"Unable to read customer information."));
                    }
                }//using
            }
            catch (Exception ex)
            {
                log.Error(@"CustomerInfo.ReadByName caused an exception:", ex);
            }
            return ci;
        }
        /// <summary>
        /// deletes a customer and all depending objects, e.g. WASActivations, in the database
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="idCustomerInfo"></param>
        public static void deleteCustomer(string connectionString, int idCustomerInfo)
        {
            using (MySqlConnection con = new MySqlConnection(connectionString))
            {
                con.Open();

                // All three deletes run in this one transaction, so they are committed together or
                // not at all.
                MySqlTransaction trans = con.BeginTransaction();
                try
                {
                    //delete depending data on the customer
                    SWUtilMySql.execQuery(con, trans, string.Format(@"delete from tblCustomerInfoWASActivation where idxCustomerInfo = {0}", idCustomerInfo));//links to WAS Activations
                    SWUtilMySql.execQuery(con, trans, string.Format(@"delete from tblCustomerInfoReferenceId where idxCustomerInfo = {0}", idCustomerInfo));//reference ids
                    // The customer row is deleted last, after the rows that refer to it through
                    // idxCustomerInfo.
                    SWUtilMySql.execQuery(con, trans, string.Format(@"delete from tblCustomerInfo where idCustomerInfo = {0}", idCustomerInfo));//customer info
                    trans.Commit();
                }
                catch (Exception ex)
                {
                    log.Error(string.Format(@"Error deleting CustomerInfo {0}", idCustomerInfo), ex);
                    // Unlike the other helpers in this class, a failure is rolled back and
                    // rethrown to the caller after logging.
                    trans.Rollback();
                    throw;
                }

            }
        }
    }//class

}
