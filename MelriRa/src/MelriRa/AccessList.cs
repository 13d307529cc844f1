/*
 * Represents one access list row together with its child items. ReadItems loads the items that
 * belong to this list's idAccessList, storeInRecord saves the list and then its items, and
 * AssignToUser links the list to a user.
 */
using System;
using System.Reflection;
using System.Web.UI.HtmlControls;

using PelteLin.NET;

using log4net;

using MelriRa;


namespace MelriRa {
	/// <summary>
	/// Entityklasse für die Tabelle tblAccessList
	/// </summary>
	public class AccessList : PelteLinObject {
		private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public const int Type_Other = 0;
        public const int Type_IPAddress = 1;
        public const int Type_Project = 2;

        private AccessListItems accListItems = null;

        public AccessListItems AccessListItems {
            get { return accListItems; }
            set { accListItems = value; }
        }

		public AccessList() : base() {
            this.accListItems = new AccessListItems();
		}

        public bool ReadItems(SJDBProperty dbp) {
            try {
                // Reads the item rows whose idxAccessList equals this list's id; failures are
                // logged and reported as false.
                this.accListItems.readCollFromDB(dbp, "select * from tblAccessListItem where idxAccessList = " + getFieldByName("idAccessList").AsString);
                return true;
            } catch (Exception ex) {
                log.Error("AccessList.ReadItems for id " + getFieldByName("idAccessList").AsString + " caused an exception:", ex);
                return false;
            }
        }

        public override bool storeInRecord(SJDBProperty dbp) {
            // Items are linked to the parent id and stored only after the parent record is stored,
            // and not at all if that fails; the result is false if either step fails.
            bool ret = base.storeInRecord(dbp);
            if (ret) {
                this.accListItems.integrateToFamily("idxAccessList", getFieldByName("idAccessList").AsString);
                ret = this.accListItems.storeCollInDB(dbp);
            }
            return ret;
        }

        public bool AssignToUser(SJDBProperty dbp, string idUser) {
            int userId;
            // A non-numeric idUser returns false before any SQL is built, so only an integer
            // reaches the statement.
            if (!int.TryParse(idUser, out userId)) {
                return false;
            }
            // The if not exists guard makes repeated calls add at most one link row for each user
            // and list.
            string sql = "if not exists (select * from tblUserAccessList where idxAccessList = " + getFieldByName("idAccessList").AsString
                       + " and idxUser = " + userId + ") insert into tblUserAccessList (idxUser, idxAccessList) values (" + userId
                       + ", " + getFieldByName("idAccessList").AsString + ")";
            return dbp.execQuery(sql);
        }
    }
}
