using System;
using System.Collections.Generic;
using log4net;
using SelvaLix.Domain.Entities;
using SelvaLix.service;

namespace SelvaLix.Domain.Aggregates
{
    /// <summary>
    /// The licence values of a licence value set.
    /// </summary>
    public class LicValAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<LicVal>
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public LicValAggregate()
        {
        }

        public LicValAggregate(IEnumerable<LicVal> collection) : base(collection)
        {
        }

        /// <summary>
        /// The first value matching grouptype, parttype and token; an empty moduleID or partname
        /// matches any. When none matches, provide adds a new value with these keys, otherwise null
        /// is returned. The value found is no longer marked by setDelTag.
        /// </summary>
        public LicVal getValue(int grouptype, string moduleID, int parttype, string partname, int token, bool provide)
        {
            LicVal result = Find(lv => lv.Grouptype == grouptype && lv.Parttype == parttype
                && (string.IsNullOrEmpty(moduleID) || lv.ModuleID == moduleID)
                && (string.IsNullOrEmpty(partname) || lv.Partname == partname)
                && lv.LVToken == token);
            if (result == null && provide)
            {
                result = new LicVal { Grouptype = grouptype, Parttype = parttype, LVToken = token, Partname = partname, ModuleID = moduleID };
                Add(result);
            }
            if (result != null)
            {
                result.tag = false;
            }
            return result;
        }

        /// <summary>
        /// Unlike getValue, ModuleID and Partname must match exactly here, and empty strings are
        /// not wildcards. All value fields are overwritten from lv, and LastApplied is set to
        /// server time. An LV marked deleteTag is skipped; its value stays marked for setDelIfTagged.
        /// (Joined from the older copy MelriRa/src/LpWeb/LicVal.cs.)
        /// </summary>
        public void createOrAdaptByLV(int grouptype, string moduleID, int parttype, string partname, LV lv)
        {
            if (lv.deleteTag == false)
            {
                LicVal licVal = Find(l => l.Grouptype == grouptype && l.Parttype == parttype
                    && (l.ModuleID ?? "") == (moduleID ?? "") && (l.Partname ?? "") == (partname ?? "") && l.LVToken == lv.LVToken);
                if (licVal == null)
                {
                    licVal = new LicVal { Grouptype = grouptype, Parttype = parttype, ModuleID = moduleID, Partname = partname, LVToken = lv.LVToken };
                    Add(licVal);
                }
                licVal.tag = false;
                licVal.LVValue = lv.LVValue;
                licVal.LVName = lv.LVName;
                licVal.Modifier = lv.Modifier;
                licVal.LVChangeValue = lv.LVChangeValue;
                licVal.isVisible = lv.isVisible;
                licVal.isSystem = lv.isSystem;
                licVal.Tag = lv.Tag;
                licVal.LastApplied = DateTime.Now;
            }
            else
            {
                log.Warn("Entry " + lv.LVToken + ":'" + lv.LVValue + "' is no longer part of the LVS and will be ignored!");
            }
        }

        /// <summary>
        /// First step of a sweep: marks every value; getValue unmarks the values still in use.
        /// </summary>
        public void setDelTag()
        {
            ForEach(lv => lv.tag = true);
        }

        /// <summary>
        /// Last step of a sweep: the values still marked are deleted on the next save.
        /// </summary>
        public void setDelIfTagged()
        {
            ForEach(lv => { if (lv.tag) lv.deleteMe(); });
        }
    }
}
