/*
 * Loads notifications from an XML file into a searchable list and records, per user, when one has
 * been seen. ReadDueNotifications validates the file against a schema and loads it. It then lets
 * each ASNotification parse its own Notification element, keeping only those that parse.
 * ASNotificationLanguage and ASNotificationUsers read their own elements in the same way.
 * NotficationSeen looks up or creates the user's tblUserNotification row, saves it, and then drops
 * the notification from this list. The readers catch their own exceptions, log them and return
 * false instead of throwing.
 */
using log4net;
using System;
using System.Reflection;
using System.Xml;
using PelteLinMySQL.NET;
using SelvaLix.Impl;
using System.IO;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Services;

namespace SelvaLix.service {
  /// <summary>
  /// Typed list of ASNotification built on PelteLinObjects; the constructor passes the element type
  /// to the base through a throwaway instance's GetType().
  /// </summary>
  public class ASNotifications : PelteLinObjects {
    private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public ASNotifications()
      : base(new ASNotification().GetType()) {
    }

    public ASNotification this[int index] {
      get { return base[index] as ASNotification; }
      set { base[index] = value; }
    }

    /// <summary>
    /// Searches by Id and returns the first match, or null when nothing matches; the setter
    /// replaces only the first match and does nothing if the Id is absent.
    /// </summary>
    public ASNotification this[string id] {
      get {
        for (int i = 0; i < this.Count; i++) {
          if (this[i].Id == id) {
            return this[i];
          }
        }

        return null;
      }
      set {
        for (int i = 0; i < this.Count; i++) {
          if (this[i].Id == id) {
            this[i] = value;
            return;
          }
        }
      }
    }

    /// <summary>
    /// Returns false only when an exception occurs, such as a missing file or a schema mismatch;
    /// skipped Notification elements still leave the result true. Notifications added before an
    /// exception stay in the list, and earlier items are never cleared, so calling twice appends
    /// them again.
    /// </summary>
    public bool ReadDueNotifications(ASUser user, string notificationFile, string notificationSchema, string connectionString) {
      XmlDocument doc = new XmlDocument();
      bool ret = true;
      try {
        //1st: read file
        log.Debug("read notification file");
        // The schema check runs on the file path before Load, so a file that fails validation is
        // never parsed; both failure branches throw into the catch, which makes the method return
        // false.
        if (File.Exists(notificationFile)) {
          if (XMLSupport.ValidateXML(notificationFile, notificationSchema)) {
            //ok
          } else {
            throw new Exception("notification file doesn't fit to schema");
          }

          doc.Load(notificationFile);
        } else {
          throw new Exception("The specified notification file doesn't exist!");
        }

        // The Notification elements are in a namespace, so the XPath needs the prefix n bound to
        // it; the same manager is passed down so nested readers can use n: paths.
        XmlNamespaceManager nsManager = new XmlNamespaceManager(doc.NameTable);
        nsManager.AddNamespace("n", "http://www.mirage-systems.de/ActivationServer/4.0/Notification");
        XmlNodeList notifications = doc.SelectNodes("/n:Notifications/n:Notification", nsManager);
        foreach (XmlNode notification in notifications) {
          ASNotification theNotification = new ASNotification();
          // Only notifications whose ReadFromXml returns true are kept; the rest are dropped
          // without a log entry.
          if (theNotification.ReadFromXml(user, doc, notification, nsManager, connectionString)) {
            this.Add(theNotification);
          } else {
          }
        }
      } catch (Exception ex) {
        ret = false;
        log.Error("ASNotifications.ReadDueNotifications caused an exception:", ex);
      }

      return ret;
    }

    /// <summary>
    /// Marks notification id as seen or rejected for user. An existing row gets ChangeVal
    /// incremented and Rejected overwritten; otherwise a new row starts with ChangeVal 0. Only a
    /// successful save removes the notification from this list, so after a failed save it stays for
    /// another attempt. Errors are logged, not thrown, so callers cannot tell success from failure.
    /// </summary>
    public void NotficationSeen(string id, bool rejected, ASUser user, string connectionString) {
      try {
        ASNotification theNotification = this[id];
        // The id goes through MySqlHelper.EscapeString before it is placed between quotes, and a
        // null id becomes an empty string; user.idUser is inserted as its numeric text.
        string sql = "select * from tblUserNotification where idxUser = " + user.idUser + " and NotificationId = '" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(id ?? String.Empty) + "'";
        ASUserNotificationAggregate userNotifications = ASUserNotificationService.getByQuery(ASConfiguration.ConnectionString, sql);
        if (userNotifications != null) {
          ASUserNotification userNotification;
          // If the query returns several rows, only the first is updated.
          if (userNotifications.Count > 0) {
            userNotification = userNotifications[0];
            userNotification.ChangeVal += 1;
            userNotification.Rejected = rejected;
          } else {
            userNotification = new ASUserNotification();
            userNotification.idxUser = user.idUser;
            userNotification.NotificationId = id;
            userNotification.Rejected = rejected;
            userNotification.ChangeVal = 0;
          }

          if (ASUserNotificationService.save(ASConfiguration.ConnectionString, userNotification)) {
            Remove(id);
          } else {
            throw new Exception("Unable to store user notification in db!");
          }
        } else {
          throw new Exception("Unable to read user notification from db!");
        }
      } catch (Exception ex) {
        log.Error("ASNotifications.NotficationSeen caused an exception:", ex);
      }
    }


    /// <summary>
    /// Removes the first item whose Id matches; nothing happens when none does.
    /// </summary>
    private void Remove(string id) {
      for (int i = 0; i < this.Count; i++) {
        if (this[i].Id == id) {
          this.RemoveAt(i);
          return;
        }
      }
    }
  }

  /// <summary>
  /// One language variant of a notification: a language code checked against
  /// LanguageCollection.Languages, plus a title and a text, all empty until set.
  /// </summary>
  public class ASNotificationLanguage : PelteLinObject {
    private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private string sLanguageCode;
    private string sTitle;
    private string sNotificationText;

    public string LanguageCode {
      get { return sLanguageCode; }
      set {
        // The field is cleared before the search, so a rejected value leaves LanguageCode empty
        // instead of keeping the previous code. An empty value always throws, because the check
        // tests the stored field and not whether a match was found.
        sLanguageCode = String.Empty;
        foreach (Language lang in LanguageCollection.Languages) {
          if (lang.Code == value) {
            sLanguageCode = value;
            break;
          }
        }

        if (String.IsNullOrEmpty(sLanguageCode)) {
          throw new Exception("Unknown language code: " + value);
        }
      }
    }
    public string Title {
      get { return sTitle; }
      set { sTitle = value; }
    }
    public string NotificationText {
      get { return sNotificationText; }
      set { sNotificationText = value; }
    }

    public ASNotificationLanguage() {
      sLanguageCode = String.Empty;
      sTitle = String.Empty;
      sNotificationText = String.Empty;
    }

    /// <summary>
    /// An unknown code attribute makes the LanguageCode setter throw, and this catch turns it into
    /// false. Title and NotificationText then keep their previous values, because their assignments
    /// don't run.
    /// </summary>
    public bool ReadFromXml(XmlDocument doc, XmlNode lang, XmlNamespaceManager nsManager) {
      bool ret = true;
      try {
        LanguageCode = XMLSupport.ReadAttribute(doc, lang, "code", String.Empty);
        Title = XMLSupport.ReadNode(doc, lang, "n:Title", String.Empty, nsManager);
        NotificationText = XMLSupport.ReadNode(doc, lang, "n:NotificationText", String.Empty, nsManager);
      } catch (Exception ex) {
        ret = false;
        log.Error("ASNotificationLanguage.ReadFromXml caused an exception:", ex);
      }

      return ret;
    }
  }

  /// <summary>
  /// Typed list of ASNotificationLanguage with lookup by language code. The string indexer returns
  /// the first match or null, and its setter replaces only the first match, doing nothing when the
  /// code is absent.
  /// </summary>
  public class ASNotificationLanguages : PelteLinObjects {
    public ASNotificationLanguages()
      : base(new ASNotificationLanguage().GetType()) {
    }

    public ASNotificationLanguage this[int index] {
      get { return base[index] as ASNotificationLanguage; }
      set { base[index] = value; }
    }

    public ASNotificationLanguage this[string languageCode] {
      get {
        for (int i = 0; i < this.Count; i++) {
          if (this[i].LanguageCode == languageCode) {
            return this[i];
          }
        }

        return null;
      }
      set {
        for (int i = 0; i < this.Count; i++) {
          if (this[i].LanguageCode == languageCode) {
            this[i] = value;
            return;
          }
        }
      }
    }
  }

  /// <summary>
  /// One User entry in a notification's user list. A new entry is not ignored, has the show type
  /// once and has an empty username.
  /// </summary>
  public class ASNotificationUser : PelteLinObject
  {
    private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private string sUsername;
    private string sShowType;
    private bool bIgnore;

    public string Username { get { return sUsername; } set { sUsername = value; } }
    public string ShowType { get { return sShowType; } set { sShowType = value; } }
    public bool Ignore { get { return bIgnore; } set { bIgnore = value; } }

    public ASNotificationUser() {
      bIgnore = false;
      sShowType = "once";
      sUsername = String.Empty;
    }

    public bool ReadFromXml(XmlDocument doc, XmlNode user) {
      bool ret = true;
      try {
        // Convert.ToBoolean throws on text that is not a Boolean literal. The catch then returns
        // false, and Username and ShowType are not read.
        Ignore = Convert.ToBoolean(XMLSupport.ReadAttribute(doc, user, "ignore", "false", true));
        Username = XMLSupport.ReadAttribute(doc, user, "username", String.Empty);        
        ShowType = XMLSupport.ReadAttribute(doc, user, "showType", String.Empty, true);
      } catch (Exception ex) {
        ret = false;
        log.Error("ASNotificationUser.ReadFromXml caused an exception:", ex);
      }

      return ret;
    }
  }

  /// <summary>
  /// List of ASNotificationUser, plus an All flag taken from the users element.
  /// </summary>
  public class ASNotificationUsers : PelteLinObjects
  {
    private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private bool bAll;
    public bool All { get { return bAll; } set { bAll = value; } }
    public ASNotificationUser this[int index] {
      get { return base[index] as ASNotificationUser; }
      set { base[index] = value; }
    }

    public ASNotificationUser this[string username] {
      get {
        for (int i = 0; i < this.Count; i++) {
          if (this[i].Username == username) {
            return this[i];
          }
        }

        return null;
      }
      set {
        for (int i = 0; i < this.Count; i++) {
          if (this[i].Username == username) {
            this[i] = value;
            return;
          }
        }
      }
    }

    public ASNotificationUsers()
      : base(new ASNotificationUser().GetType()) {
        this.bAll = false;
    }

    /// <summary>
    /// Passes "true" as the default for the all attribute. Each n:User child is added even when its
    /// own ReadFromXml returned false, so such an entry may keep only partly read values. Existing
    /// entries are kept, so repeated calls append.
    /// </summary>
    public bool ReadFromXml(XmlDocument doc, XmlNode users, XmlNamespaceManager nsManager) {
      bool ret = true;
      try {
        All = Convert.ToBoolean(XMLSupport.ReadAttribute(doc, users, "all", "true"));
        XmlNodeList userList = users.SelectNodes("n:User", nsManager);
        foreach (XmlNode user in userList) {
          ASNotificationUser theUser = new ASNotificationUser();
          theUser.ReadFromXml(doc, user);
          this.Add(theUser);
        }
      } catch (Exception ex) {
        ret = false;
        log.Error("ASNotificationUsers.ReadFromXml caused an exception:", ex);
      }

      return ret;
    }

    /// <summary>
    /// Exact, case-sensitive comparison with each Username; gives the same answer as checking the
    /// string indexer for non-null.
    /// </summary>
    public bool Contains(string username) {
      foreach (ASNotificationUser user in this) {
        if (user.Username == username) {
          return true;
        }
      }

      return false;
    }
  }

  /// <summary>
  /// String values for the show type; Once equals the default that ASNotificationUser sets.
  /// </summary>
  public class ShowType
  {
    public const string Once = "once";
    public const string Always = "always";
    public const string Denieable = "deniable";
  }
}
