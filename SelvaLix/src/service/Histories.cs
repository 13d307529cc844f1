// Written for this build: the history entries of an activation (tblHistory) for the older
// PelteLin classes WASActivation and WASRequests.
using PelteLin.NET;

namespace SelvaLix.service
{
    /// <summary>
    /// One use of an activation: Try is its number, Result 1 a granted use, Active 1 in force and
    /// 2 taken back by an acknowledge.
    /// </summary>
    public class History : PelteLinObject
    {
    }

    public class Histories : PelteLinObjects
    {
        public Histories()
            : base(new History().GetType())
        {
            FieldDefs.Tablename = "tblHistory";
            FieldDefs.add("idHistory", (int)SJDBFieldDef.Types.T_INT, 4, false);
            FieldDefs.add("idxWASActivation", (int)SJDBFieldDef.Types.T_INT, 1, true);
            FieldDefs.add("idxWASRequest", (int)SJDBFieldDef.Types.T_INT, 1, true);
            FieldDefs.add("Try", (int)SJDBFieldDef.Types.T_INT, 1, true);
            FieldDefs.add("Result", (int)SJDBFieldDef.Types.T_INT, 1, true);
            FieldDefs.add("Active", (int)SJDBFieldDef.Types.T_INT, 1, true);
            FieldDefs.add("NextCheckLicence", (int)SJDBFieldDef.Types.T_DATETIME, 1, true);
        }
    }
}
