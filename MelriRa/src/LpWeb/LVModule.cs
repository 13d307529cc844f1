/*
 * Groups one module's values into three parts: module-level data, per-key items and per-user
 * items. Each part is flattened into a list of alternating name and value strings for transport.
 * Every fill method includes an LV only when lv.useValue(mode) accepts it, and deleteTagAll
 * cascades into all three parts.
 */
using System;
using System.Collections.Generic;
using PelteLin.NET;
using log4net;

namespace LpWeb
{
    /// <summary>
    /// Summary description for LVModule.
    /// </summary>
    public class LVModule
    {


        #region ################### Parameters ######################
        /// <summary>
        /// Module-level values, keyed by token.
        /// </summary>
        public LVItem moduleData = new LVItem();
        /// <summary>
        /// One LVItem per user; an item's position in this list becomes the U index in
        /// fillModuleUserData.
        /// </summary>
        public LVColl moduleUsers = new LVColl();
        /// <summary>
        /// One LVItem per key; an item's position in this list becomes the K index in
        /// fillModuleKeyData.
        /// </summary>
        public LVColl moduleKeys = new LVColl();
        #endregion
        #region Getter/Setter Methods
        public String moduleID;

        #endregion
        #region ################ Constructors / Destructors ##########################
        public LVModule()
            : base()
        {
        }
        #endregion

        #region ################ Methods ##############################################
        #region ..... generic methods
        /// <summary>
        /// fills the data into a list 
        /// </summary>
        /// <param name="al">list to fill this object into</param>
        /// <param name="mode">Mode to transport (all/changed)</param>
        public void fillModuleData(List<string> al, int mode)
        {
            // Each selected LV appends two strings, the name "<moduleID>--<token>" and then its
            // value. For example, module "M1" with token 5 gives "M1--5".
            foreach (LV lv in moduleData.coll)
            {
                if (lv.useValue(mode))
                {
                    al.Add(moduleID + "--" + lv.LVToken.ToString());
                    al.Add(lv.getValue());
                }
            }
        }

        public void fillModuleKeyData(List<string> al, int mode)
        {
            // The index counts every key item, even one with nothing selected, so K numbers follow
            // list positions from 0. Each selected LV appends four strings: "M1--K0##1", the
            // value, "M1--K0##2", and isVisible as "True" or "False".
            int keyCounter = -1;
            foreach (LVItem item in moduleKeys.coll)
            {
                keyCounter++;
                foreach (LV lv in item.coll)
                {
                    if (lv.useValue(mode))
                    {
                        al.Add(moduleID + "--K" + keyCounter + "##1");
                        al.Add(lv.getValue());
                        al.Add(moduleID + "--K" + keyCounter + "##2");
                        al.Add(lv.isVisible.ToString());
                    }
                }
            }
        }

        public void fillModuleUserData(List<string> al, int mode)
        {
            // The index counts every user item from 0. Each selected LV appends
            // "<moduleID>--U<index>##<token>" and then its value; for example, token 3 of the
            // second user in module M1 gives "M1--U1##3".
            int keyCounter = -1;
            foreach (LVItem item in moduleUsers.coll)
            {
                keyCounter++;
                foreach (LV lv in item.coll)
                {
                    if (lv.useValue(mode))
                    {
                        al.Add(moduleID + "--U" + keyCounter + "##" + lv.LVToken);
                        al.Add(lv.getValue());
                    }
                }
            }
        }

        /// <summary>
        /// Flags every LV in all three parts; nothing is removed.
        /// </summary>
        public void deleteTagAll()
        {
            moduleData.deleteTagAll();
            moduleKeys.deleteTagAll();
            moduleUsers.deleteTagAll();
        }
        #endregion
        #endregion
    }
}
