/*
 * Keeps a list of LVItem objects that is looked up by item name, with get-or-add semantics. It can
 * also flag every LV of every item for deletion in one call.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using PelteLin.NET;
using log4net;

namespace LpWeb
{
	/// <summary>
	/// Summary description for LVColl.
	/// </summary>
	public class LVColl
	{
		
		#region ################### Parameters ######################
		/// <summary>
		/// Kept in insertion order. Names stay unique only while items are added through
		/// getOrAddByName.
		/// </summary>
		public List<LVItem> coll = new List<LVItem>();
		#endregion
		#region Getter/Setter Methods
		public String collname;

		#endregion
		#region ################ Constructors / Destructors ##########################
		public LVColl() : 
			base()
		{
		}
        #endregion
        #region ################ Methods ##############################################
        #region ..... generic methods

        /// <summary>
        /// Linear scan comparing itemname with ordinal, case-sensitive ==, returning the first
        /// match. If nothing matches, a new item with that name is appended and returned, so the
        /// result is never null.
        /// </summary>
        public LVItem getOrAddByName(string name)
        {
            LVItem tmpItem = null;
            foreach (LVItem item in coll)
            {
                if (item.itemname == name)
                {
                    tmpItem = item;
                    break;
                }
            }
            if (tmpItem == null)
            {
                tmpItem = new LVItem();
                tmpItem.itemname = name;
                coll.Add(tmpItem);
            }

            return tmpItem;
            
        }
        /// <summary>
        /// Sets deleteTag on each LV of each item. Nothing is removed from either list.
        /// </summary>
        public void deleteTagAll()
        {
            foreach (LVItem item in coll)
            {
                foreach (LV lv in item.coll)
                {
                    lv.deleteTag = true;
                }
            }
        }
        #endregion
        #endregion
    }
}
