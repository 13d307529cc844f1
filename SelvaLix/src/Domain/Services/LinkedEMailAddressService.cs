/*
 * Gives data access to linked e-mail address records in two ways. An instance wraps a repository
 * built on one database connection. The static helpers each open their own MySQL connection from a
 * connection string, build a short-lived service on it and dispose the connection when done.
 * addLinkedEMail calls getLinkedEMail, which calls LoadByEMails; an existing link is reused when
 * exactly one row matches, and a new one is inserted through save otherwise. Most methods catch
 * exceptions, log them and return null or false; getNoOfConfirmedForLinkedEMail has no catch and
 * lets errors reach the caller.
 */
using System;

using PelteLin;
using PelteLin.NET.Dapper.Domain.Services;

using SelvaLix.Domain.Entities;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;

using System.Data;
using MySql.Data.MySqlClient;
using PelteLinMySQL.NET;

namespace SelvaLix.Domain.Services
{
    public class LinkedEMailAddressService : EntityService<LinkedEMailAddressRepository, LinkedEMailAddress>
    {
        /// <summary>
        /// One logger, named after this class, shared by every instance and by the static helpers.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(
                               System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Filled by MyAggregates from the result of LoadAll on first access.
        /// </summary>
        private LinkedEMailAddressAggregate _myAggregates;

        public LinkedEMailAddressService(IDbConnection con)
            : base(new LinkedEMailAddressRepository(con))
        {
            // Starts empty so the first read of MyAggregates triggers the load; only that getter
            // assigns it afterwards, so one instance keeps its first snapshot.
            _myAggregates = null;
        }


        public LinkedEMailAddressAggregate MyAggregates
        {
            get
            {
                // Loads only when the cached aggregate is still null.
                if (_myAggregates == null)
                {
                    // LoadAll comes from the base class; if it throws, nothing is cached and the
                    // next read tries again.
                    _myAggregates = new LinkedEMailAddressAggregate(LoadAll());
                }
                return _myAggregates;
            }
        }

        /// <summary>
        /// Runs caller-supplied SQL text through the repository and wraps the returned rows in an
        /// aggregate; any exception is logged and the method returns null.
        /// </summary>
        public LinkedEMailAddressAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            LinkedEMailAddressAggregate retv = null;

            // Remembers whether this call opened the connection, so the finally block closes it
            // only in that case and a connection the caller opened stays open.
            bool weOpenedConnection = false;

            try
            {
                // Only a Closed connection is opened here; one that is already open is used as it
                // is.
                if (this.Repository.Connection.State == ConnectionState.Closed)
                {
                    weOpenedConnection = true;
                    this.Repository.Connection.Open();
                }

                retv = new LinkedEMailAddressAggregate(this.Repository.LoadByQuery(qry, trans));

            }
            catch (Exception e)
            {
                log.Error("Error loading LinkedEMailAddress by query", e);
            }
            finally
            {
                if (weOpenedConnection)
                {
                    this.Repository.Connection.Close();
                }
            }
            return retv;
        }

        /// <summary>
        /// Same open and close handling as LoadByQuery, but filters on the pair of addresses
        /// exactly as passed; getLinkedEMail lowers them before calling.
        /// </summary>
        public LinkedEMailAddressAggregate LoadByEMails(string primaryEMail, string linkedEMail, IDbTransaction trans = null)
        {
            LinkedEMailAddressAggregate retv = null;

            bool weOpenedConnection = false;

            try
            {
                if (this.Repository.Connection.State == ConnectionState.Closed)
                {
                    weOpenedConnection = true;
                    this.Repository.Connection.Open();
                }

                retv = new LinkedEMailAddressAggregate(this.Repository.LoadByEMails(primaryEMail, linkedEMail, trans));

            }
            catch (Exception e)
            {
                log.Error("Error loading LinkedEMailAddress by EMails", e);
            }
            finally
            {
                if (weOpenedConnection)
                {
                    this.Repository.Connection.Close();
                }
            }
            return retv;
        }




        /// <summary>
        /// The new connection is already open when the service uses it, so LoadByQuery leaves it
        /// open and the using block disposes it; returns null on any failure.
        /// </summary>
        public static LinkedEMailAddressAggregate getByQuery(string connectionString, string qry)
        {
            LinkedEMailAddressAggregate retv = null;
            try
            {
                // open connection
                using (MySqlConnection connection = new MySqlConnection(connectionString))
                {
                    connection.Open();
                    LinkedEMailAddressService service = new LinkedEMailAddressService(connection);
                    retv = service.LoadByQuery(qry);
                }   // end using (connection try) open connection
            }   // end try
            catch (Exception e)
            {
                log.Error(string.Format("Error getting LinkedEMailAddress by query"), e);
            }   //end catch
            return retv;
        }   // end getByQuery

        /// <summary>
        /// Returns the inherited Save result, or false if opening the connection or saving throws.
        /// </summary>
        public static bool save(string connectionString, LinkedEMailAddress obj)
        {
            bool result = false;
            try
            {
                // open connection
                using (MySqlConnection connection = new MySqlConnection(connectionString))
                {
                    connection.Open();
                    LinkedEMailAddressService service = new LinkedEMailAddressService(connection);
                    result = service.Save(obj);
                }   // end using (connection try) open connection
            }   // end try
            catch (Exception e)
            {
                log.Error(string.Format("Error saving LinkedEMailAddress"), e);
            }   //end catch
            return result;
        }   // end save

        /// <summary>
        /// Returns the inherited Delete result, or false if opening the connection or deleting
        /// throws.
        /// </summary>
        public static bool delete(string connectionString, LinkedEMailAddress obj)
        {
            bool result = false;
            try
            {
                // open connection
                using (MySqlConnection connection = new MySqlConnection(connectionString))
                {
                    connection.Open();
                    LinkedEMailAddressService service = new LinkedEMailAddressService(connection);
                    result = service.Delete(obj);
                }   // end using (connection try) open connection
            }   // end try
            catch (Exception e)
            {
                log.Error(string.Format("Error deleting LinkedEMailAddress"), e);
            }   //end catch
            return result;
        }   // end delete


        /// <summary>
        /// Get-or-create. It returns the existing link if the lookup finds one. Otherwise it builds
        /// an unconfirmed, active link stamped with the local current time and returns it only if
        /// save reports success. It returns null when the save fails or something throws.
        /// </summary>
        public static LinkedEMailAddress addLinkedEMail(string connectionString, string primaryEMail, string linkedEMail)
        {
            LinkedEMailAddress retv = null;

            try
            {
                // A null here can mean no match, several matches or a failed lookup, and each of
                // these leads to an insert attempt.
                LinkedEMailAddress lem = getLinkedEMail(connectionString, primaryEMail, linkedEMail);
                if (lem == null)
                {
                    lem = new LinkedEMailAddress();
                    lem.PrimaryEmail = primaryEMail;
                    lem.LinkedEmail = linkedEMail;
                    // New links start unconfirmed and active.
                    lem.EmailConfirmed = false;
                    lem.IsActiveLinkedEmail = true;
                    lem.InvitationTime = DateTime.Now;
                    // On a false result retv stays null, so callers cannot tell a failed save from
                    // a failed lookup.
                    if (save(connectionString, lem))
                    {
                        retv = lem;
                    }
                }
                else
                {
                    log.Debug(string.Format("LinkedEMail {0} to {1} already exists and will be reused", primaryEMail, linkedEMail));
                    retv = lem;
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("Error adding LinkedEMailAddress"), e);
            }

            return retv;
        }


        /// <summary>
        /// Looks up one link on its own connection by the lowered addresses; null inputs become
        /// empty strings first, so ToLower has a value to work on.
        /// </summary>
        public static LinkedEMailAddress getLinkedEMail(string connectionString, string primaryEMail, string linkedEMail)
        {
            LinkedEMailAddress retv = null;

            try
            {
                if (primaryEMail == null)
                {
                    primaryEMail = "";
                }
                if (linkedEMail == null)
                {
                    linkedEMail = "";
                }
                // open connection
                using (MySqlConnection connection = new MySqlConnection(connectionString))
                {
                    connection.Open();
                    LinkedEMailAddressService service = new LinkedEMailAddressService(connection);
                    LinkedEMailAddressAggregate lem = service.LoadByEMails(primaryEMail.ToLower(), linkedEMail.ToLower());
                    if(lem != null)
                    {
                        // Only an exact single match is returned; zero rows or two and more rows
                        // for the pair give null.
                        if( lem.Count == 1)
                        {
                            retv = lem[0];
                        }
                    }
                }   // end using (connection try) open connection
            }   // end try
            catch (Exception e)
            {
                log.Error(string.Format("Error getting LinkedEMailAddress for {0}, {1}", primaryEMail, linkedEMail), e);
            }   //end catch
            return retv;

        }

        /// <summary>
        /// Counts confirmed rows whose LinkedEmail equals the lowered address, across every primary
        /// address. result starts at -1, and connection or query errors are thrown to the caller.
        /// </summary>
        public static int getNoOfConfirmedForLinkedEMail(string connectionString, string linkedEMail)
        {
            int result = -1;

            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                connection.Open();
                using (MySqlCommand cmd = new MySqlCommand())
                {

                    cmd.Connection = connection;
                    cmd.CommandText = @"
SELECT count(*) AS cnt
FROM tblLinkedEMailAddress
WHERE LinkedEmail = @linked
  AND EmailConfirmed = 1;";
                    // The address is lowered, as in getLinkedEMail, and bound as a parameter.
                    cmd.Parameters.AddWithValue("@linked", linkedEMail.ToLower());
                    // The count is read through the helper by its alias cnt, with -1 passed as the
                    // helper's third argument, then cast from long to int for the return.
                    result = (int)SWUtilMySql.getLongByQuery(cmd, "cnt", -1);

                }
            }
            return result;
        }


    }   // end class LinkedEMailAddressService
}   // end namespace SelvaLix.Domain.Services
