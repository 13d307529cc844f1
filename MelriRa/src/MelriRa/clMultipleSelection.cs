// Written for this build from its callers (ManageUser's AjaxPro methods, FormMultipleSelection): the settings of a
// multiple selection popup, kept in Session["MultipleSelectionSettings"]: the rows to choose from, the rows already
// chosen, the field whose values make up the result ("selected#A; B").
using System.Web.SessionState;

namespace MelriRa
{
    public class clMultipleSelection
    {
        public string Field { get; set; }
        /// <summary>
        /// The owner of the chosen rows (the user name); empty for a new user.
        /// </summary>
        public string Category { get; set; }
        public string ConnectionStringName { get; set; } = "AS3";
        public string SQLStatement { get; set; }
        /// <summary>
        /// Rows already chosen: the RequestedField column and, when it has one, the CategoryField column naming the owner.
        /// </summary>
        public string CheckSQLStatement { get; set; }
        public string RequestedField { get; set; }
        public string CategoryField { get; set; }
        public string Result { get; set; } = "";

        /// <summary>
        /// Puts the settings for the field into the session (the popup FormMultipleSelection reads them).
        /// </summary>
        public static void PrepareMultipleSelection(string field, string category, HttpSessionState session)
        {
            clMultipleSelection settings = new clMultipleSelection { Field = field, Category = category ?? "" };
            switch ((field ?? "").ToLower())
            {
                case "projects":
                    settings.SQLStatement = "SELECT Projectname, Projectdesc FROM tblProject ORDER BY Projectname";
                    settings.RequestedField = "Projectname";
                    if (settings.Category != "")
                    {
                        settings.CheckSQLStatement = "SELECT p.Projectname, u.Username FROM tblProjectUser pu"
                            + " INNER JOIN tblProject p ON p.idProject = pu.idxProject INNER JOIN tblUser u ON u.idUser = pu.idxUser";
                        settings.CategoryField = "Username";
                    }
                    break;
            }
            session["MultipleSelectionSettings"] = settings;
        }
    }
}
