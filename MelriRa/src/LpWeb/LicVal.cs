/*
 * LicVal is one record of table tblLicVal, read and written through getFieldByName, and LicVals is
 * its collection that declares the column layout. An in-memory tag drives a mark-and-sweep sync:
 * setDelTag tags every record, getValue and createOrAdaptByLV untag the records they return or
 * update, and setDelIfTagged calls deleteMe on those still tagged. A record can carry a pending
 * change: while Modifier is non-zero, LVChangeValue takes precedence over LVValue.
 */
using System;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using PelteLin.NET;
using log4net;

namespace LpWeb
{
    /// <summary>
    /// Represents the Tabel 'LicVal' in the database.
    /// </summary>
    public class LicVal : PelteLinObject
    {
        private static readonly log4net.ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Delete mark held only in memory, separate from the Tag column; true means deleteIfTagged
        /// will call deleteMe.
        /// </summary>
        private bool tag;

        /// <summary>
        /// Constructor ############################################################
        /// </summary>
        public LicVal()
            : base()
        { InitBlock(); }

        #region ######################## Methods #####################################
        private void InitBlock()
        {
            tag = false;
        }
        public void tagIt()
        {
            tag = true;
        }
        public void unTagIt()
        {
            tag = false;
        }

        /// <summary>
        /// Calls deleteMe only when tagged and reports whether it did.
        /// </summary>
        public bool deleteIfTagged()
        {
            bool result = false;
            if (tag)
            {
                deleteMe();
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Mode 1 selects every record, and mode 2 selects only records whose Modifier is non-zero.
        /// Any other mode selects nothing; for example, mode 2 with Modifier 0 gives false.
        /// </summary>
        public bool useValue(int mode)
        {
            bool result = (mode == 1);
            result = result || ((mode == 2) && getFieldByName("Modifier").AsInteger != 0);
            return result;
        }

        /// <summary>
        /// A non-zero Modifier means a pending change, so LVChangeValue is returned; otherwise
        /// LVValue is returned.
        /// </summary>
        public String getValue()
        {
            String result = "";
            if (getFieldByName("Modifier").AsInteger != 0)
                result = getFieldByName("LVChangeValue").AsString;
            else
                result = getFieldByName("LVValue").AsString;
            return result;
        }

        /// <summary>
        /// LVValue is never changed here. A record already marked lvmModified just gets a new
        /// change value. Otherwise a value different from LVValue is stored as the change value and
        /// Modifier is set to lvmModified, while an equal value leaves the record untouched.
        /// </summary>
        public void setValue(String val)
        {
            if (getFieldByName("Modifier").AsInteger == (int)EnLicValMod.lvmModified)
            {
                getFieldByName("LVChangeValue").AsString = val;
            }
            else
            {
                if (getFieldByName("LVValue").AsString != val)
                {
                    getFieldByName("LVChangeValue").AsString = val;
                    getFieldByName("Modifier").AsInteger = (int)EnLicValMod.lvmModified;
                }
            }
        }

        /// <summary>
        /// True only when Grouptype is lvgLicence and Parttype is lvpLicence.
        /// </summary>
        public Boolean isLicenceData()
        {
            Boolean result = false;
            if (getFieldByName("Grouptype").AsInteger == (int)EnLicValGroup.lvgLicence)
                if ((getFieldByName("Parttype").AsInteger == (int)EnLicValPart.lvpLicence))
                    result = true;
            return result;
        }

        /// <summary>
        /// True only when Grouptype is lvgLicence and Parttype is lvpLicKey.
        /// </summary>
        public Boolean isLicenceKey()
        {
            Boolean result = false;
            if (getFieldByName("Grouptype").AsInteger == (int)EnLicValGroup.lvgLicence)
                if ((getFieldByName("Parttype").AsInteger == (int)EnLicValPart.lvpLicKey))
                    result = true;
            return result;
        }

        /// <summary>
        /// Requires the lvgModule group and the lvpModum part. A null or empty moduleID matches any
        /// module; otherwise the Partname column must equal moduleID.
        /// </summary>
        public Boolean isModuleData(string moduleID)
        {
            Boolean result = false;
            if (getFieldByName("Grouptype").AsInteger == (int)EnLicValGroup.lvgModule)
                if ((getFieldByName("Parttype").AsInteger == (int)EnLicValPart.lvpModum))
                {
                    if (String.IsNullOrEmpty(moduleID) || (getFieldByName("Partname").AsString == moduleID))
                    {
                        result = true;
                    }
                }
            return result;
        }


        #endregion
    }

    /// <summary>
    /// Represents a record-collection of table 'LicVal'.
    /// </summary>
    public class LicVals : PelteLinObjects
    {
        private static readonly log4net.ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Constructor ############################################################
        /// </summary>
        public LicVals()
            : base((new LicVal()).GetType())
        {
            // Column names declared here must match the names passed to getFieldByName throughout
            // LicVal and LicVals.
            InitBlock();
            FieldDefs.Tablename = "tblLicVal";
            FieldDefs.add("idLicVal", 3, 4, false);
            FieldDefs.add("idxLicValueSet", 3, 1, true);
            FieldDefs.add("Grouptype", 3, 1, false);                //lvg000..lvgLicence/lvgModule/lvgUser/lvgKey
            FieldDefs.add("ModuleID", 200, 1, true, 50);            // nur bei Grouptype 1..lvgModule
            FieldDefs.add("Parttype", 3, 1, false);                 //lvp000..lvp111
            FieldDefs.add("PartID", 3, 1, true);                    //z.B. idxUser
            FieldDefs.add("Partname", 200, 1, true, 250);           //z.B. Username
            FieldDefs.add("LVToken", 3, 1, false);                  //Token des MetaObjects
            FieldDefs.add("LVValue", 200, 1, true, 4000);           //Value zum MetaObject
            FieldDefs.add("LVName", 200, 1, true, 255);             //Name (für LP-Darstellung)
            FieldDefs.add("Modifier", 3, 1, true);
            FieldDefs.add("LVChangeValue", 200, 1, true, 4000);     //Wert der Parameterentscheidung wenn Modifier =2
            FieldDefs.add("isVisible", 11, 1, true);                //Anzeigeflag KEY 
            FieldDefs.add("isSystem", 11, 1, true);                 //isSystem
            FieldDefs.add("Tag", 3, 1, true);                       //zum Datenaustausch
            FieldDefs.add("LastApplied", 135, 1, true);             //zuletzt angewendet
            FieldDefs.add("Created", 135, 1, true);
            FieldDefs.add("CreatedBy", 200, 1, true, 40);
            FieldDefs.add("Modified", 135, 1, true);
            FieldDefs.add("ModifiedBy", 200, 1, true, 40);
        }
        private void InitBlock()
        {
        }

        #region ####################################### Methods ########################################


        /// <summary>
        /// get a Record 
        /// </summary>
        /// <param name="grouptype">grouptype to search</param>
        /// <param name="moduleID">module to search</param>
        /// <param name="parttype">parttype to search</param>
        /// <param name="partname">partname to search</param>
        /// <param name="token">token to search</param>
        /// <param name="provide">if not found -> provide new record with desired values</param>
        /// <returns>the record </returns>
        public LicVal getValue(int grouptype, string moduleID, int parttype, string partname, int token, bool provide)
        {
            // Returns the first record whose Grouptype, Parttype and LVToken equal the arguments;
            // a null or empty moduleID or partname acts as a wildcard for that column. With
            // provide true, a miss creates a record, initialises it against this collection, adds
            // it and sets the key columns to the arguments as given. Any returned record is
            // untagged so a following setDelIfTagged keeps it; without provide, a miss returns
            // null.
            LicVal result = null;
            foreach (LicVal licVal in this)
            {
                if (licVal.getFieldByName("Grouptype").AsInteger == grouptype)
                    if (licVal.getFieldByName("Parttype").AsInteger == parttype)
                    {
                        if (String.IsNullOrEmpty(moduleID) || (licVal.getFieldByName("ModuleID").AsString == moduleID))
                        {
                            if (String.IsNullOrEmpty(partname) || (licVal.getFieldByName("Partname").AsString == partname))
                            {
                                if (licVal.getFieldByName("LVToken").AsInteger == token)
                                {
                                    result = licVal;
                                    break;
                                }

                            }
                        }
                    }
            }

            if (result == null)
            {
                if (provide)
                {
                    result = new LicVal();
                    result.initObject(this);
                    Add(result);
                    result.getFieldByName("Grouptype").AsInteger = grouptype;
                    result.getFieldByName("Parttype").AsInteger = parttype;
                    result.getFieldByName("LVToken").AsInteger = token;
                    result.getFieldByName("Partname").AsString = partname;
                    result.getFieldByName("ModuleID").AsString = moduleID;
                }
            }

            if (result != null)
                result.unTagIt();
            return result;
        }

        /// <summary>
        /// Matches on all five key columns with plain ==, with no wildcards unlike getValue, and
        /// creates the record if it is missing. It then untags the record, overwrites the value
        /// columns from lv and stamps LastApplied with the current time. An LV with deleteTag set
        /// is only logged, so a matching record tagged by setDelTag stays tagged and is swept by
        /// setDelIfTagged.
        /// </summary>
        public void createOrAdaptByLV(int grouptype, string moduleID, int parttype, string partname, LV lv)
        {
            if(lv.deleteTag==false)
            {
                LicVal licVal = null;
                for (int i = 0; i < Count; i++)
                {
                    LicVal actLicVal = (LicVal)(this[i]);
                    if (actLicVal.getFieldByName("Grouptype").AsInteger == grouptype)
                        if (actLicVal.getFieldByName("Parttype").AsInteger == parttype)
                            if (actLicVal.getFieldByName("ModuleID").AsString == moduleID)
                                if (actLicVal.getFieldByName("Partname").AsString == partname)
                                    if (actLicVal.getFieldByName("LVToken").AsInteger == lv.LVToken)
                                    {
                                        licVal = actLicVal;
                                        break;
                                    }
                    
                }

                if (licVal == null)
                {
                    licVal = new LicVal();
                    licVal.initObject(this);
                    licVal.getFieldByName("Grouptype").AsInteger = grouptype;
                    licVal.getFieldByName("Parttype").AsInteger = parttype;
                    licVal.getFieldByName("ModuleID").AsString = moduleID;
                    licVal.getFieldByName("Partname").AsString = partname;
                    licVal.getFieldByName("LVToken").AsInteger = lv.LVToken;
                    Add(licVal);
                }
                licVal.unTagIt();
                licVal.getFieldByName("LVValue").AsString = lv.LVValue;
                licVal.getFieldByName("LVName").AsString = lv.LVName;
                licVal.getFieldByName("Modifier").AsInteger = (int)lv.Modifier;
                licVal.getFieldByName("LVChangeValue").AsString = lv.LVChangeValue;
                licVal.getFieldByName("isVisible").AsBoolean = lv.isVisible;
                licVal.getFieldByName("isSystem").AsBoolean = lv.isSystem;
                licVal.getFieldByName("Tag").AsInteger = lv.Tag;
                licVal.getFieldByName("LastApplied").AsDate = DateTime.Now;
            }
            else
            {
                log.Warn("Entry " + lv.LVToken + ":'"+ lv.LVValue+ "' is no longer part of the LVS and will be ignored!");
            }
        }

        /// <summary>
        /// Mark step: tags every record. Records later returned by getValue or updated by
        /// createOrAdaptByLV are untagged again.
        /// </summary>
        public void setDelTag()
        {
            for (int i = 0; i < Count; i++)
            {
                LicVal licVal = (LicVal)(this[i]);
                licVal.tagIt(); 
            }
        }

        /// <summary>
        /// Sweep step: calls deleteIfTagged on each record by index, so records still tagged since
        /// setDelTag are passed to deleteMe.
        /// </summary>
        public void setDelIfTagged()
        {
            for (int i = 0; i < Count; i++)
            {
                LicVal licVal = (LicVal)(this[i]);
                licVal.deleteIfTagged(); 
            }
        }

        #endregion
    }
}
