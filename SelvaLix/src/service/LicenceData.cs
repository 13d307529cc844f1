/*
 * Keeps licence values in memory as a tree of LV entries: licence data by token, licence keys by
 * name, modules with data, keys and users, configs by name, and signals by id. Each level finds
 * entries by linear search and creates missing ones, so lookups return an entry rather than null.
 * The add methods set a value and clear its deleteTag. The fill methods flatten the tree into
 * alternating tag and value strings, filtered by apply mode. readFrom and storeTo move licence
 * data, licence keys, modules and configs between the tree and a LicValAggregate.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Reflection;
using log4net;

using MySql.Data.MySqlClient;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.service
{
    #region // LV collections

    /// <summary>
    /// LV-structure for licence data storage:        LVToken + LVValue
    /// </summary>
    public class LV
    {
        /// <summary>
        /// Identifies the entry inside its LVItem. getOrAdd never creates a second entry with the
        /// same token.
        /// </summary>
        public int LVToken;
        /// <summary>
        /// The stored value. getValue returns it only while Modifier is 0.
        /// </summary>
        public string LVValue;
        public string LVName;
        /// <summary>
        /// A nonzero value marks a pending change. getValue then returns LVChangeValue, and
        /// useValue accepts the entry in allWhenApplied mode.
        /// </summary>
        public int Modifier;
        public string LVChangeValue;
        /// <summary>
        /// Emitted by the key and config fills. It is set by addLicenceKey, addModuleKey and
        /// addConfigData, or copied by takeOver.
        /// </summary>
        public bool isVisible;
        public bool isSystem;
        public int Tag;
        public DateTime LastApplied;

        public bool deleteTag = false;          // internal for storing/overwriting Licset from Server

        /// <summary>
        /// Decides whether the fill methods emit this entry. allWhenModified accepts every entry,
        /// allWhenApplied only entries with a nonzero Modifier, and any other mode value accepts
        /// none.
        /// </summary>
        public bool useValue(int mode)
        {
            // allWhenModified = 1     take always, if a modifier exists, take the new value
            // allWhenApplied = 2      take always, if a modifier exists and setdate is there, take the new value
            //                         (here no distinction for modder1/modder2)
            bool ok = (mode == (int)LicenceApplyDataMode.allWhenModified);
            ok = ok || ((mode == (int)LicenceApplyDataMode.allWhenApplied) && Modifier != 0);
            return ok;
        }

        /// <summary>
        /// Returns the pending change when Modifier is nonzero, otherwise the stored value. With
        /// Modifier 0, LVChangeValue is ignored even if it is set.
        /// </summary>
        public string getValue()
        {
            string val = "";

            if (Modifier != 0)
            {
                val = LVChangeValue;
            }
            else
            {
                val = LVValue;
            }

            return val;
        }
        /// <summary>
        /// Copies every field from a stored LicVal and turns null or empty strings into "", so
        /// later string use never meets null. deleteTag is left as it was.
        /// </summary>
        public void takeOver(LicVal licval)
        {
            this.LVToken = licval.LVToken;
            this.LVValue = (string.IsNullOrEmpty(licval.LVValue) ? "" : licval.LVValue);
            this.LVName = (string.IsNullOrEmpty(licval.LVName) ? "" : licval.LVName);
            this.Modifier = licval.Modifier;
            this.LVChangeValue = (string.IsNullOrEmpty(licval.LVChangeValue) ? "" : licval.LVChangeValue);
            this.isVisible = licval.isVisible;
            this.isSystem = licval.isSystem;
            this.Tag = licval.Tag;
            this.LastApplied = licval.LastApplied;
        }
    }
    /// <summary>
    /// LV-collection:                        1:n LV marked by Itemname
    ///     e.g. Itemname = License-Key, LV-List = 1 defined key
    ///          or Itemname = Username with number, LV-List = coll of User-LVs
    /// while managing also a pointer for one list element including
    /// possible methods for adding and searching of elements
    /// </summary>
    public class LVItem
    {
        /// <summary>
        /// Name matched by LVColl.getOrAddByName. Items held directly by other classes, such as
        /// moduleData, leave it unset.
        /// </summary>
        public string itemname;

        public List<LV> coll = new List<LV>();

        /// <summary>
        /// Searches linearly for the first LV with this token and, when none exists, appends a new
        /// one with only the token set. Every addition in these classes goes through here, so a
        /// token appears at most once per item. A new entry's strings stay null until assigned.
        /// </summary>
        public LV getOrAdd(int token)
        {
            // search or add LVColl for Itemname
            LV retval = null;

            foreach (LV l in this.coll)
            {
                if (l.LVToken == token)
                {
                    retval = l;
                    break;
                }
            }

            if (retval == null)
            {
                // none found, create
                retval = new LV();
                retval.LVToken = token;
                this.coll.Add(retval);
            }

            return retval;
        }

        /// <summary>
        /// Marks every entry without removing any. The add methods clear the tag again on each
        /// entry they touch, so entries that are not re-added stay tagged.
        /// </summary>
        public void deleteTagAll()
        {
            foreach(LV li in this.coll)
            {
                li.deleteTag = true;
            }
        }
    }

    /// <summary>
    /// LV-collections for complete structure as:        Itemname + LVItem
    /// </summary>
    public class LVColl
    {
        public string collname;

        public List<LVItem> coll = new List<LVItem>();

        /// <summary>
        /// search or add LVColl for Itemname
        /// </summary>
        /// <param name="name"></param>
        /// <returns>LVColl</returns>
        public LVItem getOrAddByName(string name)
        {
            LVItem retval = null;

            foreach (LVItem l in this.coll)
            {
                // Plain string equality, so names are case-sensitive. readFrom maps null names to
                // "" before calling.
                if (l.itemname == name)
                {
                    retval = l;
                    break;
                }
            }

            if (retval == null)
            {
                // none found, create
                retval = new LVItem();
                retval.itemname = name;
                this.coll.Add(retval);
            }

            return retval;
        }

        /// <summary>
        /// Applies the same tagging as LVItem.deleteTagAll to each item, without removing anything.
        /// </summary>
        public void deleteTagAll()
        {
            foreach (LVItem li in this.coll)
            {
                foreach (LV l in li.coll)
                {
                    l.deleteTag = true;
                }
            }
        }
    }

    /// <summary>
    /// LV-structure: 1:n LV for 1 Module:   ModuleID + coll of ModuleData, ModuleUsers, ModuleKeys
    /// that gets added/modified by 2 methods for until first full size (Key/User) and modification (Data)
    /// while managing also a pointer for one list element including
    /// possible methods for adding and searching of elements
    /// </summary>
    public class LVModule
    {
        public string moduleID;

        /// <summary>
        /// Its itemname is never set, so these entries are keyed by token alone.
        /// </summary>
        public LVItem moduleData = new LVItem();
        public LVColl moduleUsers = new LVColl();
        public LVColl moduleKeys = new LVColl();


        /// <summary>
        /// Appends one pair per accepted entry: "moduleID--token" and then the effective value. For
        /// example, module "A" with token 5 gives "A--5" followed by the value.
        /// </summary>
        public void fillModuleData(List<string> al, int mode)
        {
            foreach (LV l in moduleData.coll)
            {
                if (l.useValue(mode))
                {
                    al.Add(moduleID + "--" + l.LVToken.ToString());
                    al.Add(l.getValue());
                }
            }
        }

        /// <summary>
        /// Emits two pairs per accepted key entry: "moduleID--K&lt;i&gt;##1" with the key, and
        /// "moduleID--K&lt;i&gt;##2" with isVisible as "True" or "False". The index i counts items
        /// by list position, including items that emit nothing. So if only the keys at positions 0
        /// and 2 are accepted, the output holds K0 and K2.
        /// </summary>
        public void fillModuleKeyData(List<string> al, int mode)
        {
            int idxKey = -1;

            foreach (LVItem l in moduleKeys.coll)
            {
                idxKey++;

                // only one Key attribute available:
                foreach (LV lv in l.coll)
                {
                    if (lv.useValue(mode))
                    {
                        al.Add(moduleID + "--K" + idxKey.ToString() + "##1");
                        al.Add(lv.getValue());
                        al.Add(moduleID + "--K" + idxKey.ToString() + "##2");
                        al.Add(lv.isVisible.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Each user item's list position becomes its index and each attribute's token the suffix.
        /// For example, token 3 of the second user in module "A" gives "A--U1##3".
        /// </summary>
        public void fillModuleUserData(List<string> al, int mode)
        {
            int idxUser = -1;

            foreach (LVItem l in moduleUsers.coll)
            {
                idxUser++;

                // same user has related 1:n user attributes:
                foreach (LV lu in l.coll)
                {
                    if (lu.useValue(mode))
                    {
                        al.Add(moduleID + "--U" + idxUser.ToString() + "##" + lu.LVToken.ToString());
                        al.Add(lu.getValue());
                    }
                }
            }
        }

        /// <summary>
        /// Tags data, key and user entries without removing any, as the other levels do.
        /// </summary>
        public void deleteTagAll()
        {
            moduleData.deleteTagAll();
            moduleKeys.deleteTagAll();
            moduleUsers.deleteTagAll();
        }
    }

    /// <summary>
    /// LV-structure: 1:n LVModule for Application  
    /// that gets added/modified by 2 methods... get in LicVals
    /// while managing also a pointer for one list element including
    /// possible methods for adding and searching of elements
    /// </summary>
    public class LVModules
    {
        /// <summary>
        /// Modules in the order they were first referenced. fillModules and storeTo walk them in
        /// this order.
        /// </summary>
        public List<LVModule> coll = new List<LVModule>();

        /// <summary>
        /// search or add LVModule for ModuleID
        /// </summary>
        /// <param name="moduleID"></param>
        /// <returns>LVModule</returns>
        public LVModule getOrAddByID(string moduleID)
        {
            LVModule retval = null;

            foreach (LVModule l in this.coll)
            {
                // Ids use string equality. readFrom maps null module ids to "" first.
                if (l.moduleID == moduleID)
                {
                    retval = l;
                    break;
                }
            }

            if (retval == null)
            {
                // none found, create
                retval = new LVModule();
                retval.moduleID = moduleID;
                this.coll.Add(retval);
            }

            return retval;
        }

        public void deleteTagAll()
        {
            foreach (LVModule li in this.coll)
            {
                li.deleteTagAll();
            }
        }
    }

    /// <summary>
    /// Signals appended later, thus different structure
    /// 
    /// LV-structure: 1:n LV for 1 Module:   ModuleID + coll of ModuleData, ModuleUsers, ModuleKeys
    /// that gets added/modified by 2 methods for until first full size (Key/User) and modification (Data)
    /// while managing also a pointer for one list element including
    /// possible methods for adding and searching of elements
    /// </summary>
    public class LVSignal
    {
        public string signalID;

        public LVItem signalData = new LVItem();


        /// <summary>
        /// Uses the same pair layout as LVModule.fillModuleData, keyed by the signal id.
        /// </summary>
        public void fillSignalData(List<string> al, int mode)
        {
            foreach (LV l in signalData.coll)
            {
                if (l.useValue(mode))
                {
                    al.Add(signalID + "--" + l.LVToken.ToString());
                    al.Add(l.getValue());
                }
            }
        }

        public void deleteTagAll()
        {
            signalData.deleteTagAll();
        }
}

/// <summary>
    /// LV-structure: 1:n LVSignal for collection of Signals
    /// that gets added/modified by 2 methods
    /// while managing also a pointer for one list element including
    /// possible methods for adding and searching of elements
    /// </summary>
    public class LVSignals
    {
        public List<LVSignal> coll = new List<LVSignal>();

        /// <summary>
        /// search or add LVSignal for SignalID
        /// </summary>
        /// <param name="signalID"></param>
        /// <returns>LVSignal</returns>
        public LVSignal getOrAddByID(string signalID)
        {
            LVSignal retval = null;

            foreach (LVSignal l in this.coll)
            {
                // String equality on ids, like LVModules.getOrAddByID.
                if (l.signalID == signalID)
                {
                    retval = l;
                    break;
                }
            }

            if (retval == null)
            {
                // none found, create
                retval = new LVSignal();
                retval.signalID = signalID;
                this.coll.Add(retval);
            }

            return retval;
        }

        public void deleteTagAll()
        {
            foreach (LVSignal li in this.coll)
            {
                li.deleteTagAll();
            }
        }
    }

    /// <summary>
    /// LVLicence: the top level structure with interface functionality
    /// 
    /// LVs are modified by different ways to the data that have effect on LV, but
    /// do not directly modify the internal structure, e.g. by 
    ///   1) calculation of licence data in LicenceCore on server side
    ///      and start of modifier 1 (User changed value, wants to change it)
    ///      or 2 (Server changed the value, might overwrite the new value when
    ///      modifier = 2 and the applydate is set)
    ///      
    /// Internal data structure is as a read/write data structure:
    /// modifier and applydates are stored and read, but not used any further
    /// </summary>
    public class LVLicence
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Top-level branches. Each fill method covers one of them.
        /// </summary>
        public LVItem licenceData = new LVItem();
        public LVColl licenceKeys = new LVColl();
        public LVModules modules = new LVModules();
        public LVColl configs = new LVColl();

        /// <summary>
        /// Signals are flattened by fillSignals, but readFrom, storeTo and LVLicence.deleteTagAll
        /// do not touch them.
        /// </summary>
        public LVSignals signals = new LVSignals();

        // =========== for direct building of the internal structure

        public bool addLicenceData(int token,
                                    string value,
                                    bool overwriteServerChanges)
        {
            // Finds or creates the entry, sets its value and clears its deleteTag. With
            // overwriteServerChanges, the pending change is dropped (Modifier 0, empty
            // LVChangeValue), so getValue returns the new value. The other add methods follow the
            // same pattern.
            bool retval = true;
            LV l = licenceData.getOrAdd(token);

            try
            {
                l.LVValue = value;
                l.deleteTag = false;

                if (overwriteServerChanges)
                {
                    l.Modifier = 0;
                    l.LVChangeValue = "";
                }
            }
            catch (Exception ex)
            {
                retval = false;
                log.Error("Error entering licence data", ex);
            }


            return retval;
        }

        /// <summary>
        /// Find-or-create access used by readFrom. Unlike addLicenceData, it leaves deleteTag and
        /// the values as they are.
        /// </summary>
        public LV getLVforLicenceData(int token)
        {
            LVItem LVCol = licenceData;
            return LVCol.getOrAdd(token);
        }

        public bool addLicenceKey(string key,
                                    bool isVisible,
                                    bool overwriteServerChanges)
        {
            // Each key item is named by the key text and holds one entry under token 1, whose
            // value repeats that text.
            bool retval = true;
            LVItem lc = licenceKeys.getOrAddByName(key);
            LV l = lc.getOrAdd(1);

            try
            {
                l.LVValue = key;
                l.deleteTag = false;
                l.isVisible = isVisible;

                if (overwriteServerChanges)
                {
                    l.Modifier = 0;
                    l.LVChangeValue = "";
                }
            }
            catch (Exception ex)
            {
                retval = false;
                log.Error("Error entering licence key", ex);
            }


            return retval;
        }

        /// <summary>
        /// Uses the same name-then-token-1 lookup as addLicenceKey, so reading and adding resolve
        /// to the same entry.
        /// </summary>
        public LV getLVforLicenceKey(string key)
        {
            LVItem lc = licenceKeys.getOrAddByName(key);
            return lc.getOrAdd(1);
        }

        public bool addModuleData(string moduleID,
                                    int token,
                                    string value,
                                    bool overwriteServerChanges)
        {
            bool retval = true;
            // A module is created on its first reference, even if the value assignment below
            // fails.
            LVModule ma = modules.getOrAddByID(moduleID);
            LV m = ma.moduleData.getOrAdd(token);

            try
            {
                m.LVValue = value;
                m.deleteTag = false;

                if (overwriteServerChanges)
                {
                    m.Modifier = 0;
                    m.LVChangeValue = "";
                }
            }
            catch (Exception ex)
            {
                retval = false;
                log.Error("Error entering module data", ex);
            }


            return retval;
        }

        public LV getLVforModuleData(string moduleID, int token)
        {
            LVModule ma = modules.getOrAddByID(moduleID);
            return ma.moduleData.getOrAdd(token);
        }

        public bool addModuleKey(string moduleID,
                                    string key,
                                    bool isVisible,
                                    bool overwriteServerChanges)
        {
            bool retval = true;
            // Module keys use the licence key layout: an item named by the key and one entry at
            // token 1 holding the key and its visibility.
            LVModule ma = modules.getOrAddByID(moduleID);
            LVItem lc = ma.moduleKeys.getOrAddByName(key);
            LV l = lc.getOrAdd(1);

            try
            {
                l.LVValue = key;
                l.deleteTag = false;
                l.isVisible = isVisible;

                if (overwriteServerChanges)
                {
                    l.Modifier = 0;
                    l.LVChangeValue = "";
                }
            }
            catch (Exception ex)
            {
                retval = false;
                log.Error("Error entering module key", ex);
            }


            return retval;
        }

        public LV getLVforModuleKey(string moduleID, string key)
        {

            LVModule ma = modules.getOrAddByID(moduleID);
            LVItem lc = ma.moduleKeys.getOrAddByName(key);
            return lc.getOrAdd(1);
        }

        /// <summary>
        /// User items are named by the user string, and each attribute of that user lives under its
        /// own token within the item.
        /// </summary>
        public LV getLVforModuleUser(string moduleID,
                                        string user,
                                        int token)
        {
            LVModule ma = modules.getOrAddByID(moduleID);
            LVItem lc = ma.moduleUsers.getOrAddByName(user);
            return lc.getOrAdd(token);
        }

        public bool addModuleUser(string moduleID,
                                    string user,
                                    string usertype,
                                    bool isDeactivated,
                                    bool useIsDeactivated,
                                    string lastValidation,
                                    bool overwriteServerChanges)
        {
            // Token 1 holds the user name and is always written. Tokens 2 (usertype), 3
            // (deactivated flag as "True" or "False") and 4 (lastValidation) are written only when
            // supplied. Omitted attributes keep their earlier values and their deleteTag.
            bool retval = true;
            LVModule ma = modules.getOrAddByID(moduleID);
            LVItem muc = ma.moduleUsers.getOrAddByName(user);
            LV l = muc.getOrAdd(1);

            try
            {
                l.LVValue = user;
                l.deleteTag = false;

                if (overwriteServerChanges)
                {
                    l.Modifier = 0;
                    l.LVChangeValue = "";
                }

                // UserType

                if (!string.IsNullOrEmpty(usertype))
                {
                    // The variable l is reused, so each optional attribute updates only its own
                    // token's entry.
                    l = muc.getOrAdd(2);
                    l.LVValue = usertype;
                    l.deleteTag = false;

                    if (overwriteServerChanges)
                    {
                        l.Modifier = 0;
                        l.LVChangeValue = "";
                    }
                }

                // IsDeactivated

                if (useIsDeactivated)
                {
                    l = muc.getOrAdd(3);
                    l.LVValue = Convert.ToString(isDeactivated);
                    l.deleteTag = false;

                    if (overwriteServerChanges)
                    {
                        l.Modifier = 0;
                        l.LVChangeValue = "";
                    }
                }

                // LastValidation

                if (!string.IsNullOrEmpty(lastValidation))
                {
                    l = muc.getOrAdd(4);
                    l.LVValue = lastValidation;
                    l.deleteTag = false;

                    if (overwriteServerChanges)
                    {
                        l.Modifier = 0;
                        l.LVChangeValue = "";
                    }
                }
            }
            catch (Exception ex)
            {
                retval = false;
                log.Error("Error entering module user", ex);
            }


            return retval;
        }

        /// <summary>
        /// Sets a single user attribute by token, creating the module and user item when missing.
        /// </summary>
        public bool addModuleUserData(string moduleID,
                                        string user,
                                        int token,
                                        string value,
                                        bool overwriteServerChanges)
        {
            bool retval = true;
            LVModule ma = modules.getOrAddByID(moduleID);
            LVItem muc = ma.moduleUsers.getOrAddByName(user);
            LV l = muc.getOrAdd(token);

            try
            {
                l.LVValue = value;
                l.deleteTag = false;

                if (overwriteServerChanges)
                {
                    l.Modifier = 0;
                    l.LVChangeValue = "";
                }
            }
            catch (Exception ex)
            {
                retval = false;
                log.Error("Error entering data for module user", ex);
            }


            return retval;
        }

        // config value set

        public LV getLVforConfig(string configname)
        {
            // One entry per config name under token 1, matching addConfigData.
            LVItem cc = configs.getOrAddByName(configname);
            return cc.getOrAdd(1);
        }

        public bool addConfigData(string configname,
                                    string configvalue,
                                    bool useValue,
                                    bool isVisible,
                                    bool useIsVisible,
                                    bool isSystem,
                                    bool useIsSystem,
                                    int tag,
                                    bool useTag,
                                    bool overwriteServerChanges)
        {
            // Each use flag decides whether its field is updated, so a call can change visibility
            // alone without touching the value. LVName and deleteTag are always set. A pending
            // change is dropped only when a value is supplied and overwriteServerChanges is set.
            bool retval = true;
            LVItem cc = configs.getOrAddByName(configname);
            LV l = cc.getOrAdd(1);

            try
            {
                l.LVName = configname;
                l.deleteTag = false;

                if (useValue)
                {
                    l.LVValue = configvalue;

                    if (overwriteServerChanges)
                    {
                        l.Modifier = 0;
                        l.LVChangeValue = "";
                    }
                }

                if (useIsVisible)
                {
                    l.isVisible = isVisible;
                }

                if (useIsSystem)
                {
                    l.isSystem = isSystem;
                }

                if (useTag)
                {
                    l.Tag = tag;
                }
            }
            catch (Exception ex)
            {
                retval = false;
                log.Error("Error entering config data", ex);
            }


            return retval;
        }

        // signal value set

        public bool addSignalData(string signalID,
                                    int token,
                                    string value,
                                    bool overwriteServerChanges)
        {
            // Follows the addModuleData pattern inside the signal's item, creating the signal on
            // first reference.
            bool retval = true;
            LVSignal sa = signals.getOrAddByID(signalID);
            LV m = sa.signalData.getOrAdd(token);

            try
            {
                m.LVValue = value;
                m.deleteTag = false;

                if (overwriteServerChanges)
                {
                    m.Modifier = 0;
                    m.LVChangeValue = "";
                }
            }
            catch (Exception ex)
            {
                retval = false;
                log.Error("Error entering signal data", ex);
            }


            return retval;
        }

        // ================= fill al for sending to web server: M-Collection

        public void fillLicenceData(List<string> al, int mode)
        {
            // Licence data pairs use the bare token as tag, e.g. "7" followed by the effective
            // value.
            foreach (LV l in licenceData.coll)
            {
                if (l.useValue(mode))
                {
                    al.Add(l.LVToken.ToString());
                    al.Add(l.getValue());
                }
            }
        }

        /// <summary>
        /// Emits "KEY--K&lt;i&gt;" and the key for each accepted entry, with i the item's list
        /// position. Unlike module keys, no visibility pair is added.
        /// </summary>
        public void fillLicenceKeyData(List<string> al, int mode)
        {
            int idxKey = -1 ;

            foreach (LVItem lcl in licenceKeys.coll)
            {
                idxKey++;

                // only one Key is available:
                foreach (LV l in lcl.coll)
                {
                    if (l.useValue(mode))
                    {
                        al.Add("KEY--K" + idxKey.ToString());             // no process ##1 / ##2
                        al.Add(l.getValue());
                    }
                }
            }
        }

        /// <summary>
        /// Every module emits "MID" and its id, even when mode filters out all its entries. Its
        /// data, key and user pairs follow in that order.
        /// </summary>
        public void fillModules(List<string> al, int mode)
        {
            // all modules
            foreach (LVModule l in modules.coll)
            {
                // all ModuleIDs
                al.Add("MID");
                al.Add(l.moduleID);

                l.fillModuleData(al, mode);
                l.fillModuleKeyData(al, mode);
                l.fillModuleUserData(al, mode);
            }
        }

        /// <summary>
        /// Same layout as fillModules, with "SID" markers and only data pairs.
        /// </summary>
        public void fillSignals(List<string> al, int mode)
        {
            // all signals
            foreach (LVSignal l in signals.coll)
            {
                // all SignalIDs
                al.Add("SID");
                al.Add(l.signalID);

                l.fillSignalData(al, mode);
            }
        }

        /// <summary>
        /// Every config item emits "CID" and its name regardless of mode. Each accepted entry then
        /// adds five pairs tagged "&lt;i&gt;--C1" to "&lt;i&gt;--C5", for name, effective value,
        /// isVisible, isSystem and Tag, with i the item's list position.
        /// </summary>
        public void fillConfigData(List<string> al, int mode)
        {
            int idxConfigItems = -1;
            foreach(LVItem co in this.configs.coll)
            {
                idxConfigItems++;

                al.Add("CID");
                al.Add(co.itemname);

                // only one set of config data per configname (itemname):
                foreach (LV l in co.coll)
                {
                    if (l.useValue(mode))
                    {
                        // LVName
                        al.Add(idxConfigItems.ToString() + "--C1");
                        al.Add(l.LVName);
                        // LVValue
                        al.Add(idxConfigItems.ToString() + "--C2");
                        al.Add(l.getValue());
                        // isVisible
                        al.Add(idxConfigItems.ToString() + "--C3");
                        al.Add(l.isVisible.ToString());
                        // isSystem
                        al.Add(idxConfigItems.ToString() + "--C4");
                        al.Add(l.isSystem.ToString());
                        // Tag
                        al.Add(idxConfigItems.ToString() + "--C5");
                        al.Add(l.Tag.ToString());
                    }
                }
            }
        }

        // =============== read and write to LicVal-BO

        public bool readFrom(LicValAggregate licvals)
        {
            // Routes each stored LicVal by Grouptype and Parttype to the matching find-or-create
            // accessor and copies it in with takeOver. Null or empty names and module ids become
            // "", so such rows share one entry. Unknown types are logged and skipped. An exception
            // ends the loop with false, and entries read so far remain in the tree.
            bool ret = true;

            // read from LicVal-BO and add to internal structure to store data
            try
            {
                foreach (LicVal licval in licvals)
                {
                    LV l;

                    switch (licval.Grouptype)
                    {
                        case (int)licvalGrouptype.licence:      // licence

                            switch (licval.Parttype)
                            {
                                case (int)licvalParttype.licencedata:      // licence - licencedata
                                    l = this.getLVforLicenceData(licval.LVToken);
                                    l.takeOver(licval);
                                    break;

                                // A key row is located by Partname at token 1 of that item, and
                                // takeOver then copies the row's own LVToken into the entry.
                                case (int)licvalParttype.licencekey:       // licence - licencekey
                                    l = this.getLVforLicenceKey(
                                                string.IsNullOrEmpty(licval.Partname) ? "" : licval.Partname);
                                    l.takeOver(licval);
                                    break;

                                default:                            // unknown
                                    log.Error("Ignoring unknown parttype " + licval.Parttype.ToString()
                                                + " for Licence group from tblLicVal");
                                    break;
                            }

                            break;

                        case (int)licvalGrouptype.module:      // module

                            switch (licval.Parttype)
                            {
                                case (int)licvalParttype.moduledata:      // module - moduledata
                                    l = this.getLVforModuleData(
                                                string.IsNullOrEmpty(licval.ModuleID) ? "" : licval.ModuleID,
                                                licval.LVToken);
                                    l.takeOver(licval);
                                    break;

                                // Module key rows are located the same way as licence keys: named
                                // item, token 1.
                                case (int)licvalParttype.modulekey:       // module - modulekey
                                    l = this.getLVforModuleKey(
                                                string.IsNullOrEmpty(licval.ModuleID) ? "" : licval.ModuleID,
                                                string.IsNullOrEmpty(licval.Partname) ? "" : licval.Partname);
                                    l.takeOver(licval);
                                    break;

                                case (int)licvalParttype.moduleuser:      // module - moduleuser
                                    // User rows are keyed by module id, user name from Partname,
                                    // and the row's token, so each attribute row maps to its own
                                    // entry.
                                    l = this.getLVforModuleUser(
                                                string.IsNullOrEmpty(licval.ModuleID) ? "" : licval.ModuleID,
                                                string.IsNullOrEmpty(licval.Partname) ? "" : licval.Partname,
                                                licval.LVToken);
                                    l.takeOver(licval);
                                    break;

                                default:                            // unknown
                                    log.Error("Ignoring unknown parttype " + licval.Parttype.ToString()
                                                + " for Module group from tblLicVal");
                                    break;
                            }

                            break;

                        case (int)licvalGrouptype.config:      // config

                            switch (licval.Parttype)
                            {
                                // Config rows are located by Partname at token 1, matching
                                // getLVforConfig.
                                case (int)licvalParttype.configvalue:      // Config - Value
                                    l = this.getLVforConfig(
                                                string.IsNullOrEmpty(licval.Partname) ? "" : licval.Partname);
                                    l.takeOver(licval);
                                    break;

                                default:                            // unknown
                                    log.Error("Ignoring unknown parttype " + licval.Parttype.ToString()
                                                + " for Config group from tblLicVal");
                                    break;
                            }

                            break;

                        default:                                // unknown
                            log.Error("Ignoring unknown grouptype " + licval.Grouptype.ToString()
                                + " from tblLicVal");
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                ret = false;
                log.Error("Error building internal structure from DB-read LicVal", ex);
            }

            return ret;
        }

        /// <summary>
        /// Writes licence data, module data, keys and users, licence keys and configs to the
        /// aggregate. Each LV goes with its group, module id, part type and item name, so
        /// createOrAdaptByLV can match an existing row. setDelTag must run before the loops and
        /// setDelIfTagged after them. If an exception interrupts, setDelIfTagged is skipped and
        /// false is returned.
        /// </summary>
        public bool storeTo(LicValAggregate licvals)
        {
            // store to given local object using CRUD Services to handle existing and update or create new as necessary
            bool ret = true;

            try
            {
                // set del-tag on all data, and when processing licvals these contain the info to keep or delete them again
                licvals.setDelTag();

                // all parts, loop approach as for reading
                // licence
                foreach (LV l in this.licenceData.coll)
                {
                    // IMPORTANT:  Itemname/LVToken is the key to access existing values in CreateOrAdapt...
                    licvals.createOrAdaptByLV((int)licvalGrouptype.licence,
                                              string.Empty,
                                              (int)licvalParttype.licencedata,
                                              string.Empty,
                                              l);
                }

                // module
                foreach (LVModule m in this.modules.coll)
                {
                    // moduledata
                    foreach (LV l in m.moduleData.coll)
                    {
                        // Module data rows carry an empty part name, so the module id and the LV's
                        // token identify them.
                        licvals.createOrAdaptByLV((int)licvalGrouptype.module,
                                                  m.moduleID,
                                                  (int)licvalParttype.moduledata,
                                                  string.Empty,
                                                  l);
                    }
                    // modulekeys
                    foreach (LVItem lcl in m.moduleKeys.coll)
                    {
                        foreach (LV l in lcl.coll)
                        {
                            licvals.createOrAdaptByLV((int)licvalGrouptype.module,
                                                      m.moduleID,
                                                      (int)licvalParttype.modulekey,
                                                      lcl.itemname,
                                                      l);
                        }
                    }
                    // moduleusers
                    foreach (LVItem lcl in m.moduleUsers.coll)
                    {
                        foreach (LV l in lcl.coll)
                        {
                            // User attribute rows carry the user name as part name, so each user's
                            // tokens stay separate from another user's.
                            licvals.createOrAdaptByLV((int)licvalGrouptype.module,
                                                      m.moduleID,
                                                      (int)licvalParttype.moduleuser,
                                                      lcl.itemname,
                                                      l);
                        }
                    }
                }

                // licence keys
                foreach (LVItem lcl in this.licenceKeys.coll)
                {
                    foreach (LV l in lcl.coll)
                    {
                        licvals.createOrAdaptByLV((int)licvalGrouptype.licence,
                                                  string.Empty,
                                                  (int)licvalParttype.licencekey,
                                                  lcl.itemname,
                                                  l);
                    }
                }

                // configs
                foreach (LVItem lco in this.configs.coll)
                {
                    foreach (LV l in lco.coll)
                    {
                        // Config rows carry the config name as part name and always hold the
                        // single token 1 entry.
                        licvals.createOrAdaptByLV((int)licvalGrouptype.config,
                                                  string.Empty,
                                                  (int)licvalParttype.configvalue,
                                                  lco.itemname,
                                                  l);
                    }
                }

                // remove all data wit del-tag that was not processed as min one 
                // existing entry should have been found by each element processed 
                // the del-tag before
                licvals.setDelIfTagged();

            }
            catch (Exception ex)
            {
                ret = false;
                log.Error("Error putting internal structure to LicVal for DB", ex);
            }


            return ret;
        }

        // ================= for handling reset of data

        /// <summary>
        /// deleteTagAll()   ... set the deleteTag of all items to true
        /// before receipt of new data by LicCore to allow removal of not touched items
        /// </summary>
        public void deleteTagAll()
        {
            // Tags licence data, licence keys, modules and configs without removing anything. The
            // add methods clear the tag on each entry they touch.
            this.licenceData.deleteTagAll();
            this.licenceKeys.deleteTagAll();
            this.modules.deleteTagAll();
            this.configs.deleteTagAll();
        }

    }
    #endregion
}
