using System;
using System.Linq;
using PelteLin.NET.Dapper.Domain.Services;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Entities;
using log4net;
using System.Reflection;
using System.Data.SqlClient;
using PelteLin.NET.Dapper.Domain.Entities;
using PelteLin.NET.Dapper;
using System.Data;
using SelvaLix.Domain.Aggregates;

namespace SelvaLix.Domain.Services
{
	/// <summary>
	/// define Servicelayer functions and interface for the DpLicVal
	/// </summary>
	public class DpLicValService : EntityService<DpLicValRepository, DpLicVal>
	{
		/// <summary>
		/// The logger for this class
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private DpLicValAggregate _licvals = null;

		/// <summary>
		/// Constructor of the DpLicValService
		/// </summary>
		/// <param name="con">database connection</param>
		public DpLicValService(IDbConnection con) : base(new DpLicValRepository(con))
		{
            _licvals = null;
		}

		/// <summary>
		/// Get the licval aggregate
		/// </summary>
		public DpLicValAggregate LicVals
		{
			get
			{
				// The aggregate is created lazily, so LicVals never returns null, even after
				// readLicVals has cleared _licvals.
				if (_licvals == null)
				{
					_licvals = new DpLicValAggregate();
				}

				return _licvals;
			}
		}

		/// <summary>
		/// Loads DpLicVal objects by a user defined query
		/// </summary>
		/// <param name="qry">the query</param>
		/// <param name="trans">the transaction</param>
 		/// <returns>DPLicVals aggregate</returns>
		private DpLicValAggregate LoadByQuery(string qry, IDbTransaction trans = null)
		{
			DpLicValAggregate retlst = null;

			bool b_needToClose = false;

			try
			{
				// The connection is opened only if it was closed, and closed only if it was opened
				// here. A connection the caller opened stays open.
				if (Repository.Connection.State == ConnectionState.Closed)
				{
					b_needToClose = true;
					Repository.Connection.Open();
				}

                retlst = new DpLicValAggregate(Repository.LoadByQuery(qry, trans));
			}
			catch (Exception e)
			{
				// Errors are logged and null is returned. Callers treat null as a failed load.
				log.Error("Error loading DpLicVal by query",e);
			}
			finally
			{
				if(b_needToClose)
					Repository.Connection.Close();
			}

			return retlst;
		}

		/// <summary>
		/// Save a LicVal in a transaction
		/// </summary>
		/// <param name="obj">the LicVal to be saved</param>
		/// <param name="con">the database connection to use</param>
		/// <param name="trans">the transaction to use</param>
		/// <returns>true in case of success. Otherwise flase</returns>
		private bool SaveInTrans(DpLicVal obj, IDbConnection con, IDbTransaction trans)
		{
			try
			{
				// create a new repository instance with a dedicated connection
				DpLicValRepository rep = new DpLicValRepository(con);

				// The repository is built on the given connection, so the save uses the caller's
				// connection and transaction rather than the service's own.
				if (rep.Save<DpLicVal>(obj, trans))
				{
					return true;
				}

				return false;
			}
			catch (Exception e)
			{
				log.Error("Error saving LicVal object", e);
				return false;
			}
		}

		/// <summary>
		/// Delete a LicVal in a transaction
		/// </summary>
		/// <param name="obj">the LicVal to be deleted</param>
		/// <param name="con">the database connection to use</param>
		/// <param name="trans">the transaction to use</param>
		/// <returns>true in case of success. Otherwise flase</returns>
		public bool DeleteInTrans(DpLicVal obj, IDbConnection con, IDbTransaction trans)
		{
			try
			{
				// create a new repository instance with a dedicated connection
				DpLicValRepository rep = new DpLicValRepository(con);

				if (rep.Delete<DpLicVal>(obj, trans))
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

		public bool readLicVals(SqlConnection con, string id)
		{
			long idValue;
			// The id is parsed as a long before it goes into the SQL, so only digits reach the
			// query. Input that is not numeric clears the aggregate and returns false.
			if (!long.TryParse(id, out idValue))
			{
				_licvals = null;
				return false;
			}

			_licvals = this.LoadByQuery("select * from tblLicVal where idxLicValueSet = " + idValue.ToString());

			if (_licvals != null)
				return true;
			else
				return false;
		}

		public bool storeLicVals(SqlConnection con, SqlTransaction trans)
		{
			bool b_ret = true;

			try {
				// Each entry is deleted or saved according to its flag. The results are ANDed, so
				// one failure makes the whole call return false, but the remaining entries are
				// still processed. The caller decides whether to commit or roll back.
				foreach (DpLicVal retlic in _licvals)
				{
					if (retlic.hasToBeDeleted())
					{
						b_ret &= DeleteInTrans(retlic, con, trans);
					}
					else
					{
						b_ret &= this.SaveInTrans(retlic, con, trans);
					}
				}
			}catch(Exception ex)
			{
				log.Error("Error saving LicVals", ex);
				b_ret = false;
			}
			return b_ret;
		}
	}
}
