/*
 * Keeps an ordered list of LPConfig entries, found by position or by name, and rebuilds it from
 * the Configs element of a project XML node. Reading clears the list first, then adds one entry
 * per Config child in document order. Lookups by name walk the list from the start.
 */
using System.Collections;
using System.Reflection;
using System.Xml;
using static PelteLinMySQL.NET.SWUtil;
using log4net;

namespace SelvaLix.service
{
    public class LPConfigs : ArrayList
    {
        private static readonly ILog log
            = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Every element must be an LPConfig, since the as-cast turns any other element into null.
        /// </summary>
        public LPConfig this[int index]
        {
            get { return base[index] as LPConfig; }
            set { base[index] = value; }
        }

        /// <summary>
        /// The getter returns the first entry whose name matches exactly (case-sensitive) or null.
        /// The setter replaces every matching entry and adds nothing when no name matches.
        /// </summary>
        public LPConfig this[string confname]
        {
            get
            {
                LPConfig autocfg;
                for ( var i = 0; i < this.Count; i++ )
                {
                    autocfg = this[i];
                    if ( autocfg.Configname == confname) return autocfg;
                }
                return null;
            }
            set
            {
                for (var i = 0; i < this.Count; i++)
                {
                    if (this[i].Configname == confname) this[i] = value;
                }
            }
        }

        public int readConfigsFromProjectXML(XmlNode basenode)
        {
            var retval = 0;
            try
            {
                // Because the list is cleared before parsing, a failed read leaves only the
                // entries added before the exception, never the previous contents.
                Clear();
                var node = basenode.SelectSingleNode("Configs");
                if(node != null)
                {
                    if(node.ChildNodes != null)
                    {
                        var i = 0;
                        foreach(XmlNode n in node.ChildNodes)
                        {
                            if(n.Name == "Config")
                            {
                                // Counts only Config children, so the fallback name below follows
                                // their position: a third Config without a name attribute becomes
                                // Config3.
                                i++;
                                string cfgvalue = n.InnerText,
                                    cfgname = "";
                                // These defaults apply when an attribute is missing. A Config
                                // without visible is read as not visible, unlike a new LPConfig,
                                // which starts visible.
                                bool cfgvisible = false,
                                    cfgissystem = false;
                                int cfgtag = 0;
                                if (n.Attributes != null)
                                {
                                    foreach (XmlAttribute a in n.Attributes)
                                    {
                                        if (a.Name == "name") cfgname = a.InnerText;
                                        if (a.Name == "visible") cfgvisible = !isStrNo(a.InnerText);
                                        if (a.Name == "system") cfgissystem = isStrYes(a.InnerText);
                                        if (a.Name == "tag") cfgtag = strToIntDef(a.InnerText, 0);
                                    }
                                }
                                if (cfgname == "") cfgname = "Config" + i.ToString();

                                var newcfg = new LPConfig(this)
                                {
                                    Configname = cfgname,
                                    Configvalue = cfgvalue,
                                    isVisible = cfgvisible,
                                    IsSystem = cfgissystem,
                                    Tag = cfgtag
                                };
                                Add(newcfg);
                            }
                            else log.Warn("unexpected node " + n.Name + " in Configs will be ignored.");
                        }
                    }
                    else log.Debug("No config nodes in Configs");
                }
                else log.Debug("No Configs to read");
            }
            catch (System.Exception e) {
                log.Error("Error reading Configs", e);
                // Any exception gives 3080. Success returns 0, including when the Configs element
                // is missing or empty.
                retval = 3080;
            }
            return retval;
        }
    }
}
