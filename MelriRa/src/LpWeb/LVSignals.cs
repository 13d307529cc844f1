/*
 * Keeps a list of LVSignal objects that is looked up by signalID, with get-or-add semantics, and
 * cascades deletion tagging into every signal.
 */
using System.Data.SqlClient;
using System.Collections.Generic;
using PelteLin.NET;
using log4net;

namespace LpWeb
{
    /// <summary>
    /// Summary description for LVSignals.
    /// </summary>
    public class LVSignals
    {

        #region ################### Parameters ######################
        public List<LVSignal> coll = new List<LVSignal>();
        #endregion
        #region ################ Constructors / Destructors ##########################
        public LVSignals()
            : base()
        {
        }
        #endregion

        #region ################ Methods ##############################################
        #region ..... generic methods
        /// <summary>
        /// Linear scan with case-sensitive ==; the loop variable named module holds an LVSignal. If
        /// nothing matches, a new signal with only its ID set is appended, so the result is never
        /// null.
        /// </summary>
        public LVSignal getOrAddByID(string signalID)
        {
            LVSignal tmpSignal = null;
            foreach (LVSignal module in coll)
            {
                if (module.signalID == signalID)
                {
                    tmpSignal = module;
                    break;
                }
            }
            if (tmpSignal == null)
            {
                tmpSignal = new LVSignal();
                tmpSignal.signalID = signalID;
                coll.Add(tmpSignal);
            }

            return tmpSignal;

        }
        /// <summary>
        /// Cascades to each signal's deleteTagAll, which flags its LVs without removing them.
        /// </summary>
        public void deleteTagAll()
        {
            foreach (LVSignal module in coll)
            {
                module.deleteTagAll();
            }
        }
        #endregion
        #endregion
    }
}
