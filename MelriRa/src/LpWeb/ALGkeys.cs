/*
 * A list of ALGkey objects loaded from a generator answer file. It turns the keys into the reply
 * string sent back and records each one as an unacknowledged answer. readFromXML fills the list;
 * returnAndProtocollAnswerKeys, via getAndProtocollAllKeys, then reads it and writes each key to
 * the DataWorker.
 */
using System;
using System.Web;
using System.Xml;
using System.Collections;
using System.Reflection;

using PelteLin.NET;

using log4net;

namespace LpWeb
{
    /// <summary>
    /// Summary description for ALGkeys
    /// </summary>
    public class ALGkeys : ArrayList
    {
        /// <summary>LogService for log4Net</summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region public methods

        // read XML-file
        public Int32 readFromXML(String filename)
        {
            Int32 ret = 0;
            try
            {
                XmlDocument xdoc = new XmlDocument();
                if (xdoc != null)
                {
                    Clear();
                    xdoc.Load(filename);
                    log.Debug("ALGkeys-file '" + filename + "' successfully opened...");
                    XmlNodeList algkeys = xdoc.GetElementsByTagName("ActKey");
                    if (algkeys.Count != 0)
                    {
                        log.Debug("Reading " + System.Convert.ToString(algkeys.Count) + " ActKeys...");
                        for (int a = 0; a < algkeys.Count; a++)
                        {
                            ALGkey myalgkey = new ALGkey();
                            int readret = myalgkey.readFromNodeList(algkeys.Item(a));
                            // A key that fails to read is skipped while later ones are still
                            // added. ret keeps the code of the last failure, so partial lists can
                            // come back with a non-zero result.
                            if (readret != (int)errors.NoError)
                            {
                                log.Warn("Reading of ALGkey failed with " + System.Convert.ToString(readret));
                                ret = readret;
                            }
                            else
                                Add(myalgkey);
                        }
                        // Covers the case where ActKey elements exist but none were added, without
                        // any reported failure. The result is then ALGCallGotNoKeys.
                        if ((ret == 0) && (Count == 0))
                            ret = (int)errors.ALGCallGotNoKeys;
                    }
                    else
                        ret = (int)errors.ALGCallGotNoKeys;
                }
                else
                    ret = 3016;
            }
            catch (Exception ex)
            {
                log.Error("Error in readFromXML", ex);
                ret = (int)errors.ALGCallErrorParsingBackXml;
            }
            return ret;
        }

        /// <summary>
        /// Clears keys first, then builds it from all keys. UsedInstcodeType is written onto the
        /// request even when key building returned an error code, and is skipped only if an
        /// exception is thrown.
        /// </summary>
        public Int32 returnAndProtocollAnswerKeys(SJDBProperty dbp, DataWorker dw, Int32 usedInstcodeType, ref String keys)
        {
            log.Debug("Protocolling answer keys...");

            Int32 ret = (int)errors.NoError;
            keys = "";
            try
            {
                ret = getAndProtocollAllKeys(dbp, dw, ref keys);
                dw.req.getFieldByName("UsedInstcodeType").AsInteger = (Int32)usedInstcodeType;
            }
            catch (Exception ex)
            {
                log.Error("Protocolling answer keys failed", ex);
                ret = (int)errors.ALGCallOtherError;
            }

            return ret;
        }

        /// <summary>
        /// Appends to whatever keys already holds, as "key;moduleID" pairs joined by ";". For
        /// example, keys A/M1 and B/M2 give "A;M1;B;M2". If an exception stops the loop, keys stays
        /// partly built and the earlier keys stay registered with dw.
        /// </summary>
        public Int32 getAndProtocollAllKeys(SJDBProperty dbp, DataWorker dw, ref String keys)
        {
            Int32 ret = (int)errors.NoError;

            try
            {
                foreach (ALGkey myalgKey in this)
                {
                    if (!keys.Equals(""))
                        keys = keys + ";";
                    keys = keys + myalgKey.TheKey + ";" + myalgKey.ModuleID;
                    // Each key is registered with its KeyType as unacknowledged. A later
                    // acknowledge call is what marks it as received.
                    dw.addUnacknowledgedAnswerKey((String)myalgKey.TheKey, myalgKey.KeyType);
                }
            }
            catch (Exception ex)
            {
                log.Error("getAndProtocollAllKeys() failed.", ex);
                ret = (int)errors.ALGCallOtherError;
            }


            return ret;
        }

        // logALL
        public void logAll()
        {
            log.Debug("ALGALGALG All " + System.Convert.ToString(Count) + " ALGkeys:");
            int i = 0;
            foreach (ALGkey alg in this)
            {
                alg.logMe(i++);
            }
        }

        #endregion // public methods
    } // ALGkeys
}
