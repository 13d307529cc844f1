/*
 * Defines the tblAnswer table layout for a collection of Answer objects. idAnswer is declared with
 * FieldDefs.DBPK_Autoinc, the other columns with 1, and Sentkey holds up to 255 characters.
 * Created and Modified use DBDateTime here, not DBDate.
 */
using log4net;
using System.Reflection;
using PelteLin.NET;


namespace SelvaLix.service{
	/// <summary>
	/// Gestattet eine Liste von Answer holen und speichern und ausgeben.
	/// </summary>
	public class Answers : PelteLinObjects{
		private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		
		public Answers() : base(new Answer().GetType()){
			InitBlock();
			FieldDefs.Tablename="tblAnswer";
			FieldDefs.add("idAnswer",    (int)DBTypes.DBInteger, (int) FieldDefs.DBPK_Autoinc, false );
			FieldDefs.add("idxWASRequest",    (int)DBTypes.DBInteger, 1, false );
			FieldDefs.add("Sentkey",  (int)DBTypes.DBString,1			,true, 255);	
			FieldDefs.add("Keytype",  (int)DBTypes.DBInteger  	    ,1		,true);
			FieldDefs.add("IsAcknowledged",(int)DBTypes.DBBoolean	,1, true);
			FieldDefs.add("SetInstcodeType",(int)DBTypes.DBInteger  ,1, true);
			FieldDefs.add("Created",(int)DBTypes.DBDateTime 		,1	,true);
			FieldDefs.add("CreatedBy",(int)DBTypes.DBString   		,1	,true, 40);
			FieldDefs.add("Modified",(int)DBTypes.DBDateTime 		,1	,true);
			FieldDefs.add("ModifiedBy",(int)DBTypes.DBString   	    ,1	,true, 40);
		}
		/// <summary>
		/// Empty; the constructor calls it before the field definitions.
		/// </summary>
		private void InitBlock() //also serves to kill warning "unused logger"
		{
		}
	}
}
