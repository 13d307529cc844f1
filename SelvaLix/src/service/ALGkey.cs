/*
 * Holds one key entry read from a configuration XML node: a module ID, a module name, a key string
 * and an integer key type. readFromNodeList fills all four values from child elements of the same
 * names, using an empty string or 0 for any that are absent. It returns 0 on success or 3002 when
 * an exception escapes. logMe writes the values to the debug log. ALGkeys creates one instance per
 * ActKey element and keeps only those whose read returned 0.
 */
namespace SelvaLix.service
{
    using System;
    using System.Data.SqlClient;
    using System.Reflection;
    using System.Xml;
    using log4net;
    using logconfig;
    using PelteLin;

    public class ALGkey
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private string sModuleID = "";
        private string sModulename = "";
        private string sTheKey = "";
        private int iKeyType = 0;

        public ALGkey()
        {

        }

        /// <summary>
        /// Gets or sets the Modulename
        /// </summary>
        public string Modulename
        {
            get
            {
                return sModulename;
            }

            set
            {
                sModulename = value;
            }
        }

        /// <summary>
        /// Gets or sets the ModuleID
        /// </summary>
        public string ModuleID
        {
            get
            {
                return sModuleID;
            }

            set
            {
                sModuleID = value;
            }
        }

        /// <summary>
        /// Gets or sets the TheKey
        /// </summary>
        public string TheKey
        {
            get
            {
                return sTheKey;
            }

            set
            {
                sTheKey = value;
            }
        }

        /// <summary>
        /// Gets or sets the KeyType
        /// </summary>
        public int KeyType
        {
            get
            {
                return iKeyType;
            }

            set
            {
                iKeyType = value;
            }
        }

        /// <summary>
        /// Every field is overwritten, so reusing an instance for a second node leaves nothing from
        /// the first. A null item makes the first SelectSingleNode throw, and the outer catch turns
        /// that into 3002.
        /// </summary>
        public int readFromNodeList(XmlNode item)
        {
            int ret = 0;
            try
            {
                XmlNode xnode;
                // The relative XPath matches only direct child elements with this name. If several
                // exist, the first one is used, and its InnerText joins the text of all its
                // descendants.
                xnode = item.SelectSingleNode("ModuleID");
                if (xnode != null)
                {
                    this.ModuleID = xnode.InnerText;
                }
                else
                {
                    this.ModuleID = "";
                }
                xnode = item.SelectSingleNode("Modulename");
                if (xnode != null)
                {
                    this.Modulename = xnode.InnerText;
                }
                else
                {
                    this.Modulename = "";
                }
                xnode = item.SelectSingleNode("TheKey");
                if (xnode != null)
                {
                    this.TheKey = xnode.InnerText;
                }
                else
                {
                    this.TheKey = "";
                }
                xnode = item.SelectSingleNode("KeyType");
                if (xnode != null)
                {
                    try
                    {
                        // Convert.ToInt16 throws on non-numeric text and on values outside
                        // -32768..32767. So "", "abc" and "70000" all end in the catch below with
                        // KeyType 0.
                        this.KeyType = Convert.ToInt16(xnode.InnerText);
                    }
                    catch
                    {
                        this.KeyType = 0;
                        // ModuleID has already been read at this point, so the message names the
                        // module whose key type was rejected.
                        log.Error("Module " + this.ModuleID + ": KeyType is no number. Setting to KEYTYPE_STANDARD...");
                    }
                }
                else
                {
                    this.KeyType = 0;
                }

                if (ret == 0)
                {
                    // The result of checkData becomes the return value of this method.
                    ret = checkData();
                }
            }
            catch (Exception exc)
            {
                log.Error("readFromNodeList in config failed", exc);
                ret = 3002;
            }

            return ret;
        }

        /// <summary>
        /// Returns 0, which readFromNodeList passes on as success.
        /// </summary>
        private int checkData()
        {
            int ret = 0;

            return ret;
        }

        /// <summary>
        /// idx only labels the output; logAll passes a running index that starts at 0.
        /// </summary>
        public void logMe(int idx)
        {
            log.Debug("algalgalgalg  content of ALGkey " + Convert.ToString(idx) + ":");
            log.Debug("  ModuleID     = " + this.ModuleID);
            log.Debug("  Modulename   = " + this.Modulename);
            log.Debug("  TheKey       = " + this.TheKey);
            log.Debug("  KeyType      = " + Convert.ToString(this.KeyType));
        }
    }
}
