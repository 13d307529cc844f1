using System;
using log4net;
using PelteLin.NET;
using System.Reflection;

namespace SelvaLix.service {	
	/// <summary>
	/// A list of access criteria
	/// </summary>
	public class AccessList : PelteLinObject{
		private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		
		public const int Type_Other = 0;
		public const int Type_IPAddress = 1;
		public const int Type_Project = 2;
		
		/// <summary>
		/// Collection of list items within the list
		/// </summary>
		private AccessListItems accListItems = null;
		public AccessListItems AccessListItems{
			get{return accListItems;}
			set{accListItems=value;}
		}

		public AccessList(){
			accListItems = new AccessListItems();
		}
		
		/// <summary>
		/// Loads all items of the list - necessary aftewr reading from database (db.LoadColl()).
		/// For performance reason, items are not automatically loaded in LoadColl()...
		/// </summary>
		/// <param name="dbp">DBProperty</param>
		/// <returns>bool</returns>
		public bool ReadItems(SJDBProperty dbp) {
			// The id is put straight into the SQL text, so it must be the numeric key of a list
			// already read from or stored in the database.
			try {
				accListItems.readCollFromDB(dbp, 
					"select * from tblAccessListItem where idxAccessList = "+this.getFieldByName("idAccessList").AsString);
				return true;
			} catch (Exception ex) {
				log.Error("AccessList.ReadItems for id "+this.getFieldByName("idAccessList").AsString+" caused an exception:", ex);
				return false;
			}
		}

		/// <summary>
		/// saves the item &amp; all items that are part of this item to the database
		/// </summary>
		/// <param name="dbp">the database property object</param>
		public override bool storeInRecord(SJDBProperty dbp)
		{
			bool isOk=false;
			// Items are stored only after the list itself, because they need the list's
			// idAccessList, which is set when the list is stored.
			isOk=base.storeInRecord(dbp);
			if(isOk)
			{	//Put ID to items...
				// Copies the list id into every item's idxAccessList before they are saved.
				accListItems.integrateToFamily("idxAccessList", getFieldByName("idAccessList").AsString);
				//now store items in coll.
				isOk=accListItems.storeCollInDB(dbp);
			}

			return isOk;
		}

		public bool AssignToUser(SJDBProperty dbp, string idUser) { 
			int userId;
			// A non-numeric user id gives false with no database call, and only the parsed number
			// goes into the SQL.
			if(!int.TryParse(idUser, out userId))
				return false;
			// The "if not exists" guard makes the assignment idempotent: calling it twice adds no
			// duplicate link row.
			string query="if not exists (select * from tblUserAccessList where idxAccessList = "+
				this.getFieldByName("idAccessList").AsString+
				" and idxUser = "+userId.ToString()+") "+
				"insert into tblUserAccessList (idxUser, idxAccessList) values ("+
				userId.ToString()+", "+this.getFieldByName("idAccessList").AsString+")";
			return dbp.execQuery(query);
		}
	}
}
