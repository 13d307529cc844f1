/*
 * Wraps each user row in a UserBO that also holds the user's access lists with their items and the
 * user's project assignments. UsersBO.readAllData fills a list of these objects from MySQL over
 * one connection, giving each user its access lists and projects. After changes in memory, a
 * UserBO writes itself back through its save methods. Each save method opens its own connection,
 * and some of them also run a transaction. The UserBO also tracks the time of the user's last
 * action, so a web request can be logged out after the user's own SessionTimeout.
 */
using System;
using System.Collections;
using MySql.Data.MySqlClient;
using PelteLinMySQL.NET;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Services;
using SelvaLix.service;

using log4net;
using System.Reflection;
using System.Web;
using System.Web.SessionState;
using AccessList = SelvaLix.Domain.Entities.AccessList;
using AccessListItem = SelvaLix.Domain.Entities.AccessListItem;

namespace SelvaLix.Domain.BObjects
{
    /// <summary>
    /// Holds one user together with that user's access lists and project assignments, all in
    /// memory. The load methods fill the collections, and the save methods persist them.
    /// </summary>
    public class UserBO
    {
        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public ASUser User { get; set; }
        public AccessListsBO AccessLists { get; set; }
        public ASProjectUserAggregate Projects { get; set; }
        /// <summary>
        /// Gives an empty string for the user named "supervisor". For anyone else it gives the
        /// Alias, or the Username when the Alias is null or empty.
        /// </summary>
        public string DBName {
            get {
                if (User.Username == "supervisor") return string.Empty;
                return string.IsNullOrEmpty(User.Alias) ? User.Username : User.Alias;
            }
        }
        /// <summary>
        /// DateTime.MinValue means no action has been recorded yet. timeoutSessionIfNec treats that
        /// as a first call.
        /// </summary>
        private DateTime lastActionAt = DateTime.MinValue;

        /// <summary>
        /// Starts with empty objects so that the properties are never null before loading.
        /// </summary>
        public UserBO() {
            User = new ASUser();
            AccessLists = new AccessListsBO();
            Projects = new ASProjectUserAggregate();
        }

        /// <summary>
        /// Loads the lists linked to this user through tblUserAccessList and loads the items of
        /// each list. The lists are appended to AccessLists without clearing it first, so
        /// User.idUser must be set before the call.
        /// </summary>
        public bool loadAccessLists(AccessListService alsvc, AccessListItemService alisvc)
        {
            AccessListAggregate als = alsvc.LoadByQuery(string.Format(@"
SELECT AL.* 
FROM tblAccessList AL
INNER JOIN tblUserAccessList UAL on UAL.idxAccessList = AL.idAccessList
WHERE UAL.idxUser = {0}",User.idUser), null);
            foreach(AccessList al in als)
            {
                AccessListBO alBO = new AccessListBO();
                alBO.AccessList = al;
                alBO.loadAccessListItems(alisvc);
                AccessLists.Add(alBO);
            }
            return true;
        }

        /// <summary>
        /// Replaces Projects with the user's rows from tblProjectUser. It then copies the name and
        /// description from the matching entry in allprojects, matched on project id.
        /// CanAccessProject and getProjectByProjectId compare Projectname, so they depend on this
        /// copy.
        /// </summary>
        public bool loadUserProjects(ASProjectUserService prjusvc, WebProjects allprojects)
        {
            Projects = prjusvc.LoadByQuery(string.Format(@"
SELECT PU.*
FROM tblProject P
INNER JOIN tblProjectUser PU ON PU.idxProject = P.idProject
WHERE PU.idxUser = {0}", User.idUser), null);
            // A project assignment whose id is missing from allprojects keeps whatever name fields
            // the query loaded.
            foreach(ASProjectUser pu in Projects)
            {
                foreach(WebProject p in allprojects)
                {
                    if(p.idProject == pu.idxProject)
                    {
                        pu.Projectname = p.Projectname;
                        pu.Projectdesc = p.ProjectDescription;
                        break;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes the user's access list links, then the user's project links, then the user row,
        /// all in one transaction. On any exception the error is logged, all three deletes are
        /// rolled back, and the method returns false. The objects in memory are left unchanged.
        /// </summary>
        public bool deleteMeWithAllData(string connstring)
        {
            bool bReturn = false;
            using (MySqlConnection conn = new MySqlConnection(connstring))
            {
                conn.Open();
                MySqlTransaction trans = conn.BeginTransaction();
                try {
                    SWUtilMySql.execQuery(conn, trans, string.Format(@"
DELETE FROM tblUserAccessList WHERE idxUser = {0}", User.idUser));
                    SWUtilMySql.execQuery(conn, trans, string.Format(@"
DELETE FROM tblProjectUser WHERE idxUser = {0}", User.idUser));
                    SWUtilMySql.execQuery(conn, trans, string.Format(@"
DELETE FROM tblUser WHERE idUser = {0}", User.idUser));
                    trans.Commit();
                    bReturn = true;
                }
                catch(Exception ex)
                {
                    log.Error("Error deleting User with all data", ex);
                    trans.Rollback();
                }
            }
            return bReturn;
        }

        /// <summary>
        /// Administrators and users flagged with AllProjects pass without any check. Everyone else
        /// needs an entry in Projects whose Projectname matches exactly, with case counted.
        /// </summary>
        public bool CanAccessProject(string projectname)
        {
            if (User.IsAdministrator || User.AllProjects) return true;

            foreach (ASProjectUser pu in Projects) {
                if (pu.Projectname == projectname) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Saves only the user row, without a transaction. A false result from the service is
        /// turned into an exception, which is caught and logged, so callers only see the returned
        /// bool.
        /// </summary>
        public bool save(string connectionString)
        {
            bool bReturn = false;
            using (MySqlConnection conn = new MySqlConnection(connectionString))
            {
                conn.Open();
                ASUserService svc = new ASUserService(conn);
                try
                {
                    if (svc.Save(User, null))
                    {
                        bReturn = true;
                    }
                    else
                    {
                        throw new Exception(string.Format("User {0} could not be stored.", User.Username));
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Error storing User.", ex);
                }
            }
            return bReturn;
        }

        /// <summary>
        /// Saves or deletes each project assignment on one connection, without a transaction, so
        /// entries that already succeeded stay written when a later one fails. A failing entry is
        /// logged and makes the result false, but the loop goes on. Entries that were deleted stay
        /// in Projects.
        /// </summary>
        public bool saveProjects(string connectionString)
        {
            bool bReturn = false;
            using (MySqlConnection conn = new MySqlConnection(connectionString))
            {
                conn.Open();
                ASProjectUserService svc = new ASProjectUserService(conn);
                try
                {
                    bReturn = true;
                    foreach (ASProjectUser pu in Projects)
                    {
                        // The user id is stamped on every entry before it is written, so entries
                        // added before the user had its id get the current one.
                        pu.idxUser = User.idUser;
                        if (pu.ToDelete) {
                            if (!svc.Delete(pu, null))
                            {
                                log.Error(string.Format("Error deleting ProjectUser {0}", pu.Projectdesc));
                                bReturn = false;
                            }
                        }
                        else {
                            if (!svc.Save(pu, null))
                            {
                                log.Error(string.Format("Error saving ProjectUser {0}", pu.Projectdesc));
                                bReturn = false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Error storing Projects for User.", ex);
                }
            }
            return bReturn;
        }

        /// <summary>
        /// Saves the user, each access list, each list's items and the user-to-list links in one
        /// transaction. The first failure throws, which rolls everything back and returns false.
        /// The user is saved first and each list is saved before its items, because the items and
        /// the link rows take their ids from those saved objects.
        /// </summary>
        public bool saveWithAccessLists(string connectionString)
        {
            bool bReturn = false;
            using (MySqlConnection conn = new MySqlConnection(connectionString))
            {
                conn.Open();
                ASUserService userSVC = new ASUserService(conn);
                AccessListService alSVC = new AccessListService(conn);
                AccessListItemService alisSVC = new AccessListItemService(conn);
                MySqlTransaction trans = conn.BeginTransaction();
                try
                {
                    if (userSVC.Save(User, trans))
                    {
                        foreach (AccessListBO albo in AccessLists)
                        {
                            if (!alSVC.Save(albo.AccessList, trans))
                            {
                                throw new Exception(string.Format("Error saving AccessList {0}", albo.AccessList.Name));
                            }
                            foreach (AccessListItem ali in albo.AccessListItems)
                            {
                                // An item saved for the first time only gets its parent's id here,
                                // after the list itself has been saved.
                                ali.idxAccessList = albo.AccessList.idAccessList;
                                // items the page no longer lists are deleted, as saveProjects does
                                if (ali.ToDelete ? !alisSVC.Delete(ali, trans) : !alisSVC.Save(ali, trans))
                                {
                                    throw new Exception(string.Format("Error saving AccessListItem for AccessList {0}", 
                                        albo.AccessList.idAccessList));    
                                }
                            }
                            // Inserts the user-to-list link only if it does not exist yet, so
                            // calling this again adds no duplicate rows. Argument {1} is the user
                            // id and {0} is the list id, in the column order idxUser,
                            // idxAccessList. A negative result from execQuery is treated as an
                            // error.
                            if (SWUtilMySql.execQuery(conn, trans, string.Format(@"
insert into tblUserAccessList (idxUser, idxAccessList) 
select {1}, {0} from dual where not exists 
(
    select * 
    from tblUserAccessList 
    where idxAccessList = {0} 
    and idxUser = {1}
);", albo.AccessList.idAccessList, User.idUser)) < 0) {
                                throw new Exception(string.Format(@"Error assigning AccessList {0} to user {1}",
                                    albo.AccessList.idAccessList, User.idUser));
                            }
                        }
                        trans.Commit();
                        bReturn = true;
                    }
                    else
                    {
                        throw new Exception(string.Format("User {0} could not be stored.", User.Username));
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Error storing User with AccessList", ex);
                    trans.Rollback();
                }
            }
            return bReturn;
        }

        /// <summary>
        /// Despite its name, this matches on Projectname, exactly and with case counted, and
        /// returns the first such entry or null.
        /// </summary>
        public ASProjectUser getProjectByProjectId(string projectname)
        {
            foreach (ASProjectUser pu in Projects)
            {
                if (pu.Projectname == projectname) { return pu; }
            }
            return null;
        }

        /// <summary>
        /// Adds an assignment for the given project to Projects in memory only; saveProjects writes
        /// it later. There is no check for an assignment that already exists.
        /// </summary>
        public bool addProject(string connectionString, WebProject prj)
        {
            bool bReturn = true;
            ASProjectUser pu = new ASProjectUser();
            try
            {
                pu.idxUser = User.idUser;
                // Looks up the project's id by its name, escaped for MySQL, and passes 0 as the
                // last argument of the lookup.
                pu.idxProject = SWUtilMySql.getIntegerByQuery(connectionString, string.Format(@"select idProject from tblProject where Projectname = '{0}'", MySqlHelper.EscapeString(prj.Projectname ?? "")), "idProject", 0);
                pu.Projectname = prj.Projectname;
                if (!string.IsNullOrEmpty(prj.ProjectDescription)) { pu.Projectdesc = prj.ProjectDescription; }
                Projects.Add(pu);
            }
            catch(Exception ex)
            {
                log.Error("User.AddProject causes an exception: ", ex);
                bReturn = false;
            }
            return bReturn;
        }

        /// <summary>
        /// Call this on each request. The first call only records the time. On later calls, if the
        /// user's SessionTimeout is greater than 0 and that many minutes have passed, the current
        /// URL is stored in the session under "OriginURL" and the browser is sent to the logout
        /// page. Example: with SessionTimeout 20 and a last action at 10:00, a request at 10:25
        /// gives 25 ≥ 20 and redirects. A request at 10:15 only moves the last action time to
        /// 10:15.
        /// </summary>
        public void timeoutSessionIfNec(HttpSessionState session, HttpRequest request, HttpResponse response) {
            if (lastActionAt == DateTime.MinValue) {
                lastActionAt = DateTime.Now;
                return;
            }
            TimeSpan ts = DateTime.Now - lastActionAt;
			// A SessionTimeout of 0 or less never times out. On a redirect the last action time is
			// not updated.
			if (User.SessionTimeout > 0 && ts.TotalMinutes >= User.SessionTimeout) {
				session.Add("OriginURL", request.Url.OriginalString);
                response.Redirect("Login.aspx?doLogout=true");
			}
			else {
				lastActionAt = DateTime.Now;
			}
		}
        /// <summary>
        /// Turns the user's date format into .NET format letters by lower-casing Y and D. For
        /// example, "DD.MM.YYYY" becomes "dd.MM.yyyy". Other letters are left as they are, and a
        /// null DateFormat throws.
        /// </summary>
        public string DateFormatForConversion {
            get { return User.DateFormat.Replace("Y", "y").Replace("D", "d"); }
        }
    }

    /// <summary>
    /// An ArrayList of UserBO objects with typed lookups by position, user name, id and alias.
    /// </summary>
    public class UsersBO : ArrayList
    {
        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns null when the element at that position is not a UserBO.
        /// </summary>
        new public UserBO this[int index] {
            get { return base[index] as UserBO; }
            set { base[index] = value; }
        }
        /// <summary>
        /// The getter compares names ignoring case and returns the first match or null. The setter
        /// compares names exactly, with case counted, and replaces every match. An unknown name
        /// adds nothing.
        /// </summary>
        public UserBO this[string username]
        {
            get 
            {
                log.Debug(string.Format("Looking for user {0} in collection with {1} items...", username, Count));
                UserBO userBo;
                for (int i = 0; i < Count; i++)
                {
                    userBo = this[i];
                    if (userBo.User.Username.ToLower() == username.ToLower())
                    {
                        log.Debug(string.Format("User {0} has been found.", username));
                        return userBo;
                    }
                }
                log.Debug(string.Format("User {0} could not been found.", username));
                return null;
            }
            set
            {
                for (int i = 0; i < Count; i++)
                {
                    if (this[i].User.Username == username)
                    {
                        this[i] = value;
                    }
                }
            }
        }
        /// <summary>
        /// Loads every row of tblUser and builds one UserBO for each, with its access lists and
        /// projects, all over one connection. Exceptions are logged and not rethrown, so a failure
        /// in the middle can leave the list partly filled.
        /// </summary>
        public void readAllData(string connectionString, WebProjects allprojects)
        {
            try
            {
                log.Debug(string.Format("Loading all user data from database..."));
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    ASUserService userSVC = new ASUserService(conn);
                    AccessListService alSVC = new AccessListService(conn);
                    AccessListItemService alisSVC = new AccessListItemService(conn);
                    ASProjectUserService prjuSVC = new ASProjectUserService(conn);
                    ASUserAggregate users = userSVC.LoadByQuery("Select * from tblUser", null);
                    // The list is cleared only after the user query has returned, so if that query
                    // throws, the old contents stay in place.
                    Clear();
                    foreach (ASUser u in users)
                    {
                        UserBO userBO = new UserBO();
                        userBO.User = u;
                        if (false == userBO.loadAccessLists(alSVC, alisSVC)) {
                            log.Error(string.Format("Error loading AccessList for user {0}", userBO.User.Username));
                        }
                        if (false == userBO.loadUserProjects(prjuSVC, allprojects)) {
                            log.Error(string.Format("Error loading UserProjects for user {0}", userBO.User.Username));
                        }
                        this.Add(userBO);
                        log.Debug(string.Format("Added user  {0} to list, now containing {1} items.", userBO.User.Username, Count));
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Error reading all user data", ex);
            }
        }

        /// <summary>
        /// Compares the id as a string, so "7" matches but "07" does not.
        /// </summary>
        public UserBO getByID(string id) {
            foreach (UserBO oUser in this) {
				if (oUser.User.idUser.ToString() == id)
					return oUser;
			}
			return null;
		}

        /// <summary>
        /// Compares aliases exactly, with case counted. A null alias argument matches the first
        /// user whose Alias is null.
        /// </summary>
        public UserBO getByAlias(string alias)
        {
            foreach (UserBO oUser in this) {
				if (oUser.User.Alias == alias)
					return oUser;
			}
			return null;
        }
    }
}
