/*
 * Holds one data field's list of value mappings, each ManipulationItem pairing a database value
 * with the text shown for it, and translates in both directions. Lookups scan items in insertion
 * order and the first match wins, with an item whose DatabaseValue is {VALUE} matching any input.
 * An item may point to a nested ManipulationField through DependingField. Adding any item that
 * reports IsDepending sets a flag that makes DB2DisplayValue consult those nested fields when no
 * direct mapping matches. Prepare4DDL flattens the mappings into one sorted, delimited string for
 * a drop-down list.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace MKDataManipulation
{
    /// <summary>
    /// Typed wrapper over CollectionBase's untyped List; the indexers and Get cast with as, so an
    /// element of another type reads back as null.
    /// </summary>
    public class ManipulationField : CollectionBase
    {
        /// <summary>
        /// Display2DBValue writes this name in front of each value in depending mode, and
        /// GetDepGridIndex matches a nested field's copy of it against column captions.
        /// </summary>
        private string sDataField;
        private string sFieldCaption;
        /// <summary>
        /// Written only by the constructor and Add, so it turns true once any added item reports
        /// IsDepending and stays true after that item is removed or replaced.
        /// </summary>
        private bool bDepending;

        /// <summary>
        /// Property for the backlink to the database field
        /// </summary>
        public string DataField
        {
            get
            {
                return sDataField;
            }
            set
            {
                sDataField = value;
            }
        }
        
        /// <summary>
        /// Property for the caption to use for the displayed field
        /// </summary>
        public string FieldCaption
        {
            get
            {
                return sFieldCaption;
            }
            set
            {
                sFieldCaption = value;
            }
        }

        public ManipulationItem this[int index]
        {
            get
            {
                return List[index] as ManipulationItem;
            }
            set
            {
                List[index] = value;
            }
        }

        /// <summary>
        /// Both accessors lower-case the key and each DatabaseValue before comparing. The getter
        /// returns the first match or null. The setter overwrites every matching position and adds
        /// nothing when none matches, and because it bypasses Add, bDepending is not updated.
        /// </summary>
        public ManipulationItem this[string dbvalue]
        {
            get
            {
                foreach (ManipulationItem item in this)
                {
                    if (item.DatabaseValue.ToLower() == dbvalue.ToLower())
                    {
                        return item;
                    }
                }
                return null;
            }
            set
            {
                for (int i = 0; i < this.Count; i++)
                {
                    if (this[i].DatabaseValue.ToLower() == dbvalue.ToLower())
                    {
                        this[i] = value;
                    }
                }
            }
        }

        public bool IsDepending
        {
            get
            {
                return bDepending;
            }
        }

        public ManipulationItem Get(int index)
        {
            return List[index] as ManipulationItem;
        }

        /// <summary>
        /// The only member that sets bDepending, so items must come in through here for
        /// DB2DisplayValue to search nested fields by default.
        /// </summary>
        public void Add(ManipulationItem item)
        {
            if (item.IsDepending)
            {
                bDepending = true;
            }
            List.Add(item);
        }

        public ManipulationField(string datafield, string caption)
        {
            sDataField = datafield;
            sFieldCaption = caption;
            bDepending = false;
        }

        /// <summary>
        /// Asks each nested field to translate the value and returns the first one whose answer
        /// differs from the input, taking a changed result as a hit; null when no nested field
        /// changes it.
        /// </summary>
        public ManipulationField DependingFieldForValue(string dependingValue)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this.Get(i).DependingField != null)
                {
                    if (this.Get(i).DependingField.DB2DisplayValue(dependingValue, string.Empty) != dependingValue)
                    {
                        return this.Get(i).DependingField;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same scan as DependingFieldForValue, but returns the DatabaseValue of the item that owns
        /// the hit, or empty when none translates the value.
        /// </summary>
        public string ValueFromDepending(string dependingValue)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this.Get(i).DependingField != null)
                {
                    if (this.Get(i).DependingField.DB2DisplayValue(dependingValue, string.Empty) != dependingValue)
                    {
                        return this.Get(i).DatabaseValue;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Turns null into empty and trims other input before delegating, and lets bDepending
        /// decide whether nested fields are consulted.
        /// </summary>
        public string DB2DisplayValue(string dbval, string dependingValue)
        {
            
            return DB2DisplayValue(dbval == null ? string.Empty : dbval.Trim(), dependingValue, bDepending);
        }

        /// <summary>
        /// dbval must not be null here because it is trimmed unconditionally; the overload above
        /// guarantees that. Without a direct match, bFromDepending chooses between asking nested
        /// fields (empty if all answer empty) and returning the input unchanged. Example: items 1
        /// to One and 2 to Two, input '3': with the flag and no nested fields the result is empty,
        /// without it '3'.
        /// </summary>
        public string DB2DisplayValue(string dbval, string dependingValue, bool bFromDepending)
        {
            for (int i = 0; i < this.Count; i++)
            {
                // Only DatabaseValue is compared against the trimmed input; AlternateDatabaseValue
                // and DisplayValue are compared as given. Because a {VALUE} item matches anything,
                // one placed first shadows every later mapping.
                if (this.Get(i).DatabaseValue == dbval.Trim() || this.Get(i).AlternateDatabaseValue == dbval || this.Get(i).DisplayValue == dbval || this.Get(i).DatabaseValue == "{VALUE}")
                {
                    // get the desired display value
                    return this.Get(i).GetDisplayValue(dbval, dependingValue);
                }
            }
            if (bFromDepending)
            {
                for (int i = 0; i < this.Count; i++)
                {
                    if (this.Get(i).DependingField != null)
                    {
                        string sRes = this.Get(i).GetDisplayValue(dbval, dependingValue);
                        if (!string.IsNullOrEmpty(sRes))
                        {
                            return sRes;
                        }
                    }
                }
                return "";
            }
            else
            {
                return dbval;
            }
            
        }
        /// <summary>
        /// Get the ImageText from a given value for the actual DatabaseField
        /// </summary>
        /// <param name="dbval">Value to select the imageText for</param>
        /// <returns></returns>
        public string DB2ImageText(string dbval)
        {
            // Same match order and {VALUE} wildcard as DB2DisplayValue, but DatabaseValue is
            // compared untrimmed and nested fields are never searched; empty when nothing matches.
            for (int i = 0; i < this.Count; i++)
            {
                if (this.Get(i).DatabaseValue == dbval || this.Get(i).AlternateDatabaseValue == dbval || this.Get(i).DisplayValue == dbval || this.Get(i).DatabaseValue == "{VALUE}")
                {
                    return this.Get(i).ImageText;
                }
            }
            return "";
        }

        public int GetDepGridIndex(System.Data.DataColumnCollection columns, string dbval)
        {
            // Columns form the outer loop, so the lowest matching column index wins regardless of
            // item order. A column is a hit when its Caption equals the DataField of the nested
            // field of a depending item matching dbval; -1 when no pair agrees.
            for (int c = 0; c < columns.Count; c++)
            {
                for (int i = 0; i < this.Count; i++)
                {
                    if (this.Get(i).DatabaseValue == dbval || this.Get(i).AlternateDatabaseValue == dbval || this.Get(i).DisplayValue == dbval || this.Get(i).DatabaseValue == "{VALUE}")
                    {
                        if (this.Get(i).IsDepending)
                        {
                            if (columns[c].Caption == this.Get(i).DependingField.DataField)
                            {
                                return c;
                            }
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Get the DatabaseValue for a given Displayvalue
        /// </summary>
        /// <param name="displayval">the given displayed value</param>
        /// <returns>the DatabaseValue for the given display value</returns>
        public string Display2DBValue(string displayval)
        {
            return Display2DBValue(displayval, false);
        }

        /// <summary>
        /// Get the DatabaseValue for a given Displayvalue
        /// </summary>
        /// <param name="displayval">the given displayed value</param>
        /// <returns>the DatabaseValue for the given display value</returns>
        public string Display2DBValue(string displayval, bool depending)
        {
            // Unlike the display lookup, every item is asked and all non-empty results are joined
            // with commas. Example: DataField 'status' and items returning '1' and '3' give
            // 'status=1,status=3' in depending mode, '1,3' otherwise. With no hit, depending mode
            // gives empty and the other mode passes the display value through.
            string sTmp;
            string sRes = "";
            for (int i = 0; i < this.Count; i++)
            {
                sTmp = this.Get(i).GetDBValue(displayval);
                if (sTmp != "")
                {
                    if (sRes != "")
                    {
                        sRes += ",";
                    }
                    if (depending)
                    {
                        sRes += this.DataField + "=" + sTmp;
                    }
                    else
                    {
                        sRes += sTmp;
                    }
                }
            }
            if (sRes != "")
            {
                return sRes;
            }
            else
            {
                if (depending)
                {
                    return "";
                }
                else
                {
                    return displayval;
                }
            }
        }

        /// <summary>
        /// Groups database values by the text shown in the list. Plain items are grouped by
        /// DisplayValue and {DEPENDING} items by DefaultValue, while other brace-wrapped display
        /// values are dropped. Values under one key are joined with '-,-', each entry is written as
        /// key-|-values, and entries are joined by ';' and sorted. Example: (Yes,1), (Yes,Y),
        /// (No,0) give 'No-|-0;Yes-|-1-,-Y'; an empty collection gives an empty string.
        /// </summary>
        public string Prepare4DDL()
        {
            string sRes = "";
            // Keys compare case-sensitively, so 'Yes' and 'yes' become separate entries; the
            // dictionary's own order is discarded by the sort below.
            System.Collections.Generic.Dictionary<string, string> dic = new System.Collections.Generic.Dictionary<string, string>();
            for (int i = 0; i < Count; i++)
            {
                if (this[i].DisplayValue.StartsWith("{") && this[i].DisplayValue.EndsWith("}"))
                {
                    if (this[i].DisplayValue == "{DEPENDING}")
                    {
                        if (dic.ContainsKey(this[i].DefaultValue))
                        {
                            dic[this[i].DefaultValue] += "-,-" + this[i].DatabaseValue;
                        }
                        else
                        {
                            dic.Add(this[i].DefaultValue, this[i].DatabaseValue);
                        }
                    }
                }
                else
                {
                    if (dic.ContainsKey(this[i].DisplayValue))
                    {
                        dic[this[i].DisplayValue] += "-,-" + this[i].DatabaseValue;
                    }
                    else
                    {
                        dic.Add(this[i].DisplayValue, this[i].DatabaseValue);
                    }
                }
            }
            foreach (KeyValuePair<string, string> kvp in dic)
            {
                if (!string.IsNullOrEmpty(sRes))
                {
                    sRes += ";";
                }
                sRes += kvp.Key + "-|-" + kvp.Value;
            }
            if (!string.IsNullOrEmpty(sRes))
            {
                // Splitting the joined text back into entries is what allows the sort;
                // ArrayList.Sort compares whole 'key-|-values' strings with the default comparer,
                // so entries end up ordered by key.
                string[] sItems = sRes.Split(new string[1] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                ArrayList list2 = new ArrayList();
                foreach (string sTmp in sItems)
                {
                    list2.Add(sTmp);
                }
                list2.Sort();
                sRes = "";
                for (int i = 0; i < list2.Count; i++)
                {
                    if (!string.IsNullOrEmpty(sRes))
                    {
                        sRes += ";";
                    }
                    sRes += list2[i].ToString();
                }
            }
            return sRes;
        }


        /// <summary>
        /// Builds the same '-|-', '-,-' and ';' format, but finds existing keys by searching the
        /// text built so far instead of a dictionary. A {DEPENDING} item appends the nested field's
        /// whole Prepare4DDL output. If the text then starts with DefaultValue, this item's
        /// DatabaseValue is spliced into that entry; otherwise a new DefaultValue entry is
        /// appended.
        /// </summary>
        public string Prepare4DDLOLD()
        {
            string sRes = "";
            for (int i = 0; i < Count; i++)
            {
                if (this[i].DisplayValue.StartsWith("{") && this[i].DisplayValue.EndsWith("}"))
                {
                    if (this[i].DisplayValue == "{DEPENDING}")
                    {
                        if (!string.IsNullOrEmpty(sRes))
                        {
                            sRes += ";";
                        }
                        sRes += this[i].DependingField.Prepare4DDL();
                        if (sRes.StartsWith(this[i].DefaultValue))
                        {
                            if (sRes.IndexOf("-|-" + this[i].DatabaseValue + "-,-") == -1
                                || sRes.IndexOf("-|-" + this[i].DatabaseValue + ";") == -1
                                || sRes.EndsWith("-|-" + this[i].DatabaseValue)
                                )
                            {
                                sRes = sRes.Replace(this[i].DefaultValue + "-|-", this[i].DefaultValue + "-|-" + this[i].DatabaseValue + "-,-");
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(sRes))
                            {
                                sRes += ";";
                            }
                            sRes += this[i].DefaultValue + "-|-" + this[i].DatabaseValue;
                        }
                    }
                }
                else
                {
                    if (sRes.IndexOf(this[i].DisplayValue) != -1
                        || sRes.IndexOf(this[i].DisplayValue + "-|-") != -1
                        )
                    {
                        if (sRes.IndexOf("-|-" + this[i].DatabaseValue + "-,-") == -1
                            || sRes.IndexOf("-|-" + this[i].DatabaseValue + ";") == -1
                            || sRes.EndsWith("-|-" + this[i].DatabaseValue)
                            )
                        {
                            // Inserts the new value directly after the key, so it ends up first in
                            // that entry's value list.
                            sRes = sRes.Replace(this[i].DisplayValue + "-|-", this[i].DisplayValue + "-|-" + this[i].DatabaseValue + "-,-");
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(sRes))
                        {
                            sRes += ";";
                        }
                        sRes += this[i].DisplayValue + "-|-" + this[i].DatabaseValue;
                    }
                }
            }
            if (!string.IsNullOrEmpty(sRes))
            {
                string[] sItems = sRes.Split(new string[1] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                ArrayList list2 = new ArrayList();
                foreach (string sTmp in sItems)
                {
                    list2.Add(sTmp);
                }
                list2.Sort();
                sRes = "";
                for (int i = 0; i < list2.Count; i++)
                {
                    if (!string.IsNullOrEmpty(sRes))
                    {
                        sRes += ";";
                    }
                    sRes += list2[i].ToString();
                }
            }
            return sRes;
        }

    }
}
