/*
 * Loads the license values of one value set into a cached aggregate and writes them back inside a
 * caller's transaction. readLicVals checks the id, runs a query through LoadByQuery and keeps the
 * result in _licvals. storeLicVals then walks that same aggregate. It deletes entries flagged for
 * deletion and saves the rest through new repositories bound to the caller's connection. So
 * readLicVals must run, or LicVals must be filled, before storeLicVals.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using PelteLin.NET.Dapper.Domain.Services;
using log4net;

using ActivationServer.DataAccess.Repositories;
using ActivationServer.Domain.Entities;
using ActivationServer.Domain.Aggregates;

namespace ActivationServer.Domain.Services
{
    public class DpLicValService : EntityService<DpLicValRepository, DpLicVal>
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Shared by readLicVals, LicVals and storeLicVals; it stays null until LicVals is first
        /// read or a load succeeds.
        /// </summary>
        private DpLicValAggregate _licvals;

        #region Construktoren
        public DpLicValService(IDbConnection con)
            : base(new DpLicValRepository(con))
        {
            _licvals = null;
        }
        #endregion


        #region Eigenschaften
        public DpLicValAggregate LicVals
        {
            get
            {
                // Creates an empty aggregate on first access, so values can be added before
                // anything is loaded.
                if (null == _licvals)
                {
                    _licvals = new DpLicValAggregate();
                }
                return _licvals;
            }
        }
        #endregion

        #region load and use objects
        /// <summary>
        /// Returns null instead of throwing when loading fails; the error is only logged.
        /// </summary>
        private DpLicValAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            DpLicValAggregate lvl = null;
            bool isOpenedConnection = false;

            try
            {
                // Records whether this call opened the connection, so a connection the caller
                // already opened is left open afterwards.
                if (ConnectionState.Closed == Repository.Connection.State)
                {
                    isOpenedConnection = true;
                    Repository.Connection.Open();
                }
                lvl = new DpLicValAggregate(Repository.LoadByQuery(qry, trans));
            }
            catch (Exception ex)
            {
                log.Error("Error loading DpLicVal by query", ex);
            }
            finally
            {
                if (isOpenedConnection)
                    Repository.Connection.Close();
            }

            return lvl;
        }

        private bool SaveInTrans(DpLicVal obj, IDbConnection con, IDbTransaction trans)
        {
            try
            {
                DpLicValRepository repos = new DpLicValRepository(con);
                if (repos.Save(obj, trans))
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                log.Error("Error saving LicVal object", ex);
                return false;
            }
        }

        /// <summary>
        /// Any exception from the repository is turned into a false result.
        /// </summary>
        public bool DeleteInTrans(DpLicVal obj, IDbConnection con, IDbTransaction trans)
        {
            try
            {
                DpLicValRepository repos = new DpLicValRepository(con);
                if (repos.Delete(obj, trans))
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region helper methods
        public bool readLicVals(SqlConnection con, String id)
        {
           long idValue;
           // A non-numeric id clears the cache and returns false, so only a parsed number reaches
           // the query text, e.g. "42" gives "idxLicValueSet = 42".
           if (!long.TryParse(id, out idValue))
           {
              _licvals = null;
              return false;
           }
           _licvals = LoadByQuery("select * from tblLicVal where idxLicValueSet = " + idValue);
           return (null != _licvals);
        }

        public bool storeLicVals(SqlConnection con, SqlTransaction trans)
        {
            bool noErr = true;
            try
            {
                // Results are combined with AND, so one failed item makes the call return false
                // while later items are still processed; a null _licvals throws here and is logged
                // and returned as false.
                foreach (DpLicVal lv in _licvals)
                {
                    if (lv.hasToBeDeleted())
                    {
                        noErr &= DeleteInTrans(lv, con, trans);
                    }
                    else
                    {
                        noErr &= SaveInTrans(lv, con, trans);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Error saving LicVals", ex);
                noErr = false;
            }
            return noErr;
        }
        #endregion
    }
}
