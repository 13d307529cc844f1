using System;
using log4net;
using PelteLin.NET;
using System.Reflection;

namespace SelvaLix.service
{
	/// <summary>
	/// Container for access lists
	/// </summary>
	public class AccessLists : PelteLinObjects
	{
		private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Read a Access list - direct access to PelteLinObject
		/// </summary>
		public new AccessList this[int idx] {
			get{return base[idx] as AccessList;}
			set{base[idx]=value;}
		}

		/// <summary>
		/// Read an access list by its name (not case sensitive)
		/// </summary>
		public AccessList this[string name] {
			get{
				// Returns the first list whose name matches ignoring case; null if none matches. A
				// null name throws.
				foreach (AccessList i in this)
				{
					if(i.getFieldByName("Name").AsString.ToLower()==name.ToLower()){
						return i;}
				}
				return null;
			}
		}
		
		/// <summary>
		/// Constructor, defines the table fields.
		/// </summary>
		public AccessLists():base( new AccessList().GetType()){
			FieldDefs.Tablename="tblAccessList";
			// Type holds one of AccessList.Type_Other, Type_IPAddress or Type_Project.
			FieldDefs.add("idAccessList", (int)DBTypes.DBInteger, (int)FieldDefs.DBPK_Autoinc, false);
			FieldDefs.add("Name", (int)DBTypes.DBString, 1, true, 40);
			FieldDefs.add("isBlacklist", (int)DBTypes.DBBoolean, 1, true, 40);
			FieldDefs.add("Internal", (int)DBTypes.DBBoolean, 1, true, 40);
			FieldDefs.add("Type", (int)DBTypes.DBInteger, 1, true, 40);
			FieldDefs.add("Created", (int)DBTypes.DBDate, 1, true);
			FieldDefs.add("CreatedBy", (int)DBTypes.DBString, 1, true, 40);
			FieldDefs.add("Modified", (int)DBTypes.DBDate, 1, true);
			FieldDefs.add("ModifiedBy", (int)DBTypes.DBString, 1, true, 40);
		}
		
		/// <summary>
		/// Reads the collection from the database via SQL-Statement and reads all lists for relations
		/// </summary>
		public override bool readCollFromDB(SJDBProperty dbp,string sDoSQL)
		{
			bool isOk=false;
			isOk=base.readCollFromDB(dbp, sDoSQL);
			if(isOk)
			{
				// Items of each list are loaded after the base read; a failed item read is only
				// logged in ReadItems and does not change the returned result.
				foreach(AccessList al in this){
					al.ReadItems(dbp);
				}
			}
			return isOk;
		}
		/// <summary>
		/// Assign the list elements to a user.
		/// </summary>
		public bool AssignToUser(SJDBProperty dbp, string idUser) { 
			bool retVal=true;
			try{
				// Stops at the first list that fails; lists before it stay assigned, as there is
				// no rollback.
				foreach (AccessList al in this){
					retVal = al.AssignToUser(dbp, idUser);
					if(!retVal)
						break; //beende Schleife.
				}
			} catch (Exception ex) {
				log.Error("AccessLists.AssigntoUser caused an excption:", ex);
				retVal=false;
			}
			return retVal;
		}
	}
}
