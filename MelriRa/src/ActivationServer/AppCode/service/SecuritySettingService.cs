// Written for this build from its caller (Login): moves the settings of the older XML files
// (pagecontent/KeyGenerator.xml, SendCustomerInfo.xml) into tblSecuritySettings once.
using System.IO;
using System.Reflection;
using System.Xml;
using log4net;
using MySql.Data.MySqlClient;

namespace ActivationServer.AppCode.service
{
    /// <summary>
    /// Copies settings from XML files into tblSecuritySettings over a connection the caller owns;
    /// this class never closes it.
    /// </summary>
    public class SecuritySettingService
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly MySqlConnection connection;

        /// <summary>
        /// Opens the connection only when asked to and when it is not already open.
        /// </summary>
        public SecuritySettingService(MySqlConnection connection, bool open)
        {
            this.connection = connection;
            if (open && connection.State != System.Data.ConnectionState.Open)
            {
                connection.Open();
            }
        }

        /// <summary>
        /// Each element below the root of each existing file becomes a row (Name, Value) unless a row of that name exists.
        /// </summary>
        public void XMLDataMigration(params string[] files)
        {
            // Files are handled in the given order, and a name already in the table is skipped,
            // including one inserted earlier in this run, so the first occurrence wins. Check and
            // insert are separate commands with no transaction around them.
            foreach (string file in files)
            {
                if (!File.Exists(file))
                {
                    continue;
                }
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                // Malformed XML throws here and ends the run; rows already inserted from earlier
                // elements or files remain.
                doc.Load(file);
                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    // Comments, text and whitespace between the settings are ignored.
                    if (node.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    using (MySqlCommand cmd = new MySqlCommand("SELECT COUNT(*) FROM tblSecuritySettings WHERE Name = @name", connection))
                    {
                        // node.Name includes any namespace prefix, so a prefixed element is stored
                        // under its prefixed name.
                        cmd.Parameters.AddWithValue("@name", node.Name);
                        if (System.Convert.ToInt32(cmd.ExecuteScalar()) > 0)
                        {
                            continue;
                        }
                    }
                    using (MySqlCommand cmd = new MySqlCommand("INSERT INTO tblSecuritySettings (Name, Value, CreatedBy) VALUES (@name, @value, @by)", connection))
                    {
                        cmd.Parameters.AddWithValue("@name", node.Name);
                        // InnerXml keeps any child markup as text and stores plain content
                        // escaped, so a&b is saved as a&amp;b.
                        cmd.Parameters.AddWithValue("@value", node.InnerXml);
                        cmd.Parameters.AddWithValue("@by", "migration");
                        cmd.ExecuteNonQuery();
                    }
                    log.Info("Moved setting " + node.Name + " from " + Path.GetFileName(file) + " to tblSecuritySettings.");
                }
            }
        }
    }
}
