/*
 * Holds the access lists read from tblAccessList and gives typed access to them by position or by
 * name. It loads each list's items right after the lists themselves are read, and can assign every
 * list to a user in turn.
 */
using System;
using System.Web;
using System.Reflection;
using log4net;

using PelteLin.NET;
using MelriRa;


namespace MelriRa {
	/// <summary>
	/// Collection class for the table tblAccessList
	/// </summary>
	public class AccessLists : PelteLinObjects {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public AccessList this[int idx] {
            get {
                // The as cast yields null for an element that is not an AccessList, instead of
                // throwing.
                return base[idx] as AccessList;
            }
            set {
                base[idx] = value;
            }
        }

        public AccessList this[string name] {
            // Name lookup ignores case and returns the first match, or null when none matches; a
            // null name throws once at least one list is present.
            get {
                foreach (AccessList aclist in this) {
                    if (aclist.getFieldByName("Name").AsString.ToLower() == name.ToLower()) {
                        return aclist;
                    }
                }
                return null;
            }
        }

		public AccessLists() : base(new AccessList().GetType()) {
            FieldDefs.Tablename = "tblAccessList";
            FieldDefs.add("idAccessList", 3, 4, false);
            FieldDefs.add("Name", 200, 1, true, 40);
            FieldDefs.add("isBlacklist", 11, 1, true, 40);
            FieldDefs.add("Internal", 11, 1, true, 40);
            FieldDefs.add("Type", 3, 1, true, 40);
            FieldDefs.add("Created", 133, 1, true);
            FieldDefs.add("CreatedBy", 200, 1, true,40);
            FieldDefs.add("Modified", 133, 1, true);
            FieldDefs.add("ModifiedBy", 200, 1, true,40);
		}

        public override bool readCollFromDB(SJDBProperty dbp, string sDoSQL) {
            bool ret = base.readCollFromDB(dbp, sDoSQL);
            // Items are loaded only if the base read succeeds; each ReadItems result is ignored,
            // so a list whose items failed to load still counts as read.
            if (ret) {                
                foreach (AccessList aclist in this) {
                    aclist.ReadItems(dbp);
                }
            }
            return ret;
        }

        public bool AssignToUser(SJDBProperty dbp, string idUser) {
            bool ret = true;
            try {
                foreach (AccessList aclist in this) {
                    // Stops at the first list that fails; links already inserted for earlier lists
                    // remain in place.
                    ret = aclist.AssignToUser(dbp, idUser);
                    if (!ret) break;
                }
            } catch (Exception ex) {
                log.Error("AccessLists.AssigntoUser caused an excption:", ex);
                ret = false;
            }
            return ret;
        }
    }
}
