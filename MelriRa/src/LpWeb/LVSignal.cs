/*
 * Holds the token-keyed values of one signal and flattens the selected ones into name and value
 * strings, in the same way LVModule does for module data.
 */
using System;
using System.Collections.Generic;
using PelteLin.NET;
using log4net;

namespace LpWeb
{
    /// <summary>
    /// Summary description for LVSignal.
    /// </summary>
    public class LVSignal
    {

        public String signalID;

        #region ################### Parameters ######################
		public LVItem signalData = new LVItem();
		#endregion
        #region ################ Constructors / Destructors ##########################
        public LVSignal()
            : base()
        {
        }
        #endregion

        /// <summary>
        /// Each LV accepted by useValue(mode) appends "&lt;signalID&gt;--&lt;token&gt;" and then
        /// its value.
        /// </summary>
        public void fillSignalData(List<string> al, int mode)
		{
			foreach (LV lv in signalData.coll)
			{
				if (lv.useValue(mode))
				{
					al.Add(signalID + "--" + lv.LVToken.ToString());
					al.Add(lv.getValue());
				}
			}
		}


        public void deleteTagAll()
		{
			signalData.deleteTagAll();
		}
	}
}
