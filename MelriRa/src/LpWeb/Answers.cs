/*
 * Gives the persistence mapping for rows of tblAnswer. Answer is the empty row type, and Answers
 * is the collection that describes the table's columns to the PelteLin base.
 */
using System;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using PelteLin.NET;

using log4net;

namespace LpWeb
{
    public class Answer : PelteLinObject
    {
        /// <summary>LogService for log4Net</summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public Answer()
        {
        }
    }

    public class Answers : PelteLinObjects
    {
        /// <summary>LogService for log4Net</summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public Answers()
            : base((Type)new Answer().GetType())
        {
            FieldDefs.Tablename = "tblAnswer";

            // Columns are registered in this order. The two ID columns pass false as the fourth
            // argument, while every other column passes true. The string columns add a last
            // argument of 255 or 40.
            FieldDefs.add("idAnswer", (Int32)fieldtypes.ftInteger, 4, false);
            FieldDefs.add("idxWASRequest", (Int32)fieldtypes.ftInteger, 1, false);
            FieldDefs.add("Sentkey", (Int32)fieldtypes.ftString, 1, true, 255);
            FieldDefs.add("Keytype", (Int32)fieldtypes.ftInteger, 1, true);
            FieldDefs.add("IsAcknowledged", (Int32)fieldtypes.ftBoolean, 1, true);
            FieldDefs.add("SetInstcodeType", (Int32)fieldtypes.ftInteger, 1, true);
            FieldDefs.add("Created", (Int32)fieldtypes.ftTimeStamp, 1, true);
            FieldDefs.add("CreatedBy", (Int32)fieldtypes.ftString, 1, true, 40);
            FieldDefs.add("Modified", (Int32)fieldtypes.ftTimeStamp, 1, true);
            FieldDefs.add("ModifiedBy", (Int32)fieldtypes.ftString, 1, true, 40);
        }
    }
}
