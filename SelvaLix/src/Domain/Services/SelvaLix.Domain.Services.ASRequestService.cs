/*
 * Reads and saves ASRequest records, which the SQL here takes from tblWASRequest. Instance members
 * work on a caller-supplied IDbConnection. The static helpers open a fresh MySqlConnection from a
 * connection string and dispose it when done. One helper finds requests tied to a customer, either
 * through activation links or by e-mail address, using bound parameters. Every path logs its
 * exceptions and returns null or false instead of throwing.
 */
using System;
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
    public class ASRequestService : EntityService<ASRequestRepository, ASRequest>
    {
        private ASRequestAggregate _myAggregates;

        public ASRequestService(IDbConnection con) 
            : base(new ASRequestRepository(con))
        {
            _myAggregates = null;
        }

        /// <summary>
        /// While the field is null, this calls the base LoadAll before returning the field.
        /// </summary>
        public ASRequestAggregate MyAggregates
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

        public ASRequestAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            ASRequestAggregate res = null;
            bool wasClosed = false;

            try
            {
                // Opens the connection only when it is closed, and remembers doing so, so that
                // finally closes just that connection.
                if (Repository.Connection.State == ConnectionState.Closed)
                {
                    wasClosed = true;
                    Repository.Connection.Open();
                }

                res = new ASRequestAggregate(Repository.LoadByQuery(qry, trans));
            }
            catch (Exception ex)
            {
                log.Error("Error loading ASRequest by query", ex);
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
        /// The connection is already open when the service is built, so LoadByQuery does not close
        /// it; the using block disposes it.
        /// </summary>
        public static ASRequestAggregate getByQuery(string connectionString, string qry)
        {
            ASRequestAggregate lst = null;
            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();
                    ASRequestService serv = new ASRequestService(con);
                    lst = serv.LoadByQuery(qry);
                }
            }
            catch (Exception e)
            {
                log.Error($"Error getting ASRequest by query", e);
            }
            return lst;
        }

        /// <summary>
        /// Returns the base Save result, or false if opening or saving throws.
        /// </summary>
        public static bool save(string connectionString, ASRequest obj)
        {
            bool b = false;
            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();
                    ASRequestService serv = new ASRequestService(con);
                    b = serv.Save(obj);
                }
            }
            catch (Exception e)
            {
                log.Error($"Error saving ASRequest", e);
            }
            return b;
        }



        /// <summary>
        /// Returns requests linked to the given customer info id through an activation link,
        /// together with requests whose EMail equals the given address. Returns null on any
        /// failure.
        /// </summary>
        public static ASRequestAggregate getRequestsForCustomerOrEmail(string connectionString, int idxCustomerInfo, string eMail)
        {
            ASRequestAggregate lst = null;
            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();
                    ASRequestService serv = new ASRequestService(con);

                    // UNION, unlike UNION ALL, drops duplicate rows, so a request matched by both
                    // branches appears once. Both branches return every column of tblWASRequest,
                    // so their column lists match.
                    string sqlQuery = $@"
SELECT r.* 
FROM tblWASRequest r 
INNER JOIN tblWASRequestActivationLink l ON l.idxWASRequest = r.idWASRequest
INNER JOIN tblCustomerInfoWASActivation cia ON l.idxWASActivation = cia.idxWASActivation
WHERE cia.idxCustomerInfo = @paridxci
UNION
SELECT * 
FROM tblWASRequest 
WHERE EMail = @paremail;";

                    // Both values are bound as named parameters and are not written into the SQL
                    // text.
                    DynamicParameters dp = new DynamicParameters();
                    dp.Add("@paridxci", idxCustomerInfo);
                    dp.Add("@paremail", eMail);

                    // Calls the repository's parameterised overload directly, skipping this
                    // class's LoadByQuery and its open-if-closed step, because the connection is
                    // already open here.
                    lst = serv.Repository.LoadByQuery(sqlQuery, dp);
                }
            }
            catch (Exception e)
            {
                log.Error($"Error getting Requests for CustomerInfo or EMail", e);
            }
            return lst;
        }

    }
}
