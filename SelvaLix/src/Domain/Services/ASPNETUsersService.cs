/*
 * Manages portal user accounts stored in AspNetUsers. The instance loader and the static
 * getByQuery and save helpers follow the same connection handling as the other services: open only
 * if closed, or open a private connection and dispose it. switchBlockingOfPortalUser flips
 * IsActive for every account with a given email. removeUser clears that email from
 * tblWASActivation, deletes its tblLinkedEMailAddress rows and deletes the account, all in one
 * transaction.
 */
using PelteLin.NET.Dapper.Domain.Services;
using SelvaLix.Domain.Entities;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using System;
using MySql.Data.MySqlClient;
using PelteLinMySQL.NET;
using System.Reflection;
using log4net;
using System.Collections.Generic;

namespace SelvaLix.Domain.Services
{
    public class ASPNETUsersService : EntityService<ASPNETUsersRepository, ASPNETUsers>
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private ASPNETUsersAggregate _myAggregates;

        public ASPNETUsersService(System.Data.IDbConnection con) : base(new ASPNETUsersRepository(con))
        {
            //default value of the aggregate should be null so that it is not loaded directly
            _myAggregates = null;
        }

        /// <summary>
        /// When the field is null, LoadAll is called before the field is returned.
        /// </summary>
        public ASPNETUsersAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {LoadAll(); }

                return _myAggregates;
            }
        }

        /// <summary>
        /// Logs and swallows errors, returning null. It closes the connection only if it opened it.
        /// </summary>
        public ASPNETUsersAggregate LoadByQuery(string qry, System.Data.IDbTransaction trans = null)
        {
            ASPNETUsersAggregate myAggregates = null;
            bool con_state = false;
            try
            {
                if (Repository.Connection.State == System.Data.ConnectionState.Closed)
                {
                    con_state = true;
                    Repository.Connection.Open();
                }

                myAggregates = new ASPNETUsersAggregate(Repository.LoadByQuery(qry, trans));
            }
            catch (Exception ex)
            { log.Error(@"Error loading ASPNETUsers by query", ex); 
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
        /// The open connection makes LoadByQuery leave closing to the using block. Null comes back
        /// on a failed open or load.
        /// </summary>
        public static ASPNETUsersAggregate getByQuery(string connectionString, string qry)
        {
            ASPNETUsersAggregate myAggregates = null;

            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();

                    ASPNETUsersService srv = new ASPNETUsersService(con);

                    myAggregates = srv.LoadByQuery(qry);
                };
            }
            catch (Exception ex)
            { log.Error(string.Format(@"Error getting ASPNETUsers by query"), ex);

            }

            return myAggregates;
        }

        /// <summary>
        /// Returns the base Save result, or false after logging an exception.
        /// </summary>
        public static bool save(string connectionString, ASPNETUsers obj)
        {
            bool bResult = false;

            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();

                    ASPNETUsersService srv = new ASPNETUsersService(con);

                    bResult = srv.Save(obj);
                };
            }
            catch (Exception ex)
            {
                log.Error(string.Format(@"Error saving ASPNETUsers"), ex);

            }

            return bResult;
        }

        /// <summary>
        /// for debugging purposes. Switches portal user between active/inactive (so that it becomes inactive if it was before active)
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="email"></param>
        /// <returns>1 - set to active; 0 - set to inactive; -1 - unknown (error)</returns>
        public static int switchBlockingOfPortalUser(string connectionString, string email)
        {
            int result = -1;//unknown

            // The email is trimmed, lower-cased and escaped, then compared with lower(EMail), so
            // case and surrounding spaces do not matter. The aggregate is assigned to a
            // List<ASPNETUsers>, so it must convert to one.
            List<ASPNETUsers> user = ASPNETUsersService.getByQuery(connectionString, string.Format(@"SELECT * FROM AspNetUsers WHERE lower(EMail) = '{0}'", MySqlHelper.EscapeString(email.Trim().ToLower())));
            if (user.Count > 0)
            {
                if (user.Count > 1)
                {
                    // Several accounts with the same email are each flipped from their own state,
                    // not set to a common value.
                    log.Warn(string.Format(@"EMail {0} could be found {1} times as Portal User. All Active states will be switched!", email, user.Count));
                }
                foreach (ASPNETUsers u in user)
                {
                    if (u.IsActive)
                    {
                        log.Debug(string.Format(@"Deactivating Portal User {0} ({1} {2})...", u.Email, u.FirstName, u.LastName));
                        u.IsActive = false;
                        result = 0;//inactive
                    }
                    else
                    {
                        log.Debug(string.Format(@"Activating Portal User {0} ({1} {2})...", u.Email, u.FirstName, u.LastName));
                        u.IsActive = true;
                        result = 1;//active
                    }
                    // Each account is saved over its own connection with no shared transaction, so
                    // accounts flipped before a failed save stay changed. result follows the last
                    // account handled. With two matches, the first active and the second inactive,
                    // it ends as 1. A failed save sets -1, but a later success overwrites it.
                    if (ASPNETUsersService.save(connectionString, u))
                    {
                        //nothing to do
                    }
                    else
                    {
                        log.Error(string.Format(@"Error saving PortalUser {0}", u.Email));
                        result = -1;//error
                    }
                }//foreach created user
            }//if creater user
            else
            {
                // No match leaves result at -1.
                log.Warn(string.Format(@"EMail {0} could not be found as Portal User", email));
            }
                    
            return result;
        }//switchBlockingOfPortalUser

        /// <summary>
        /// Returns true only after all three steps commit. Any failure is rolled back, logged and
        /// reported as false, never thrown.
        /// </summary>
        public static bool removeUser(string connectionString, string email)
        {
            bool result = false;

            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();
                
                    MySqlTransaction trans = con.BeginTransaction();

                    try
                    {
                        //1. remove entry in WASActivation CPEmail
                        int rows = SWUtilMySql.execQuery(con, trans, string.Format(@"UPDATE tblWASActivation SET CPEMail = NULL WHERE lower(CPEMail) = '{0}';", MySqlHelper.EscapeString(email.Trim().ToLower())));
                        // A negative count from execQuery counts as failure and aborts the whole
                        // removal. Zero rows, meaning nothing to clear, is accepted.
                        if (rows < 0)
                        {
                            throw new Exception(string.Format(@"Can not remove CPEmail in tblWASActivation for {0}", email));
                        }
                        log.Debug(string.Format(@"Successfully cleared {0} entries for {1} in tblWASActivation", rows, email));

                        //2. remove Entries in tblLinkedEMailAddress
                        rows = SWUtilMySql.execQuery(con, trans, string.Format(@"DELETE FROM tblLinkedEMailAddress WHERE lower(PrimaryEmail) = '{0}';", MySqlHelper.EscapeString(email.Trim().ToLower())));
                        if (rows < 0)
                        {
                            throw new Exception(string.Format(@"Can not remove records from tblLinkedEMailAddress for {0}", email));
                        }
                        log.Debug(string.Format(@"Successfully removed {0} records for {1} from tblLinkedEMailAddress", rows, email));

                        //3. completely remove the user from ASP.NET Tables
                        rows = SWUtilMySql.execQuery(con, trans, string.Format(@"DELETE FROM AspNetUsers WHERE lower(Email) = '{0}';", MySqlHelper.EscapeString(email.Trim().ToLower())));
                        if (rows < 0)
                        {
                            throw new Exception(string.Format(@"Can not remove records from AspNetUsers for {0}", email));
                        }
                        log.Debug(string.Format(@"Successfully removed {0} records for {1} from AspNetUsers", rows, email));

                        // Nothing from the three steps is kept unless this commit is reached.
                        trans.Commit();
                        result = true;
                    }
                    catch (Exception)
                    {
                        // Undoes every step done so far, then rethrows so the outer catch logs it
                        // and returns false. A failure in Open or BeginTransaction skips this
                        // block and goes straight to the outer catch.
                        trans.Rollback();
                        throw;
                    }
               }//using
            }
            catch (Exception ex)
            {
                log.Error(string.Format(@"Error removing Portal User {0}", email), ex);
                result = false;
            }

            return result;
        }//removeUser
    }
}
