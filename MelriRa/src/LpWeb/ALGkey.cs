/*
 * A single generated key with its module ID, module name, key text and numeric key type.
 * readFromNodeList fills it from the child elements of one <ActKey> node, and logMe writes its
 * fields to the debug log.
 */
using System;
using System.Web;
using System.Xml;
using System.Reflection;

using PelteLin.NET;

using log4net;

using log4net.Util;

namespace LpWeb
{
    public class ALGkey
    {
        /// <summary>LogService for log4Net</summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region members

        /// <summary>
        /// Starts at 0 for a new instance. readFromNodeList overwrites it with the parsed KeyType
        /// or KEYTYPE_STANDARD.
        /// </summary>
        private int iKeyType;
        private String sModuleID = "";
        private String sModulename = "";
        private String sTheKey = "";

        #endregion //members

        public ALGkey()
        {
        }

        #region public methods and properties

        public string Modulename
        {
            get { return sModulename; }
            set { sModulename = value; }
        }

        public string ModuleID
        {
            get { return sModuleID; }
            set { sModuleID = value; }
        }

        public string TheKey
        {
            get { return sTheKey; }
            set { sTheKey = value; }
        }

        public int KeyType
        {
            get { return iKeyType; }
            set { iKeyType = value; }
        }

        // read module with content of <ActKey> from xml
        public Int32 readFromNodeList(XmlNode item)
        {
            Int32 ret = 0;
            try
            {
                // ModuleID
                XmlNode node = item.SelectSingleNode("ModuleID");
                if (node != null)
                {
                    ModuleID = node.InnerText;
                }
                else
                {
                    ModuleID = "";
                }

                // Modulename
                node = item.SelectSingleNode("Modulename");
                if (node != null)
                {
                    Modulename = node.InnerText;
                }
                else
                {
                    Modulename = "";
                }


                // TheKey
                node = item.SelectSingleNode("TheKey");
                if (node != null)
                {
                    TheKey = node.InnerText;
                }
                else
                {
                    TheKey = "";
                }

                // Keytype
                node = item.SelectSingleNode("KeyType");
                if (node != null)
                {
                    try
                    {
                        // Convert.ToInt16 throws for text such as "" or "abc" and for values
                        // outside the Int16 range, such as "40000". All of these fall back to
                        // KEYTYPE_STANDARD with an error logged.
                        KeyType = System.Convert.ToInt16(node.InnerText);
                    }
                    catch
                    {
                        KeyType = (int)KeyTypes.KEYTYPE_STANDARD;
                        log.Error("Module " + ModuleID + ": KeyType is no number. Setting to KEYTYPE_STANDARD...");
                    }
                }
                else
                {
                    KeyType = (int)KeyTypes.KEYTYPE_STANDARD;
                }

                if (ret == 0)
                {
                    // checkData as written returns 0, so the result here is 0 unless an exception
                    // escaped the reads above. In that case the result is
                    // ALGCallErrorParsingBackXml.
                    ret = checkData();
                }
            }
            catch (Exception e)
            {
                log.Error("readFromNodeList in config failed", e);
                ret = (int)errors.ALGCallErrorParsingBackXml;
            }
            return ret;
        }

        // check read
        private Int32 checkData()
        {
            Int32 ret = 0;

            return ret;
        }

        // logMe
        public void logMe(int idx)
        {
            log.Debug("algalgalgalg  content of ALGkey " + System.Convert.ToString(idx) + ":");
            log.Debug("  ModuleID     = " + ModuleID);
            log.Debug("  Modulename   = " + Modulename);
            log.Debug("  TheKey       = " + TheKey);
            log.Debug("  KeyType      = " + System.Convert.ToString(KeyType));
        }

        #endregion
    } // ALGkey
}
