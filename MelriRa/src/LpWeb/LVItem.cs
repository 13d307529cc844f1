/*
 * Holds the LV values of one named item, keyed by integer token. getOrAdd finds or creates the LV
 * for a token, and deleteTagAll flags every LV for deletion without removing any.
 */
using System;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using System.Data.SqlClient;
using PelteLin.NET;
using log4net;

namespace LpWeb
{
	/// <summary>
	/// Summary description for LVItem.
	/// </summary>
	public class LVItem
	{
		#region ################### Parameters ######################


		/// <summary>
		/// Tokens stay unique only while LVs are added through getOrAdd.
		/// </summary>
		public List<LV> coll = new List<LV>();
		#endregion
		#region Getter/Setter Methods
		public String itemname;

		#endregion
		#region ################ Constructors / Destructors ##########################
		public LVItem() : 
			base()
		{
		}
        #endregion

        #region ################ Methods ##############################################
        #region ..... generic methods
        /// <summary>
        /// get or add a LV by its token
        /// </summary>
        /// <param name="token">Token to add</param>
        /// <returns>The generated LV</returns>
        public LV getOrAdd(int token)
        {
            // Linear scan returning the first LV with the same token. If there is none, a new LV
            // with that token is appended, so the result is never null.
            LV tmpLV = null;
            foreach (LV actLV in coll)
            {
                if (actLV.LVToken == token)
                {
                    tmpLV = actLV;
                    break;
                }
            }
            if (tmpLV == null)
            {
                tmpLV = new LV();
                tmpLV.LVToken = token;
                coll.Add(tmpLV);
            }
            return tmpLV;
        }

        /// <summary>
        /// Only sets the flag; the LVs remain in coll.
        /// </summary>
        public void deleteTagAll()
        {
            foreach (LV lv in coll)
            {
                lv.deleteTag = true;
            }
        }
        #endregion
        #endregion
    }
}
