/*
 * Reads and updates tblWASActivation rows through ASActivationRepository. An instance wraps a
 * caller's connection: MyAggregates lazily caches every row, and LoadByQuery opens the connection
 * only when it is closed. The static helpers each open their own MySqlConnection from a connection
 * string, build a service on it, run one query or save, and dispose the connection at the end of a
 * using block. Failures are logged and swallowed, so callers get null, false, an empty list or a
 * numeric code instead of an exception. addSerialInCP chains getByKey and save, and each of them
 * uses a separate connection.
 */
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Extensions;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using System.Data;
using PelteLin.NET.Dapper.Domain.Services;
using System.Data.Common;

using Dapper;
using MySql.Data.MySqlClient;
using PelteLinMySQL.NET;


namespace SelvaLix.Domain.Services
{
    public class ASActivationService :
        EntityService<ASActivationRepository, ASActivation>
    {
        /// <summary>
        /// One logger shared by all instances, named after this class via reflection.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Filled on the first MyAggregates access. Nothing in this class clears it, so it is not
        /// refreshed after later saves through this instance.
        /// </summary>
        private ASActivationAggregate _myAggregates;

        /// <summary>
        /// Key types of tblWASActivation.Keytype: a module key (2) and a licence key whose module is taken automatically (3).
        /// </summary>
        public enum KeyType { MODID = 2, CDKEY = 3 }

        /// <summary>
        /// The connection goes to a new repository and is not opened here; LoadByQuery opens it on
        /// demand.
        /// </summary>
        public ASActivationService(IDbConnection con) : base(new ASActivationRepository(con))
        {
            _myAggregates = null;
        }

        public ASActivationAggregate MyAggregates
        {
            // The first read loads all rows with base.LoadAll; later reads return the same cached
            // aggregate.
            get
            {
                //add load, if needed
                if (_myAggregates == null)
                    _myAggregates = new ASActivationAggregate(base.LoadAll());
                return _myAggregates;
            }
        }

        /// <summary>
        /// Runs qry as given through the repository, optionally inside trans. A closed connection
        /// is opened for the call and closed again in finally, while one the caller opened stays
        /// open. Any exception is logged and null is returned.
        /// </summary>
        public ASActivationAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            ASActivationAggregate aggregates = null;
            bool Closed = false;
            try
            {
                // Only the Closed state triggers an open; any other state is used as found.
                if (Repository.Connection.State == ConnectionState.Closed)
                {
                    Closed = true;
                    Repository.Connection.Open();
                }
                aggregates = new ASActivationAggregate(Repository.LoadByQuery(qry,trans));
            }
            catch (Exception ex)
            {
                log.Error("Error loading ASActivation by query", ex);
            }
            finally
            {
                // Closes only what this call opened, so a caller's open connection and its
                // transaction survive.
                if (Closed)
                    Repository.Connection.Close();
            }
            return aggregates;
        }

        /// <summary>
        /// Runs qry with no parameters on a fresh connection. Because the connection is already
        /// open, LoadByQuery leaves the closing to the using block. Returns null when opening or
        /// querying fails.
        /// </summary>
        public static ASActivationAggregate getByQuery(string connectionString, string qry)
        {
            ASActivationAggregate result = null;

            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();
                    ASActivationService asas = new ASActivationService(con);
                    result = asas.LoadByQuery(qry, null);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error getting Activations by query"), ex);
            }
            return result;
        }

        /// <summary>
        /// Returns the base Save result on a fresh connection, or false when opening or saving
        /// throws.
        /// </summary>
        public static bool save(string connectionString, ASActivation obj)
        {
            bool success = false;
            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();
                    ASActivationService asas = new ASActivationService(con);
                    success = asas.Save(obj);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error saving ASActivation"), ex);
            }
            return success;
        }

        /// <summary>
        /// Returns the activations reachable from primaryEMail, optionally limited to one project,
        /// or null on failure.
        /// </summary>
        public static ASActivationAggregate getForCPEMail(string connectionString, string primaryEMail, string projectname = "")
        {
            ASActivationAggregate result = null;

            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();
                    ASActivationService asas = new ASActivationService(con);
                    // Six branches collect ids: the activation's own CPEMail, a tblWASRequest
                    // email tied through tblWASRequestActivationLink, and a customer-info email
                    // with AddressType 1. Each is matched either directly or through an active,
                    // confirmed linked address whose PrimaryEmail is @pemail. The outer DISTINCT
                    // collapses activations reached by several branches. {0} becomes either
                    // nothing or a Projectname filter, so any other brace in this SQL would need
                    // doubling for string.Format. The final join keeps only projects present in
                    // tblProject whose VisibleInCP is not 0, and a NULL counts as visible.
                    string qry = string.Format(@"
SELECT * FROM
(
SELECT DISTINCT a.*
FROM tblWASActivation a
INNER JOIN
(
	SELECT a.idWASActivation as idxWASActivation
	FROM tblWASActivation a
	INNER JOIN tblLinkedEMailAddress lea ON a.CPEMail = lea.LinkedEMail
	WHERE lea.PrimaryEmail = @pemail
	  AND lea.IsActiveLinkedEmail <> 0
AND lea.EmailConfirmed <> 0
UNION ALL
	SELECT a.idWASActivation
	FROM tblWASActivation a
	WHERE a.CPEMail = @pemail
UNION   
	SELECT l.idxWASActivation 
	FROM tblWASRequestActivationLink l -- ON l.idxWASActivation = a.idWASActivation
	INNER JOIN tblWASRequest r ON l.idxWASRequest = r.idWASRequest
	INNER JOIN tblLinkedEMailAddress lea ON lea.LinkedEMail = r.EMail
	WHERE lea.PrimaryEmail = @pemail
  	  AND lea.IsActiveLinkedEmail <> 0
AND lea.EmailConfirmed <> 0
UNION ALL
	SELECT l.idxWASActivation 
	FROM tblWASRequestActivationLink l -- ON l.idxWASActivation = a.idWASActivation
	INNER JOIN tblWASRequest r ON l.idxWASRequest = r.idWASRequest
	WHERE r.Email = @pemail
UNION
	SELECT cia.idxWASActivation
	FROM tblCustomerInfoWASActivation cia 
	INNER JOIN tblCustomerInfo ci ON cia.idxCustomerInfo = ci.idCustomerInfo
	INNER JOIN tblLinkedEMailAddress lea ON lea.LinkedEMail = ci.EMail
	WHERE lea.PrimaryEmail = @pemail
	  AND lea.IsActiveLinkedEmail <> 0
AND lea.EmailConfirmed <> 0
	  AND ci.AddressType = 1
UNION ALL
	SELECT cia.idxWASActivation
	FROM tblCustomerInfoWASActivation cia 
	INNER JOIN tblCustomerInfo ci ON cia.idxCustomerInfo = ci.idCustomerInfo
	WHERE ci.Email = @pemail
	  AND ci.AddressType = 1
) x ON x.idxWASActivation = a.idWASActivation
{0}
) y
INNER JOIN tblProject p ON p.Projectname = y.Projectname
WHERE ifnull(p.VisibleInCP, 1) <> 0
ORDER BY y.Projectname;", string.IsNullOrEmpty(projectname) ? string.Empty : "WHERE Projectname = @pname");
                    DynamicParameters dynamicParameters = new DynamicParameters();
                    dynamicParameters.Add("@pemail", primaryEMail);
                    // @pname is bound only when the filter was placed in the SQL above, which
                    // keeps the text and the parameters in step.
                    if (!string.IsNullOrEmpty(projectname))
                        dynamicParameters.Add("@pname", projectname);
                    // Calls the repository directly with DynamicParameters, since the connection
                    // is already open.
                    result = asas.Repository.LoadByQuery(qry, dynamicParameters);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error getting Activations by query"), ex);
            }
            return result;
        }

        /// <summary>
        /// Returns the emails of the highest-ranked source for one activation. The list is empty,
        /// not null, when nothing is found or the query fails.
        /// </summary>
        public static List<string> getLicenseHolderEMailForActivation(string connectionString, int idWASActivation)
        {
            List<string> result = new List<string>();

            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();
                    using (MySqlCommand cmd = new MySqlCommand())
                    {
                        // Each branch tags its email with a typ that ranks its source. 100 is the
                        // activation's CPEMail. 92 and 82 are a linked request's email, either
                        // mapped through an active linked address or as stored. 91 and 81 are the
                        // same for AddressType 1 customer info. Empty and NULL emails are dropped,
                        // and rows arrive highest typ first, which the reader loop relies on.
                        cmd.CommandText = @"
SELECT idxWASActivation, typ, email
FROM 
(
	SELECT 
		a.idWASActivation as idxWASActivation,
		100 as typ,
		a.CPEMail as email
	FROM tblWASActivation a
	WHERE a.idWASActivation = @idWASAct
UNION
	SELECT 
		l.idxWASActivation,
		92 as typ,
		lea.PrimaryEmail as email
    FROM tblWASRequestActivationLink l 
	INNER JOIN tblWASRequest r ON l.idxWASRequest = r.idWASRequest
	INNER JOIN tblLinkedEMailAddress lea ON lea.LinkedEMail = r.EMail
	WHERE l.idxWASActivation = @idWASAct
	  AND lea.IsActiveLinkedEmail <> 0    
UNION 
	SELECT 
		l.idxWASActivation,
		82 as typ,
		r.Email as email
    FROM tblWASRequestActivationLink l 
	INNER JOIN tblWASRequest r ON l.idxWASRequest = r.idWASRequest
	WHERE l.idxWASActivation = @idWASAct
UNION
	SELECT 
		cia.idxWASActivation,
		91 as typ,
		lea.PrimaryEmail as email
	FROM tblCustomerInfoWASActivation cia 
	INNER JOIN tblCustomerInfo ci ON cia.idxCustomerInfo = ci.idCustomerInfo
	INNER JOIN tblLinkedEMailAddress lea ON lea.LinkedEMail = ci.EMail
	WHERE cia.idxWASActivation = @idWASAct
	  AND ci.AddressType = 1
	  AND lea.IsActiveLinkedEmail <> 0
UNION 
	SELECT 
		cia.idxWASActivation,
		81 as typ,
		ci.Email as email
	FROM tblCustomerInfoWASActivation cia 
	INNER JOIN tblCustomerInfo ci ON cia.idxCustomerInfo = ci.idCustomerInfo
	WHERE cia.idxWASActivation = @idWASAct
	  AND ci.AddressType = 1
) x 
where ifnull(x.email, '') <> ''
order by typ DESC;";

                        cmd.Connection = con;
                        cmd.Parameters.AddWithValue("@idWASAct", idWASActivation);

                        // Highest typ accepted so far; starting at 0 lets the first valid row in.
                        int usedType = 0;
                        using (MySqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                string email = reader.getStringFromReader("email", "");
                                int typ = (int)reader.getLongFromReader("typ", 0);
                                if (typ > 0)
                                {
                                    // Rows are sorted by typ descending, so this holds only for
                                    // rows sharing the top typ. Example: rows (100,a),(92,b) give
                                    // [a]; rows (92,b),(92,c),(81,d) give [b,c].
                                    if (usedType <= typ)
                                    {
                                        log.Debug(string.Format("Adding email {0} for type {1} for License Holder", email, typ));
                                        result.Add(email);
                                        usedType = typ;
                                    }
                                    else
                                    {
                                        log.Debug(string.Format("Ignoring email {0} for unimportant type {1} for License Holder", email, typ));
                                    }
                                }
                                else
                                {
                                    // A typ read as 0 or below, such as the default passed to
                                    // getLongFromReader, is logged and skipped.
                                    log.Warn(string.Format("getting License-Holder returns email {0} for invalid type {1}", email, typ));
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error getting LicenseHolder EMail for Activation"), ex);
            }
            return result;
        }

        /// <summary>
        /// Finds activations whose EntryKey equals serial. With an empty projectname the project
        /// filter is left out, so one serial may match rows in several projects. Returns null on
        /// failure.
        /// </summary>
        public static ASActivationAggregate getByKey(string connectionString, string serial, string projectname)
        {
            ASActivationAggregate result = null;

            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();
                    ASActivationService asas = new ASActivationService(con);
                    string qry = string.Format(@"SELECT * FROM tblWASActivation WHERE EntryKey = @serial {0};", string.IsNullOrEmpty(projectname) ? string.Empty : " AND Projectname = @pname");
                    DynamicParameters dynamicParameters = new DynamicParameters();
                    dynamicParameters.Add("@serial", serial);
                    if (!string.IsNullOrEmpty(projectname))
                        dynamicParameters.Add("@pname", projectname);
                    result = asas.Repository.LoadByQuery(qry, dynamicParameters);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error getting Activations by key"), ex);
            }
            return result;
        }

        public static ASActivation getByID(string connectionString, int id)
        {
            ASActivation result = null;

            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();
                    ASActivationService asas = new ASActivationService(con);
                    string qry = string.Format(@"SELECT * FROM tblWASActivation WHERE idWASACtivation = {0};", id);
                    ASActivationAggregate aggregates = asas.Repository.LoadByQuery(qry);
                    // Returns the first matching row, or null when none matched or the load
                    // failed.
                    if (aggregates != null && aggregates.Count > 0)
                        result = aggregates[0];
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error getting Activations by ID"), ex);
            }
            return result;
        }

        /// <summary>
        /// Claims serial for ownerEMail by setting CPEMail on matching activations. Returns 0 on
        /// success, 3015 when nothing is found, 3008 when a save fails, 3010 when a match belongs
        /// to another address and 3999 on an exception.
        /// </summary>
        public static int addSerialInCP(string connectionString, string ownerEMail, string serial, string projectname = "")
        {
            int returnVal = 0;

            try
            {
                log.Debug(string.Format("Trying to add Serial {0}{1} for {2}...", serial, string.IsNullOrEmpty(projectname) ? "" : string.Format("(project {0})", projectname), ownerEMail));
                ASActivationAggregate activations = getByKey(connectionString, serial, projectname);
                // The warning does not stop processing: returnVal stays 0, so every match in every
                // project is claimed below. If getByKey returned null, Count throws and the catch
                // yields 3999.
                if (string.IsNullOrEmpty(projectname) && activations.Count > 1)
                {
                    log.Warn(string.Format("{0} serials have been found and no Project has been defined.", activations.Count));
                }
                else if (activations.Count == 0)
                {
                    log.Warn(string.Format("Serial {0} in Project {1} could not be found.", serial, projectname));
                    returnVal = 3015;
                }
                else
                {
                    log.Debug(string.Format("Serial {0} in Project {1} has been found.", serial, projectname));
                }
                if (returnVal == 0)
                {
                    // Each row is saved on its own connection and no shared transaction spans the
                    // loop, so a later failure does not undo earlier saves here.
                    foreach (ASActivation current in activations)
                    {
                        if (string.IsNullOrEmpty(current.CPEMail))
                        {
                            // Resetting to 0 clears a 3010 or 3008 from an earlier row, so with
                            // several matches the returned code depends on row order. A row owned
                            // by someone else followed by an unclaimed row returns 0.
                            returnVal = 0;
                            current.CPEMail = ownerEMail;
                            
                            if (save(connectionString, current))
                            {
                                log.Debug(string.Format("Serial {0} in Project {1} has been claimed by {2}", serial, projectname, ownerEMail));
                            }
                            else
                            {
                                log.Error(string.Format("Error saving serial {0} in Project {1} to be claimed by {2}", serial, projectname, ownerEMail));
                                returnVal = 3008;
                            }
                        }
                        else
                        {
                            // Ownership is compared case-insensitively via ToLower.
                            if (current.CPEMail.ToLower() == ownerEMail.ToLower())
                            {
                                log.Debug(string.Format("Serial {0} in Project {1} has been already claimed by {2}", serial, projectname, ownerEMail));
                            }
                            else
                            {
                                log.Warn(string.Format("Serial {0} in Project {1} has been already claimed by another owner {2}", serial, projectname, current.CPEMail));
                                returnVal = 3010;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error adding Serial in CP"), ex);
                returnVal = 3999;
            }
            return returnVal;
        }
    }
}
