// Written for this build from its callers (EditKey and ManageActivations use the LPWASEditKey user control but the
// first commit does not hold it): shows one key's fields and notices on the "key" tab and writes the automated notices.
using System;
using System.Web;
using System.Web.UI;
using MySql.Data.MySqlClient;
using SelvaLix.service;

namespace MelriRa
{
    /// <summary>
    /// Renders its own HTML instead of child controls. It writes a table of the activation's
    /// columns and then the list of its notices. It writes nothing when Mode is not Key_Mode.
    /// </summary>
    public class LPWASEditKey : UserControl
    {
        /// <summary>
        /// This is the only Mode value for which Render writes any output.
        /// </summary>
        public const int Key_Mode = 1;

        /// <summary>
        /// Held as text and parsed in Render. A value that is not an integer makes the control
        /// render nothing.
        /// </summary>
        public string idWASActivation { get; set; }
        public string PageCount { get; set; }
        public int Mode { get; set; }

        /// <summary>
        /// This one array gives the column list of the select, the row headers and the cell ids
        /// ("key_" plus the name). Every name must therefore exist as a column of tblWASActivation,
        /// and the array order is the row order.
        /// </summary>
        private static readonly string[] Fields = { "Entrykey", "Projectname", "ModuleID", "Keytype", "IsLocked", "Tries", "MaxTries", "ExternalGroup", "ExternalId", "ExpiresAt", "Notice", "Created", "CreatedBy" };

        /// <summary>
        /// Stores text as an automated notice of the activation, written by user.
        /// </summary>
        public void SaveAutomateNotices(string text, int idWASActivation, string user)
        {
            using (MySqlConnection conn = new MySqlConnection(ASConfiguration.ConnectionString))
            {
                conn.Open();
                // IsAutomatedNotice is always written as 1. Created is not set here, so it gets
                // whatever value the table supplies.
                MySqlCommand cmd = new MySqlCommand("insert into tblNotice (idxWASActivation, Text, IsAutomatedNotice, CreatedBy) values (@id, @text, 1, @user)", conn);
                cmd.Parameters.AddWithValue("@id", idWASActivation);
                cmd.Parameters.AddWithValue("@text", text);
                cmd.Parameters.AddWithValue("@user", user);
                cmd.ExecuteNonQuery();
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            int id;
            // The mode and id checks come before any database work, so an unparsable id never
            // opens a connection.
            if (Mode != Key_Mode || !int.TryParse(idWASActivation, out id))
            {
                return;
            }
            using (MySqlConnection conn = new MySqlConnection(ASConfiguration.ConnectionString))
            {
                conn.Open();
                MySqlCommand cmd = new MySqlCommand("select " + string.Join(", ", Fields) + " from tblWASActivation where idWASActivation = @id", conn);
                cmd.Parameters.AddWithValue("@id", id);
                using (MySqlDataReader r = cmd.ExecuteReader())
                {
                    // With no matching row the method returns before writing anything, so neither
                    // the table nor the notice list appears.
                    if (!r.Read())
                    {
                        return;
                    }
                    writer.Write("<table id=\"" + ClientID + "\" class=\"keydetails\">");
                    foreach (string f in Fields)
                    {
                        object v = r[f];
                        // DBNull becomes an empty cell and every value is HTML-encoded. The header
                        // and id text come straight from Fields.
                        writer.Write("<tr><th>" + f + "</th><td id=\"key_" + f + "\">" + HttpUtility.HtmlEncode(v == DBNull.Value ? "" : Convert.ToString(v)) + "</td></tr>");
                    }
                    writer.Write("</table>");
                }
                // The notices of the key, each linked to Notice.aspx, which returns to this page (its referer) after a change.
                string language = (Session["LPWebFrontend"] as LPWebFrontend)?.Language;
                // The heading text is looked up by id in the language of the session's
                // LPWebFrontend.
                writer.Write("<h3>" + SelvaLix.Impl.LanguageCollection.getTextForID(language, 735) + "</h3><ul id=\"notices\">");
                // Ordering by idNotice after Created gives notices with equal timestamps a fixed
                // order.
                cmd = new MySqlCommand("select idNotice, Text, Created, CreatedBy from tblNotice where idxWASActivation = @id order by Created, idNotice", conn);
                cmd.Parameters.AddWithValue("@id", id);
                // The first reader was disposed when its using block ended, so the still-open
                // connection can run this second reader.
                using (MySqlDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        writer.Write("<li><a href=\"Notice.aspx?MKWebRF_idNotice=" + r["idNotice"] + "&amp;idWASActivation=" + id + "\">"
                            + HttpUtility.HtmlEncode(Convert.ToString(r["Text"])) + "</a> (" + HttpUtility.HtmlEncode(Convert.ToString(r["Created"]) + ", " + Convert.ToString(r["CreatedBy"])) + ")</li>");
                    }
                }
                // The add link passes -1 as MKWebRF_idNotice, where the list links pass an
                // existing idNotice.
                writer.Write("</ul><a href=\"Notice.aspx?MKWebRF_idNotice=-1&amp;idWASActivation=" + id + "\">" + SelvaLix.Impl.LanguageCollection.getTextForID(language, 4115) + "</a>");
            }
        }
    }
}
