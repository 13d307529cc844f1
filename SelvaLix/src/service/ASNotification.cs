/*
 * Decides whether one notification read from XML applies to a given user right now and, if it
 * does, fills in its settings, target projects and language texts. ReadFromXml is the entry point:
 * it checks the time window, then the admin restriction, then the per-user list, then queries the
 * MySQL table tblUserNotification for earlier showings or rejections, and only then gathers
 * projects and texts. Its boolean result says whether the notification is kept for this user; some
 * properties may already be set when it returns false. Any exception while reading is logged and
 * turns into false.
 */
using System;
using System.Collections;
using System.Xml;
using SelvaLix.Domain.Entities;
using SelvaLix.Impl;
using MySql.Data.MySqlClient;
using PelteLinMySQL.NET;

namespace SelvaLix.service
{
    public class ASNotification : PelteLinObject
    {
        /// <summary>
        /// These values are matched case-sensitively by the switch in ReadFromXml; any other
        /// ShowType string skips the database check.
        /// </summary>
        public const String ShowType_Once = "once";
        public const String ShowType_Always = "always";
        public const String ShowType_Rejectable = "rejectable";

        bool bAdminOnly;
        String sId;
        String sShowType;
        DateTime dtNotifyFrom;
        DateTime dtNotifyTo;
        bool bDisableProjectUpload;
        ArrayList alProjects;
        ASNotificationUsers users;
        ASNotificationLanguages languages;

        public String Id
        {
            get { return (this.sId); }
            set { this.sId = value; }
        }

        public String ShowType
        {
            get { return (this.sShowType); }
            set { this.sShowType = value; }
        }

        public bool AdminOnly
        {
            get { return (this.bAdminOnly); }
            set { this.bAdminOnly = value; }
        }

        public DateTime NotifyFrom
        {
            get { return (this.dtNotifyFrom); }
            set { this.dtNotifyFrom = value; }
        }

        public DateTime NotifyTo
        {
            get { return (this.dtNotifyTo); }
            set { this.dtNotifyTo = value; }
        }

        public bool DisableProjectUpload
        {
            get { return (this.bDisableProjectUpload); }
            set { this.bDisableProjectUpload = value; }
        }


        public ArrayList Projects
        {
            get { return (this.alProjects); }
            set { this.alProjects = value; }
        }

        public ASNotificationUsers Users
        {
            get { return (this.users); }
            set { this.users = value; }
        }

        public ASNotificationLanguages Languages
        {
            get { return (this.languages); }
            set { this.languages = value; }
        }

        /// <summary>
        /// Both dates stay at MinValue until ReadFromXml sets them, and the show type starts as
        /// once.
        /// </summary>
        public ASNotification()
        {
            this.bAdminOnly = false;
            this.sId = string.Empty;
            this.sShowType = ASNotification.ShowType_Once;
            this.dtNotifyFrom = DateTime.MinValue;
            this.dtNotifyTo = DateTime.MinValue;
            this.bDisableProjectUpload = false;
            this.alProjects = new ArrayList();
            this.users = new ASNotificationUsers();
            this.languages = new ASNotificationLanguages();
        }

        /// <summary>
        /// Each stage can only turn the result from true to false, so later stages run only for a
        /// notification that is still visible; entries are appended to the existing Projects and
        /// Languages lists.
        /// </summary>
        public bool ReadFromXml(ASUser user, XmlDocument doc, XmlNode notification, XmlNamespaceManager nsManager, String connectionString)
        {
            bool bReturn = true;
            try
            {
                // A missing NotifyFrom defaults to MinValue, written in the sortable "s" format so
                // Convert.ToDateTime can parse it back.
                this.NotifyFrom = Convert.ToDateTime(XMLSupport.ReadNode(doc, notification, "n:NotifyFrom", DateTime.MinValue.ToString("s"), nsManager, true));
                // A missing NotifyTo defaults to MaxValue, which gives the notification no end.
                this.NotifyTo = Convert.ToDateTime(XMLSupport.ReadNode(doc, notification, "n:NotifyTo", DateTime.MaxValue.ToString("s"), nsManager, true));

                // Both bounds are inclusive; outside the window nothing else, not even the Id, is
                // read.
                if ((this.NotifyFrom <= DateTime.Now) && (this.NotifyTo >= DateTime.Now))
                {
                    this.Id = XMLSupport.ReadAttribute(doc, notification, "id", string.Empty);
                    // This value may still be replaced by a per-user show type further down.
                    this.ShowType = XMLSupport.ReadNode(doc, notification, "n:ShowType", ShowType_Once, nsManager, true);
                    this.DisableProjectUpload = Convert.ToBoolean(XMLSupport.ReadNode(doc, notification, "n:DisableProjectUpload", "false", nsManager, true));
                    this.AdminOnly = Convert.ToBoolean(XMLSupport.ReadNode(doc, notification, "n:AdminOnly", "false", nsManager, true));
                    // The admin restriction is checked before the user list, so an admin-only
                    // notification never reaches a non-admin even if the list names them.
                    if (this.AdminOnly && !user.IsAdministrator)
                    {
                        bReturn = false; // Notifications for administrators only and this user is not an admin
                    }
                    else
                    {
                        // Ergehen geht an den User?
                        this.Users.ReadFromXml(doc, notification.SelectSingleNode("n:Users", nsManager), nsManager);
                        // The indexer is keyed by user name; a null result means the user is not
                        // listed.
                        ASNotificationUser notificationUser = this.Users[user.Username];
                        // An unlisted user is accepted only when the list applies to all users,
                        // and a listed user marked Ignore is always rejected; for example All
                        // false and user unlisted gives false, All true and user listed with
                        // Ignore also gives false.
                        if ((notificationUser == null) && !this.Users.All || ((notificationUser != null) && notificationUser.Ignore))
                        {
                            bReturn = false; // Nachricht ist nicht für unseren Nutzer bestimmt
                        }
                        else
                        {
                            // An empty per-user show type keeps the notification-wide value.
                            if ((notificationUser != null) && !String.IsNullOrEmpty(notificationUser.ShowType))
                            {
                                this.ShowType = notificationUser.ShowType;
                            }

                            // Wurde dieser User schon benachrichtigt und ist die Nachricht nur einmalig auszugeben oder 
                            //        wurde die Nachricht schon abgelehnt
                            // dann gehört die Notification nicht zu den Nachrichten, die hier ausgegeben werden sollen.
                            bool bCheck = false;
                            String sqlCheck = String.Empty;
                            // The Id comes from XML and is escaped before being spliced into the
                            // SQL text below.
                            String escapedId = MySqlHelper.EscapeString(this.Id ?? String.Empty);
                            // For always, or any unrecognised value, bCheck stays false and no
                            // query runs.
                            switch (this.ShowType)
                            {
                                case ASNotification.ShowType_Always:
                                    // nothing  to do, only one entry per notification per user will be made, but the message will be shown everytime the user uploads a project
                                    break;

                                case ASNotification.ShowType_Once:
                                    bCheck = true;
                                    // For once, any stored row for this user and notification
                                    // hides it, whether or not it was rejected.
                                    sqlCheck = "select count(*) as anz from tblUserNotification where idxUser = " + user.idUser.ToString() + " and NotificationId = '" + escapedId + "'";
                                    break;

                                case ASNotification.ShowType_Rejectable:
                                    bCheck = true;
                                    // For rejectable, only rows with a non-zero Rejected flag hide
                                    // it; ifnull makes a NULL flag count as not rejected.
                                    sqlCheck = "select count(*) as anz from tblUserNotification where idxUser = " + user.idUser.ToString() + " and NotificationId = '" + escapedId + "' and ifnull(Rejected, 0) <> 0";
                                    break;
                            }

                            if (bCheck)
                            {
                                // The count is read from the anz column; any value above zero
                                // suppresses the notification.
                                long lCheck = SWUtilMySql.getLongByQuery(connectionString, sqlCheck, "anz", 0);
                                if (lCheck > 0)
                                {
                                    bReturn = false;
                                }
                            }

                            // Projects and language texts are collected only for a notification
                            // that is still visible after all checks.
                            if (bReturn)
                            {
                                // Projekte in denen diese Nachricht gezeigt werden soll
                                XmlNode projects = null;
                                XmlNodeList projectList = null;
                                projects = notification.SelectSingleNode("n:Projects", nsManager);
                                if (projects != null)
                                {
                                    projectList = projects.SelectNodes("n:Project", nsManager);
                                    foreach (XmlNode project in projectList)
                                    {
                                        // A Project element without a name attribute adds an empty
                                        // string.
                                        this.Projects.Add(XMLSupport.ReadAttribute(doc, project, "name", string.Empty));
                                    }
                                }

                                // Sprach abhängiger Nachrichtentext
                                projects = notification.SelectSingleNode("n:Languages", nsManager);
                                if (projects != null)
                                {
                                    projectList = projects.SelectNodes("n:Language", nsManager);
                                    foreach (XmlNode language in projectList)
                                    {
                                        ASNotificationLanguage lang = new ASNotificationLanguage();
                                        lang.ReadFromXml(doc, language, nsManager);
                                        this.Languages.Add(lang);
                                    }

                                    bool bFound = false;
                                    // A text matches when its code equals the user's language code
                                    // or is "en" (compared in lower case); for example a user with
                                    // a German setting and a notification holding only an "en"
                                    // text still counts as found.
                                    foreach (ASNotificationLanguage lang in this.languages)
                                    {
                                        if (lang.LanguageCode.ToLower() == LanguageCollection.Languages[user.Language].Code.ToLower() || lang.LanguageCode.ToLower() == "en")
                                        {
                                            bFound = true;
                                            break;
                                        }
                                    }
                                    if (!bFound)
                                    {
                                        ASNotification.log.Warn("The notification " + this.Id + " has no text specified for the language " + user.Language + "!");
                                    }
                                    // Without a Languages element this block is skipped and the
                                    // result stays true.
                                    bReturn = bFound;
                                }
                            }
                        }
                    }
                }
                else
                {
                    bReturn = false; // Nicht zum angegebenen Zeitpunkt
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as an unparsable date or boolean or a failed query, makes the
                // notification count as not applicable rather than stopping the caller.
                bReturn = false;
                ASNotification.log.Error("ASNotification.ReadFromXml caused an exception:", ex);
            }

            return (bReturn);
        }

        /// <summary>
        /// One logger is shared by all instances and named after the declaring type.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }

}
