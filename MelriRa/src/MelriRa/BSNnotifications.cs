/*
 * Loads notifications from an XML file and keeps only those the given user should see now.
 * ASNotifications.ReadDueNotifications validates the file against a schema, loads it and hands
 * each Notification element to ASNotification.ReadFromXml. ReadFromXml checks the date window, the
 * admin flag, the per-user list read through ASNotificationUsers and ASNotificationUser, the show
 * type against tblUserNotification, and the available ASNotificationLanguage texts. Only
 * notifications that pass are added. NotficationSeen writes or updates the user's
 * tblUserNotification row, which later ReadFromXml calls query to hide "once" and rejected
 * "rejectable" notifications, and drops the notification from the collection.
 */
using System;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Collections;
using System.Data.Common;
using System.Web;
using System.Resources;

using PelteLin.NET;
using log4net;

namespace MelriRa{
	public class ASNotification : PelteLinObject{
		/// <summary>
		/// Show type values tested in ReadFromXml's switch. "always" has no case there, so it never
		/// hides a notification because of stored history.
		/// </summary>
		public const string ShowType_Once = "once";
		public const string ShowType_Always = "always";
		public const string ShowType_Rejectable = "rejectable";

		private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private bool bAdminOnly= false;
		private string sId= String.Empty;
		private string sShowType= ASNotification.ShowType_Once;
		/// <summary>
		/// Both dates start at MinValue; ReadFromXml replaces them, with MaxValue as the default
		/// end.
		/// </summary>
		private DateTime dtNotifyFrom= DateTime.MinValue;
		private DateTime dtNotifyTo= DateTime.MinValue;
		private ArrayList alProjects= new ArrayList();
		private ASNotificationUsers users= new ASNotificationUsers();
		private ASNotificationLanguages languages= new ASNotificationLanguages();

		public string Id{
			set{ this.sId= value; }
			get{ return this.sId; }
		}

		public string ShowType{
			set{ this.sShowType= value; }
			get{ return this.sShowType; }
		}

		public bool AdminOnly{
			set{ this.bAdminOnly= value; }
			get{ return this.bAdminOnly; }
		}

		public DateTime NotifyFrom{
			set{ this.dtNotifyFrom= value; }
			get{ return this.dtNotifyFrom; }
		}
		
		public DateTime NotifyTo{
			set{ this.dtNotifyTo= value; }
			get{ return this.dtNotifyTo; }
		}
		
		public ArrayList Projects{
			set{ this.alProjects= value; }
			get{ return this.alProjects; }
		}
		
		public ASNotificationUsers Users{
			set{ this.users= value; }
			get{ return this.users; }
		}

		public ASNotificationLanguages Languages{
			set{ this.languages= value; }
			get{ return this.languages; }
		}
		
		public ASNotification(){
		}
		
		/// <summary>
		/// Returns true only if the notification should be shown to user now. Each failed check
		/// sets false and skips the checks after it, and any exception also gives false. Fields
		/// read before a check fails stay set on this object.
		/// </summary>
		public bool ReadFromXml(LPWASUser user, XmlDocument doc, XmlNode notification, XmlNamespaceManager nsManager, SJDBProperty dbp){
			bool bRet= true;

			try{
				// A missing NotifyFrom or NotifyTo defaults to MinValue or MaxValue in sortable
				// "s" format, so an element without dates is always in range.
				this.NotifyFrom= Convert.ToDateTime(XMLSupport.ReadNode(doc, notification, "n:NotifyFrom", DateTime.MinValue.ToString("s"), nsManager, true));
				this.NotifyTo= Convert.ToDateTime(XMLSupport.ReadNode(doc, notification, "n:NotifyTo", DateTime.MaxValue.ToString("s"), nsManager, true));

				// Both bounds are inclusive and are compared with local time.
				if((this.NotifyFrom <= DateTime.Now) && (this.NotifyTo >= DateTime.Now)){
					this.Id= XMLSupport.ReadAttribute(doc, notification, "id", String.Empty);
					this.ShowType= XMLSupport.ReadNode(doc, notification, "n:ShowType", ASNotification.ShowType_Once, nsManager, true);
					this.AdminOnly= Convert.ToBoolean(XMLSupport.ReadNode(doc, notification, "n:AdminOnly", "false", nsManager, true));
					
					// AdminOnly hides the notification from users whose IsAdministrator is false.
					if(this.AdminOnly && (!user.getFieldByName("IsAdministrator").AsBoolean)){
						bRet= false;
					}
					else{
						this.Users.ReadFromXml(doc, notification.SelectSingleNode("n:Users", nsManager), nsManager);
						// Looks up by exact, case-sensitive Username; the result is null when the
						// user is not listed.
						ASNotificationUser uSpecific= (ASNotificationUser)this.Users[user.getFieldByName("Username").AsString];
						// Hidden when the user is not listed and the list is not open to all, or
						// when the user's entry has ignore set. For example, all="false" with no
						// entry for this user returns false.
						if(((uSpecific == null) && (!this.Users.All)) || ((uSpecific != null) && (uSpecific.Ignore))){
							bRet= false;
						}
						else{
							// A per-user showType overrides the notification's own.
							// ASNotificationUser.ReadFromXml stores an empty string when the
							// attribute is missing, which keeps the notification's value.
							if((uSpecific != null) && (!String.IsNullOrEmpty(uSpecific.ShowType))){
								this.ShowType= uSpecific.ShowType;
							}
							
							bool bCheckUser= false;
							string sCheckQuery= String.Empty;							
							// once hides the notification after any stored row for this user and
							// id; rejectable hides it only after a row with non-zero Rejected;
							// other show types run no query.
							switch(this.ShowType){
								case ASNotification.ShowType_Once:
									bCheckUser= true;
									sCheckQuery+= "select count(*) as anz from tblUserNotification";
									sCheckQuery+= " where idxUser = " + user.getFieldByName("idUser").AsString;
									sCheckQuery+= " and NotificationId = N'" + this.sId.Replace("'", "''") + "'";
									break;
								case ASNotification.ShowType_Rejectable:
									bCheckUser= true;
									sCheckQuery+= "select count(*) as anz from tblUserNotification";
									sCheckQuery+= " where idxUser = " + user.getFieldByName("idUser").AsString;
									sCheckQuery+= " and NotificationId = N'" + this.sId.Replace("'", "''") + "'";
									sCheckQuery+= " and isnull(Rejected, 0) <> 0";
									break;
							}
							if(bCheckUser){
								int iAnz= dbp.getInt(sCheckQuery, "anz");
								if(iAnz > 0){
									bRet= false;
								}
							}
							
							// Project names are collected but do not affect the result.
							if(bRet){
								XmlNode projects= null;
								XmlNodeList allProjects= null;

								projects= notification.SelectSingleNode("n:Projects", nsManager);
								if(projects != null){
									allProjects= projects.SelectNodes("n:Project", nsManager);
									foreach(XmlNode proj in allProjects){
										this.Projects.Add(XMLSupport.ReadAttribute(doc, proj, "name", String.Empty));
									}
								}
								
								// The Languages element is optional; without it bRet stays true.
								// With it, the notification passes only if some language code
								// equals the user's language code or en, ignoring case.
								projects= notification.SelectSingleNode("n:Languages", nsManager);
								if(projects != null){
									allProjects= projects.SelectNodes("n:Language", nsManager);
									foreach(XmlNode proj in allProjects){
										ASNotificationLanguage lang= new ASNotificationLanguage();
										lang.ReadFromXml(doc, proj, nsManager);
										this.Languages.Add(lang);
									}
									
									bool bLang= false;
									foreach(ASNotificationLanguage lang in this.languages){
										// The user's Language field is a key into
										// MKLanguageCollection that yields its Code. For example,
										// a user whose language maps to "de" accepts a
										// notification that has de or en text.
										if((lang.LanguageCode.ToLower() == MKLanguageCollection.LanguageCollection.Languages[user.getFieldByName("Language").AsString].Code.ToLower()) || (lang.LanguageCode.ToLower() == "en")){
											bLang= true;
											break;
										}
									}
									if(!bLang){
										log.Warn("The notification " + this.Id + " has no text specified for the language " + user.getFieldByName("Language").AsString + "!");
									}									
									bRet= bLang;
								}
							}
						}
					}
				}
				else{
					bRet= false;
				}
			}
			catch(Exception ex){
				bRet= false;
				log.Error("ASNotification.ReadFromXml caused an exception:", ex);
			}
			return bRet;
		}
	}

	public class ASNotifications : PelteLinObjects{
		private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public ASNotifications() : base((new ASNotification()).GetType()){
		}
		
		public new ASNotification this[int index] { 
			get{ return base[index] as ASNotification; } 
			set{ base[index]= value; } 
		}

		/// <summary>
		/// Returns the first notification with this exact Id, or null. The setter replaces the
		/// first match and does nothing when none exists.
		/// </summary>
		public ASNotification this[string id] { 
			get{ 
				for(int i= 0; i < this.Count; i++){
					if(this[i].Id == id){
						return this[i];
					}
				}
				return null; 
			}
			set{ 
				for(int i= 0; i < this.Count; i++){
					if(this[i].Id == id){
						this[i]= value;
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// Returns false if the file is missing, fails schema validation or any step throws.
		/// Notifications added before an exception stay in the collection.
		/// </summary>
		public bool ReadDueNotifications(LPWASUser user, string notificationFile, string notificationSchema, SJDBProperty dbp){
			XmlDocument doc= new XmlDocument();
			// A null XmlResolver stops Load from fetching external resources such as DTDs.
			doc.XmlResolver= null;
			bool bRet= true;
			
			try{
				log.Debug("read notification file");
				if(File.Exists(notificationFile)){
					if(!XMLSupport.ValidateXML(notificationFile, notificationSchema)){
						throw new Exception("notification file doesn't fit to schema");
					}
					doc.Load(notificationFile);
				}
				else{
					throw new Exception("The specified notification file doesn't exist!");
				}
				
				XmlNamespaceManager nsManager = new XmlNamespaceManager(doc.NameTable);
				// Every XPath below uses the n prefix, so elements are found only in this
				// namespace.
				nsManager.AddNamespace("n", "http://www.vendor.example/ActivationServer/4.0/Notification");

				XmlNodeList notifications= doc.SelectNodes("/n:Notifications/n:Notification", nsManager);
				// Each Notification element gets a fresh object; elements that fail any check are
				// discarded.
				foreach(XmlNode notification in notifications){
					ASNotification not= new ASNotification();
					if(not.ReadFromXml(user, doc, notification, nsManager, dbp)){
						this.Add(not);
					}
				}
			}
			catch(Exception ex){
				bRet= false;
				log.Error("ASNotifications.ReadDueNotifications caused an exception:", ex);
			}
			return bRet;
		}
		
		/// <summary>
		/// Records that user saw, or rejected, notification id by updating an existing
		/// tblUserNotification row or creating one, then removes the id from this collection.
		/// Failures are logged and not rethrown, and the connection opened here is closed in
		/// finally.
		/// </summary>
		public void NotficationSeen(string id, bool rejected, LPWASUser user, SJDBProperty dbp){
			try{
				ASUserNotifications notifs= new ASUserNotifications();

				string sQuery= "select * from tblUserNotification";
				sQuery+= " where idxUser = " + user.getFieldByName("idUser").AsString;
				sQuery+= " and NotificationId = N'" + (id == null ? id : id.Replace("'", "''")) + "'";

				dbp.open();
				if(notifs.readCollFromDB(dbp, sQuery)){
					ASUserNotification notif;
					if(notifs.Count > 0){
						notif= notifs[0];
						// An existing row keeps its other fields and only Rejected is overwritten,
						// so a later call with rejected false clears an earlier rejection.
						notif.setChanged(true);
						notif.getFieldByName("Rejected").AsBoolean= rejected;
					}
					else{
						// initObject binds the new row to notifs before its fields are set.
						notif= new ASUserNotification();
						notif.initObject(notifs);
						notif.getFieldByName("idxUser").AsString= user.getFieldByName("idUser").AsString;
						notif.getFieldByName("NotificationId").AsString= id;
						notif.getFieldByName("Rejected").AsBoolean= rejected;
					}
					if(notif.storeInRecord(dbp)){
						// Removal happens only after a successful store, so a failed write leaves
						// the notification in the collection.
						this.Remove(id);
					}
					else{
						throw new Exception("Unable to store user notification in db!");
					}
				}
				else{
					throw new Exception("Unable to read user notification from db!");
				}
			}
			catch(Exception ex){
				log.Error("ASNotifications.NotficationSeen caused an exception:", ex);
			}
			finally{
				if(dbp.Open){
					dbp.close();
				}
			}
		}
		
		/// <summary>
		/// Removes only the first notification with this Id; with no match the collection is left
		/// as it is.
		/// </summary>
		private void Remove(string id){
			for(int i= 0; i < this.Count; i++){
				if(this[i].Id == id){
					this.RemoveAt(i);
					break;
				}
			}
		}
	}
	
	public class ASNotificationLanguage : PelteLinObject{
		private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private string sLanguageCode= String.Empty;
		private string sTitle= String.Empty;
		private string sNotificationText= String.Empty;

		/// <summary>
		/// Accepts only codes present in MKLanguageCollection, compared case-sensitively. An
		/// unknown code leaves the field empty and throws, which ReadFromXml catches and turns into
		/// false.
		/// </summary>
		public string LanguageCode{
			set{ 
				this.sLanguageCode= String.Empty; 
				foreach(MKLanguageCollection.Language lang in MKLanguageCollection.LanguageCollection.Languages){
					if(lang.Code == value){
						this.sLanguageCode= value;
						break;
					}
				}
				if(String.IsNullOrEmpty(this.sLanguageCode)){
					throw new Exception("Unknown language code: " + value);
				}
			}
			get{ return this.sLanguageCode; }
		}

		public string Title{
			set{ this.sTitle= value; }
			get{ return this.sTitle; }
		}

		public string NotificationText{
			set{ this.sNotificationText= value; }
			get{ return this.sNotificationText; }
		}

		public ASNotificationLanguage(){
		}

		/// <summary>
		/// If the code is rejected, Title and NotificationText are not read, yet
		/// ASNotification.ReadFromXml still adds the object to its list.
		/// </summary>
		public bool ReadFromXml(XmlDocument doc, XmlNode lang, XmlNamespaceManager nsManager){
			bool bRet= true;

			try{
				this.LanguageCode= XMLSupport.ReadAttribute(doc, lang, "code", String.Empty);
				this.Title= XMLSupport.ReadNode(doc, lang, "n:Title", String.Empty, nsManager);
				this.NotificationText= XMLSupport.ReadNode(doc, lang, "n:NotificationText", String.Empty, nsManager);
			}
			catch(Exception ex){
				bRet= false;
				log.Error("ASNotificationLanguage.ReadFromXml caused an exception:", ex);
			}
			return bRet;
		}
	}
	
	public class ASNotificationLanguages : PelteLinObjects{
		public ASNotificationLanguages() : base((new ASNotificationLanguage()).GetType()){
		}
		
		public new ASNotificationLanguage this[int index] { 
			get{ return base[index] as ASNotificationLanguage; } 
			set{ base[index]= value; } 
		}

		/// <summary>
		/// Returns the first exact match or null; the setter replaces only the first match.
		/// </summary>
		public ASNotificationLanguage this[string languageCode] { 
			get{ 
				for(int i= 0; i < this.Count; i++){
					if(this[i].LanguageCode == languageCode){
						return this[i];
					}
				}
				return null; 
			}
			set{ 
				for(int i= 0; i < this.Count; i++){
					if(this[i].LanguageCode == languageCode){
						this[i]= value;
						break;
					}
				}
			}
		}
	}
	
	public class ASNotificationUser : PelteLinObject{
		private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private string sUsername= String.Empty;
		private string sShowType= ASNotification.ShowType_Once;
		private bool bIgnore= false;
		
		public string Username{
			set{ this.sUsername= value; }
			get{ return this.sUsername; }
		}
		
		public string ShowType{
			set{ this.sShowType= value; }
			get{ return this.sShowType; }
		}
		
		public bool Ignore{
			set{ this.bIgnore= value; }
			get{ return this.bIgnore; }
		}
		
		public ASNotificationUser(){
		}
		
		public bool ReadFromXml(XmlDocument doc, XmlNode user){
			bool bRet= true;

			try{
				// ignore defaults to false, and showType defaults to an empty string, which
				// ASNotification.ReadFromXml treats as no override.
				this.Ignore= Convert.ToBoolean(XMLSupport.ReadAttribute(doc, user, "ignore", "false", true));
				this.Username= XMLSupport.ReadAttribute(doc, user, "username", String.Empty);
				this.ShowType= XMLSupport.ReadAttribute(doc, user, "showType", String.Empty, true);
			}
			catch(Exception ex){
				bRet= false;
				log.Error("ASNotificationUser.ReadFromXml caused an exception:", ex);
			}
			return bRet;
		}
	}

	public class ASNotificationUsers : PelteLinObjects{
		private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Set from the Users element's all attribute; ReadFromXml reads it as true when the
		/// attribute is absent.
		/// </summary>
		private bool bAll= false;
		
		public bool All{
			set{ this.bAll= value; }
			get{ return this.bAll; }
		}
		
		public new ASNotificationUser this[int index] { 
			get{ return base[index] as ASNotificationUser; } 
			set{ base[index]= value; } 
		}

		/// <summary>
		/// Returns the first entry with this exact, case-sensitive Username, or null. The setter
		/// replaces only that first entry.
		/// </summary>
		public ASNotificationUser this[string username] { 
			get{ 
				for(int i= 0; i < this.Count; i++){
					if(this[i].Username == username){
						return this[i];
					}
				}
				return null; 
			}
			set{ 
				for(int i= 0; i < this.Count; i++){
					if(this[i].Username == username){
						this[i]= value;
						break;
					}
				}
			}
		}

		public ASNotificationUsers() : base((new ASNotificationUser()).GetType()){
		}
		
		public bool ReadFromXml(XmlDocument doc, XmlNode users, XmlNamespaceManager nsManager){
			bool bRet= true;

			try{
				// A missing all attribute counts as true, so a list of users without all="false"
				// still shows the notification to everyone not marked ignore.
				this.All= Convert.ToBoolean(XMLSupport.ReadAttribute(doc, users, "all", "true"));
				XmlNodeList usersxml= users.SelectNodes("n:User", nsManager);
				foreach(XmlNode userxml in usersxml){
					ASNotificationUser user= new ASNotificationUser();
					// The entry is added whatever its ReadFromXml returns.
					user.ReadFromXml(doc, userxml);
					this.Add(user);
				}
			}
			catch(Exception ex){
				bRet= false;
				log.Error("ASNotificationUsers.ReadFromXml caused an exception:", ex);
			}
			return bRet;
		}
		
		/// <summary>
		/// Compares Username exactly and case-sensitively, like the string indexer.
		/// </summary>
		public bool Contains(string username){
			foreach(ASNotificationUser uItem in this){
				if(uItem.Username == username){
					return true;
				}
			}
			return false;
		}
	}

	public class ShowType{
		public const string Once = "once";
		public const string Always = "always";
		public const string Denieable = "deniable";
	}
}
