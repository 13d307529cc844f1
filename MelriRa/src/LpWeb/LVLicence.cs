/*
 * Holds one licence as an in-memory tree of values: licence data by integer token, licence keys
 * and configs by name, and modules and signals by ID, each module carrying its own data, keys and
 * users. The add* methods set a value, clear its deleteTag and, when asked, reset Modifier and
 * LVChangeValue, while the getLVfor* methods fetch or create the same entries. readFrom fills the
 * tree from DpLicVal rows by grouptype and parttype, and storeTo writes it back with the same code
 * pairs. The fill* methods flatten the tree into a list of alternating name and value strings,
 * filtered by a mode.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Web;
using PelteLin.NET;
using MelriRa;
using log4net;
using ActivationServer.Domain.Aggregates;

namespace LpWeb {
    public class LVLicence {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Licence-wide values, looked up or created by integer token through getOrAdd.
		/// </summary>
		public LVItem licenceData = new LVItem();
        /// <summary>
        /// Each licence key is an item named after the key, with its value kept under token 1.
        /// </summary>
        public LVColl licenceKeys = new LVColl();
        public LVModules modules = new LVModules();
        public LVColl configs = new LVColl();
        /// <summary>
        /// Signals are keyed by ID and are reached here only through addSignalData and fillSignals.
        /// </summary>
        public LVSignals signals = new LVSignals();

        /// <summary>
        /// Returns false only when setting the fields throws; the getOrAdd lookup runs before the
        /// try, so an exception there reaches the caller instead.
        /// </summary>
        public bool addLicenceData(int token, string value, bool overwriteServerChanges) {
			bool ret = true;
			LV v =licenceData.getOrAdd(token);
			try {
				v.LVValue = value;
				v.deleteTag = false;
				// When overwriteServerChanges is set, Modifier goes back to 0 and LVChangeValue is
				// emptied; every add* method below repeats this reset.
				if( overwriteServerChanges) {
				    v.Modifier =0;
				    v.LVChangeValue ="";
				}
			}
			catch(Exception ex) {
				ret = false;
				log.Error("Error entering licence data",ex);
			}
			return ret;
		}
		
        /**
         * git or create an LV object with the given token value for licence data.
         * 
         * This LV object is returned either um be read (e.g. getValue() ) or to be altered (e.g. LVValue)
         */
		public LV getLVforLicenceData( int token) {
		    // Creates the entry as a side effect, so merely reading an unknown token adds it to
		    // licenceData.
		    return licenceData.getOrAdd(token);
		}


		/**
		 * adds a piece of data to the licence keys
		 * 
		 *@params key key for this data
		 *@params isVisible should this key been shown to the client?
		 *@params overwriteServerChanges should all internal "sent" values be deleted? 
		 */
		public bool addLicenceKey(string key, bool isVisible, bool overwriteServerChanges) {
			bool ret = true;
			// The key string is both the item name and the value stored under token 1; adding the
			// same key twice reuses that item.
			LVItem lvi = licenceKeys.getOrAddByName(key);
		    LV v = lvi.getOrAdd(1);
			try {
				v.LVValue = key;
				v.deleteTag = false;
				v.isVisible = isVisible;
				if( overwriteServerChanges) {
				    v.Modifier =0;
				    v.LVChangeValue ="";
				}
			}
			catch(Exception ex) {
				ret = false;
				log.Error("Error entering licence key",ex);
			}
			return ret;
		}
		
		
        /**
         * get or create an LV object for the licence key
         * 
         * This LV object is returned either um be read (e.g. getValue() ) or to be altered (e.g. LVValue)
         */
		public LV getLVforLicenceKey(string key) {
		    // As with licence data, looking up an unknown key creates it.
		    LVItem lvi = licenceKeys.getOrAddByName(key);
		    return lvi.getOrAdd(1);
		}
		
		public bool addModuleData(string moduleID, int token, string value, bool overwriteServerChanges) {
			bool ret = true;
			// An unknown moduleID creates a new module before its token entry is created.
			LVModule lvm= this.modules.getOrAddByID(moduleID);
			LV v = lvm.moduleData.getOrAdd(token);
			try {
				v.LVValue = value;
				v.deleteTag = false;
				if( overwriteServerChanges) {
				    v.Modifier =0;
				    v.LVChangeValue ="";
				}
			}
			catch(Exception ex) {
				ret = false;
				log.Error("Error entering module data",ex);
			}
			return ret;
		}

        /**
         * get or create an LV object for the module data
         * 
         * This LV object is returned either um be read (e.g. getValue() ) or to be altered (e.g. LVValue)
         */
		public LV getLVforModuleData(string moduleID, int token) {
			LVModule lvm= this.modules.getOrAddByID(moduleID);
			return lvm.moduleData.getOrAdd(token);
		}

		public bool addModuleKey(string moduleID, string key, bool isVisible, bool overwriteServerChanges) {
			bool ret = true;
			LVModule lvm= this.modules.getOrAddByID(moduleID);
			LVItem lvi = lvm.moduleKeys.getOrAddByName(key);
			LV v = lvi.getOrAdd(1);
			try {
				v.LVValue = key;
				v.deleteTag = false;
				v.isVisible = isVisible;
				if( overwriteServerChanges) {
				    v.Modifier =0;
				    v.LVChangeValue ="";
				}
			}
			catch(Exception ex) {
				ret = false;
				log.Error("Error entering module key",ex);
			}
			return ret;
		}


        /**
         * get or create an LV object for the module key
         * 
         * This LV object is returned either um be read (e.g. getValue() ) or to be altered (e.g. LVValue)
         */
		public LV getLVforModuleKey(string moduleID, string key) {
			LVModule lvm= this.modules.getOrAddByID(moduleID);
			LVItem lvi = lvm.moduleKeys.getOrAddByName(key);
			return lvi.getOrAdd(1);
		}

        /**
         * get or create an LV object for the module user data
         * 
         * This LV object is returned either um be read (e.g. getValue() ) or to be altered (e.g. LVValue)
         */
		public LV getLVforModuleUser(string moduleID, string user, int token) {
			// Token 1 of a module user holds the user name as written by addModuleUser; other
			// tokens carry further values for that user.
			LVModule lvm= this.modules.getOrAddByID(moduleID);
		    LVItem lvi = lvm.moduleUsers.getOrAddByName(user);
		    return lvi.getOrAdd(token);
		}

		/// <summary>
		/// Writes up to four tokens for one user: 1 the name, 2 the usertype, 3 isDeactivated as
		/// "True" or "False", 4 lastValidation; an empty string or a false useIsDeactivated leaves
		/// that token untouched.
		/// </summary>
		public bool addModuleUser(string moduleID, string user, string usertype, bool isDeactivated, bool useIsDeactivated, string lastValidation, bool overwriteServerChanges) {
			bool ret = true;
			LVModule lvm= this.modules.getOrAddByID(moduleID);
			LVItem lvi = lvm.moduleUsers.getOrAddByName(user);
			LV v = lvi.getOrAdd(1);
			try {
				v.LVValue = user;
				v.deleteTag = false;
				if( overwriteServerChanges) {
				    v.Modifier =0;
				    v.LVChangeValue ="";
				}
				
				// A null usertype or lastValidation throws here inside the try, so the method
				// returns false even though token 1 has already been updated.
				if( !usertype.Equals("")) {
				    v = lvi.getOrAdd(2);
				    v.LVValue = usertype;
				    v.deleteTag = false;
				    if( overwriteServerChanges) {
				        v.Modifier =0;
				        v.LVChangeValue ="";
				    }
				}
				if( useIsDeactivated) {
				    v = lvi.getOrAdd(3);
				    v.LVValue = Convert.ToString(isDeactivated);
				    v.deleteTag = false;
				    if( overwriteServerChanges) {
				        v.Modifier =0;
				        v.LVChangeValue ="";
				    }
				}
				if( !lastValidation.Equals("")) {
				    v = lvi.getOrAdd(4);
				    v.LVValue = lastValidation;
				    v.deleteTag = false;
				    if( overwriteServerChanges) {
				        v.Modifier =0;
				        v.LVChangeValue ="";
				    }
				}
			}
			catch(Exception ex) {
				ret = false;
				log.Error("Error entering module user",ex);
			}
			return ret;
		}
		
		/// <summary>
		/// Writes any token for the user, including 1 to 4, with none of the special handling in
		/// addModuleUser.
		/// </summary>
		public bool addModuleUserData(string moduleID, string user, int token, string value, bool overwriteServerChanges) {
			bool ret = true;
			LVModule lvm= this.modules.getOrAddByID(moduleID);
			LVItem lvi = lvm.moduleUsers.getOrAddByName(user);
			LV v = lvi.getOrAdd(token);
			try {
				v.LVValue = value;
				v.deleteTag = false;
				if( overwriteServerChanges) {
				    v.Modifier =0;
				    v.LVChangeValue ="";
				}
			}
			catch(Exception ex) {
				ret = false;
				log.Error("Error entering data for module user",ex);
			}
			return ret;
		}
		
		public LV getLVforConfig(string configname) {
		    LVItem co = this.configs.getOrAddByName(configname);
		    return co.getOrAdd(1);
		}
		
		/// <summary>
		/// Each use* flag decides whether its value is applied, so a call can, for example, change
		/// only visibility and leave the stored value alone.
		/// </summary>
		public bool addConfigData(string configname, string configvalue, bool useValue, bool isVisible, bool useIsVisible, bool isSystem, bool useIsSystem, int tag, bool useTag, bool overwriteServerChanges) {
			bool ret = true;
		    LVItem co = this.configs.getOrAddByName(configname);
		    LV v = co.getOrAdd(1);
			try {
				// The name is written even when no use* flag is set, so the call always creates
				// the config entry and clears its deleteTag.
				v.LVName = configname;
				v.deleteTag = false;
				if( useValue ) {
				    v.LVValue = configvalue;
				    // The overwrite reset runs only together with a new value; with useValue
				    // false, overwriteServerChanges has no effect.
				    if( overwriteServerChanges) {
				        v.Modifier =0;
				        v.LVChangeValue ="";
				    }
				}
				if( useIsVisible ) {
				    v.isVisible = isVisible;
				}
				if( useIsSystem ) {
				    v.isSystem = isSystem;
				}
				if( useTag ) {
				    v.Tag = tag;
				}
			}
			catch(Exception ex) {
				ret = false;
				log.Error("Error entering config data",ex);
			}
			return ret;
		}



		public bool addSignalData(string signalID, int token, string value, bool overwriteServerChanges) {
			bool ret = true;
			// Signal data is keyed by signal ID and then token, in the same way as module data.
			LVSignal lvs= this.signals.getOrAddByID(signalID);
			LV v = lvs.signalData.getOrAdd(token);
			try {
				v.LVValue = value;
				v.deleteTag = false;
				if( overwriteServerChanges) {
				    v.Modifier =0;
				    v.LVChangeValue ="";
				}
			}
			catch(Exception ex) {
				ret = false;
				log.Error("Error entering signal data",ex);
			}
			return ret;
		}
		
		
		/// <summary>
		/// Appends the token and the value as two consecutive strings for each entry whose
		/// useValue(mode) is true; entries filtered out add nothing.
		/// </summary>
		public void fillLicenceData(List<string> al, int mode) {
			foreach(LV v in licenceData.coll) {
			    if( v.useValue(mode)) {
			        al.Add(v.LVToken.ToString());
				    al.Add(v.getValue());
				}
			}
		}
		
		public void fillLicenceKeyData(List<string> al, int mode) {
			// The index starts at -1 and rises for every key item, whether or not it emits
			// anything, so the third item is always named KEY--K2; names follow collection order,
			// not the key text.
			int idx = -1;
			foreach(LVItem k in licenceKeys.coll) {
				idx++;
			    foreach(LV v in k.coll) {
			        if( v.useValue(mode)) {
						al.Add("KEY--K" + idx);
					    al.Add(v.getValue());
			        }
			    }
			}
		}

		/// <summary>
		/// Each module starts with the pair MID and its moduleID, then the module's own data, key
		/// and user output, so a module is listed even when the mode filters out all its values.
		/// </summary>
		public void fillModules(List<string> al, int mode) {
			foreach(LVModule lvm in this.modules.coll) {
				al.Add("MID");
				al.Add(lvm.moduleID);
				lvm.fillModuleData(al, mode);
				lvm.fillModuleKeyData(al, mode);
				lvm.fillModuleUserData(al, mode);
			}
		}

		public void fillSignals(List<string> al, int mode) {
			foreach(LVSignal lvs in this.signals.coll) {
				al.Add("SID");
				al.Add(lvs.signalID);
				lvs.fillSignalData(al, mode);
			}
		}

		/// <summary>
		/// Every config emits CID and its name, then five labelled pairs for each value that passes
		/// the mode; e.g. the first config yields 0--C1 name, 0--C2 value, 0--C3 visibility, 0--C4
		/// system flag, 0--C5 tag.
		/// </summary>
		public void fillConfigData(List<string> al, int mode) {
			int idx = -1;
			foreach(LVItem ct in this.configs.coll) {
				idx++;
				al.Add("CID");
				al.Add(ct.itemname);
				foreach(LV v in ct.coll) {
                    if(v.useValue(mode)) { // falls v in diesem Modus "unbrauchbar" ist, wird es uebersprungen, ansonsten wird verschickt...
					al.Add("" + idx + "--C1");
				    al.Add(v.LVName);
				    al.Add("" + idx + "--C2");
				    al.Add(v.getValue());
				    al.Add("" + idx + "--C3");
				    al.Add(v.isVisible.ToString());
				    al.Add("" + idx + "--C4");
				    al.Add(v.isSystem.ToString());
				    al.Add("" + idx + "--C5");
				    al.Add(v.Tag.ToString());
				    }
				}
			}
		}
		
		/**
		 * Read the data stored in the DpLicVal aggregate (which was read e.g. from the DB) into this object
		 */        
		public bool readFrom(DpLicValAggregate licvals) {
			bool ret = true;
			// An exception stops the remaining rows but keeps the values already taken over, and
			// the method returns false.
			try{
				foreach(ActivationServer.Domain.Entities.DpLicVal licval in licvals) {
					int gt = licval.Grouptype;
					int pt = licval.Parttype;
				    // Dispatch by group and part type: 0/0 licence data by token, 0/3 licence key
				    // by Partname, 1/1 module data, 1/4 module key, 1/5 module user by Partname
				    // and token, 2/2 config by Partname; other pairs are logged and skipped.
				    switch(gt) {
				        case 0:
					        switch(pt) {
					            case 0:
					            	{
						        		LV lv = this.getLVforLicenceData(licval.LVToken);
					        			lv.takeOver(licval);
					        		}
					                break;
					            case 3:
					            	{
						        		// Null and empty names or module IDs all map to the empty
						        		// string, so such rows share one entry.
						        		LV lv = this.getLVforLicenceKey(string.IsNullOrEmpty(licval.Partname)?"":licval.Partname);
					        			lv.takeOver(licval);
					        		}
					                break;
					            default: log.Error("Ignoring unknown parttype "+pt+" for Licence group from tblLicVal"); break;
					        }
					        break;
				        case 1:
					        switch(pt) {
					            case 1:
					            	{
						        		LV lv = this.getLVforModuleData(string.IsNullOrEmpty(licval.ModuleID)?"":licval.ModuleID, licval.LVToken);
					        			lv.takeOver(licval);
					        		}
					                break;
					            case 4:
					            	{
						        		LV lv = this.getLVforModuleKey(string.IsNullOrEmpty(licval.ModuleID)?"":licval.ModuleID, 
						        			string.IsNullOrEmpty(licval.Partname)?"":licval.Partname);
					        			lv.takeOver(licval);
					        		}
					                break;
					            case 5:
					            	{
						        		LV lv = this.getLVforModuleUser(string.IsNullOrEmpty(licval.ModuleID)?"":licval.ModuleID, 
						        			string.IsNullOrEmpty(licval.Partname)?"":licval.Partname, licval.LVToken);
					        			lv.takeOver(licval);
					        		}
					                break;
					            default: log.Error("Ignoring unknown parttype "+pt+" for Module group from tblLicVal"); break;
					        }
					        break;
				        case 2:
					        switch(pt) {
					            case 2:
					            	{
						        		LV lv = this.getLVforConfig(string.IsNullOrEmpty(licval.Partname)?"":licval.Partname);
					        			lv.takeOver(licval);
					        		}
					                break;
					            default: log.Error("Ignoring unknown parttype "+pt+" for Config group from tblLicVal"); break;
					        }
					        break;
				        default: log.Error("Ignoring unknown grouptype "+gt+" from tblLicVal"); break;
				    }
				}
			}
			catch(Exception ex) {
				ret = false;
				log.Error("Error building internal structure from DB-read LicVal", ex );
			}
			return ret;
		}
		
		/**
		 * Store the data from this object internally in the DpLicVal aggregate, which can then e.g. store it in the DB
		 */        
		public bool storeTo(DpLicValAggregate licvals) {
			bool ret = true;
			try{
				// createOrAdaptByLV runs only between setDelTag and setDelIfTagged, so the tags
				// set here are still in place when the final call reads them.
				licvals.setDelTag(); // remove existing licvals without need for an update later
				foreach(LV v in this.licenceData.coll) {
					licvals.createOrAdaptByLV(0, string.Empty, 0, string.Empty, v);
				}

				foreach(LVModule lvm in this.modules.coll) {
					foreach(LV v in lvm.moduleData.coll) {
						// Module data is written with parttype 1 and an empty part name, matching
						// the 1/1 case that readFrom handles.
						licvals.createOrAdaptByLV(1, lvm.moduleID, 1, string.Empty, v);
					}
					foreach(LVItem k in lvm.moduleKeys.coll) {
						foreach(LV v in k.coll) {
							// Keys and users pass their item name as the part name, which readFrom
							// later reads from Partname to find the entry.
							licvals.createOrAdaptByLV(1, lvm.moduleID, 4, k.itemname, v);
						}
					}
					foreach(LVItem u in lvm.moduleUsers.coll) {
						foreach(LV v in u.coll) {
							licvals.createOrAdaptByLV(1, lvm.moduleID, 5, u.itemname, v);
						}
					}
				}
				
				foreach(LVItem k in this.licenceKeys.coll) {
					foreach(LV v in k.coll) {
						licvals.createOrAdaptByLV(0, string.Empty, 3, k.itemname, v);
					}
				}

				foreach(LVItem c in this.configs.coll) {
					foreach(LV v in c.coll) {
						licvals.createOrAdaptByLV(2, string.Empty, 2, c.itemname, v);
					}
				}
				
				licvals.setDelIfTagged();
			}
			catch(Exception ex) {
				// On an exception the aggregate keeps whatever was adapted so far, and
				// setDelIfTagged is skipped.
				ret = false;
				log.Error("Error putting internal structure to LicVal for DB", ex );
			}
			return ret;
		}

		
		
		/**
		 * set deleteTag for the licence data, licence keys, modules and configs of this LVLicence object, including all their children
		 */
		public void deleteTagAll() {
		    licenceData.deleteTagAll();
		    licenceKeys.deleteTagAll();
		    modules.deleteTagAll();
		    configs.deleteTagAll();
		}
		
    }
}
