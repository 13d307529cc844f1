/*
 * Keeps a list of LVModule objects that is looked up by moduleID, with get-or-add semantics, and
 * cascades deletion tagging into every module.
 */
using System.Data.SqlClient;
using System.Collections.Generic;
using PelteLin.NET;
using log4net;

namespace LpWeb
{
	/// <summary>
	/// Summary description for LVModules.
	/// </summary>
	public class LVModules
	{

        #region ################### Parameters ######################
        public List<LVModule> coll = new List<LVModule>();
		#endregion
		#region ################ Constructors / Destructors ##########################
		public LVModules() :
			base()
		{
		}
        #endregion

        #region ################ Methods ##############################################
        #region ..... generic methods
        /// <summary>
        /// Linear scan with case-sensitive string ==, returning the first match. If there is none,
        /// a new module with only its ID set is appended, so the result is never null.
        /// </summary>
        public LVModule getOrAddByID(string moduleID)
        {
            LVModule tmpModule = null;
            foreach (LVModule module in coll)
            {
                if (module.moduleID == moduleID)
                {
                    tmpModule = module;
                    break;
                }
            }
            if (tmpModule == null)
            {
                tmpModule = new LVModule();
                tmpModule.moduleID = moduleID;
                coll.Add(tmpModule);
            }

            return tmpModule;

        }

        /// <summary>
        /// Cascades into each module's data, key and user lists.
        /// </summary>
        public void deleteTagAll()
        {
            foreach (LVModule module in coll)
            {
                module.deleteTagAll();
            }
        }

        #endregion
        #endregion
    }
}
