/*
 * Holds one named configuration entry with a text value, a visibility flag, a system flag and an
 * integer tag. It renders the entry as a Config XML element under a caller's node, as a debug log
 * line, or as a JSON fragment. LPConfigs creates entries when it reads project XML, setting the
 * properties through an object initializer. Writing back goes through addConfigToXML, one call per
 * entry, into a document the caller owns.
 */
using System.Text;
using System.Reflection;
using System.Xml;
using log4net;

namespace SelvaLix.service
{
    public class LPConfig
    {
        private static readonly ILog log
            = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // private variables
        private LPConfigs collection = null;
        private string sConfigname = "";
        private string sConfigvalue = "";
        private bool bIsSystem = false;
        /// <summary>
        /// New entries start visible, but readConfigsFromProjectXML always sets this, so an entry
        /// read without a visible attribute ends up false.
        /// </summary>
        private bool bIsVisible = true;
        private int iTag = 0;
        private int iidPConfig = 0;

        // Accessors
        public string Configname { get => sConfigname; set => sConfigname = value; }
        public string Configvalue { get => sConfigvalue; set => sConfigvalue = value; }
        public bool IsSystem { get => bIsSystem; set => bIsSystem = value; }
        public bool isVisible { get => bIsVisible; set => bIsVisible = value; }
        public int Tag { get => iTag; set => iTag = value; }
        public int idPConfig { get => iidPConfig; set => iidPConfig = value; }

        // Constructors
        public LPConfig()
        {
        }

        /// <summary>
        /// Keeps a reference to the owning list; readConfigsFromProjectXML passes itself here.
        /// </summary>
        public LPConfig(LPConfigs coll)
        {
            collection = coll;
        }

        /// <summary>
        /// Produces, for example, &lt;Config name="Port" visible="True" system="False"
        /// tag="2"&gt;8080&lt;/Config&gt;, since Convert.ToString writes booleans as True/False.
        /// configsnode must belong to xmldoc, or AppendChild throws. Errors are logged and not
        /// rethrown, so the caller gets no sign that nothing was appended.
        /// </summary>
        public void addConfigToXML(XmlNode configsnode, XmlDocument xmldoc)
        {
            try
            {
                XmlElement xConfig;
                XmlAttribute xNameAttr, xVisible, xSystem, xTag;
                xConfig = (XmlElement)xmldoc.CreateElement("Config");
                xConfig.InnerText = Configvalue;            // Text

                xNameAttr = xmldoc.CreateAttribute("name"); // Attribute "name"
                xNameAttr.Value = Configname;
                xConfig.Attributes.Append(xNameAttr);

                xVisible = xmldoc.CreateAttribute("visible"); // Attribute "visible"
                xVisible.Value = System.Convert.ToString(isVisible);
                xConfig.Attributes.Append(xVisible);

                xSystem = xmldoc.CreateAttribute("system"); // Attribute "system"
                xSystem.Value = System.Convert.ToString(IsSystem);
                xConfig.Attributes.Append(xSystem);

                xTag = xmldoc.CreateAttribute("tag"); // Attribute "tag"
                xTag.Value = System.Convert.ToString(Tag);
                xConfig.Attributes.Append(xTag);

                configsnode.AppendChild(xConfig);
            }
            catch (System.Exception e)
            {
                log.Error("Error building config as XML!", e);
            }
        }

        public void logMe()
        {
            log.Debug(string.Format("Config {0}: {1} (System={2}, visible={3}, tag={4})",
                                  Configname, Configvalue, bIsSystem, isVisible, Tag));
        }

        /// <summary>
        /// Appends only the key/value pairs, without braces, so the caller wraps them. Every value,
        /// including the booleans and the tag, is written as a quoted string inserted as is, and
        /// the last pair has no trailing comma.
        /// </summary>
        public void logMeJson(StringBuilder json)
        {
            json.Append(string.Format("\"Configname\": \"{0}\", ", Configname));
            json.Append(string.Format("\"Configvalue\": \"{0}\", ", Configvalue));
            json.Append(string.Format("\"IsSystem\": \"{0}\", ", bIsSystem));
            json.Append(string.Format("\"IsVisible\": \"{0}\", ", isVisible));
            json.Append(string.Format("\"Tag\": \"{0}\" ", Tag));
        }
    }
}
