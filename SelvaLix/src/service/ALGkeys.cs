/*
 * Loads a list of ALGkey entries from an XML file and reports them to a DataWorker. readFromXML
 * empties the list, parses every ActKey element with ALGkey.readFromNodeList and appends only
 * entries that read without error. returnAndProtocollAnswerKeys then walks the list through
 * getAndProtocollAllKeys. That method joins each key and module ID into one semicolon-separated
 * string and passes each key with its type to the DataWorker. The methods return 0 or a numeric
 * error code instead of throwing.
 */
namespace SelvaLix.service
{
    using System;
    using System.Collections;
    using System.Data.SqlClient;
    using System.Reflection;
    using System.Xml;
    using log4net;
    using logconfig;
    using PelteLin;

    /// <summary>
    /// The list is untyped; the loops below cast each element to ALGkey, so an element of any other
    /// type makes them throw.
    /// </summary>
    public class ALGkeys : ArrayList
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ALGkeys()
        {
        }

        public int readFromXML(string filename)
        {
            int ret = 0;
            try
            {
                XmlDocument configXML = new XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities that the file
                // references.
                configXML.XmlResolver = null;

                if (configXML != null)
                {
                    // The list is cleared before loading, so a file that fails to load leaves the
                    // list empty rather than holding the previous contents.
                    this.Clear();
                    configXML.Load(filename);
                    log.Debug("ALGkeys-file '" + filename + "' successfully opened...");
                    // GetElementsByTagName matches ActKey elements at any depth, in document
                    // order.
                    XmlNodeList xmlRepoNodes = configXML.GetElementsByTagName("ActKey");
                    if (xmlRepoNodes.Count != 0)
                    {
                        log.Debug("Reading " + Convert.ToString(xmlRepoNodes.Count) + " ActKeys...");
                        foreach (XmlNode item in xmlRepoNodes)
                        {
                            ALGkey key = new ALGkey();
                            int ret_i = key.readFromNodeList(item);
                            // A failed entry is skipped, but the loop goes on and ret keeps the
                            // code of the last failure. For example, if the second of three
                            // entries fails with 3002, two keys are stored and 3002 is returned.
                            if (ret_i != 0)
                            {
                                log.Warn("Reading of ALGkey failed with " + Convert.ToString(ret_i));
                                ret = ret_i;
                            }
                            else
                            {
                                this.Add(key);
                            }
                        }
                        if (ret == 0)
                        {
                            if (this.Count == 0)
                            {
                                ret = 3017;
                            }
                        }
                    }
                    else
                    {
                        // A file with no ActKey element at all yields 3017.
                        ret = 3017;
                    }
                }
                else
                {
                    ret = 3016;
                }
            }
            catch (Exception exc)
            {
                log.Error("Error in readFromXML", exc);
                ret = 3002;
            }
            return ret;
        }

        /// <summary>
        /// keys is cleared first because getAndProtocollAllKeys appends to whatever the string
        /// already holds. usedInstcodeType is stored on the request after the keys are reported,
        /// even when that reporting returned 3999. Only an exception from the assignment itself
        /// yields 3999 here.
        /// </summary>
        public int returnAndProtocollAnswerKeys(DataWorker dw, int usedInstcodeType, ref string keys)
        {
            log.Debug("Protocolling answer keys...");
            int ret = 0;
            keys = "";

            try
            {
                ret = getAndProtocollAllKeys(dw, ref keys);

                dw.req_bo.request.UsedInstcodeType = usedInstcodeType;
            }
            catch (Exception exc)
            {
                log.Error("Protocolling answer keys failed", exc);
                ret = 3999;
            }
            return ret;
        }

        /// <summary>
        /// Entries (K1, M1) and (K2, M2) give "K1;M1;K2;M2". An empty list leaves keys unchanged
        /// and returns 0. If an exception occurs partway, keys keeps what was appended up to that
        /// point, and earlier entries have already been passed to the DataWorker.
        /// </summary>
        public int getAndProtocollAllKeys(DataWorker dw, ref string keys)
        {
            int ret = 0;

            try
            {
                foreach (ALGkey item in this)
                {
                    //      fill return string
                    if (!String.IsNullOrEmpty(keys))
                    {
                        keys = keys + ";";
                    }
                    keys = keys + item.TheKey + ";" + item.ModuleID;
                    dw.addUnacknowledgedAnswerKey(item.TheKey, item.KeyType);
                }
            }
            catch (Exception exc)
            {
                log.Error("getAndProtocollAllKeys() failed.",exc);
                ret = 3999;
            }
            return ret;
        }

        /// <summary>
        /// Writes the count and then each entry at debug level, numbered from 0.
        /// </summary>
        public void logAll()
        {
            log.Debug("ALGALGALG All " + Convert.ToString(this.Count) + " ALGkeys:");
            int idx = 0;
            foreach (ALGkey item in this)
            {
                item.logMe(idx++);
            }
        }
    }
}
