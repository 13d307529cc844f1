/*
 * Defines the tblBlacklist table layout for a collection of Blacklist entries: an id declared with
 * FieldDefs.DBPK_Autoinc, Projectname and Condition strings of up to 255 characters each, and
 * created and modified columns using DBDateTime.
 */
using log4net;
using System.Reflection;
using PelteLin.NET;

namespace SelvaLix.service
{
	/// <summary>
	/// Gestattet eine Liste von Blacklist-Einträgen holen und speichern.
	/// </summary>
	public class Blacklists : PelteLinObjects
	{
		private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		public Blacklists():base( new Blacklist().GetType())
		{
			InitBlock();
			FieldDefs.Tablename="tblBlacklist";
			FieldDefs.add("idBlacklist",    (int)DBTypes.DBInteger, (int) FieldDefs.DBPK_Autoinc, false );
			FieldDefs.add("Projectname",(int)DBTypes.DBString 	   ,1, true, 255);
			FieldDefs.add("Condition",  (int)DBTypes.DBString  	    ,1		,true, 255);
			FieldDefs.add("Created",(int)DBTypes.DBDateTime 		,1	,true);
			FieldDefs.add("CreatedBy",(int)DBTypes.DBString   		,1	,true, 40);
			FieldDefs.add("Modified",(int)DBTypes.DBDateTime 		,1	,true);
			FieldDefs.add("ModifiedBy",(int)DBTypes.DBString   	    ,1	,true, 40);
		}
		private void InitBlock() //also serves to kill warning "unused logger"
		{
		}
	}
}
