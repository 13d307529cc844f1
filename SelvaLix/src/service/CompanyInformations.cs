/*
 * Defines the tblCompanyInformation table layout for a collection of CompanyInformation rows:
 * company name and logo strings of up to 250 characters, an integer HostingPackage, HostingID with
 * its validity dates, the GTCAccepted flag with GTCAcceptedBy, a Timezone string and audit
 * columns. Created and Modified use DBDate here, unlike the DBDateTime audit columns of tblAnswer.
 */
using PelteLin.NET;

namespace SelvaLix.service
{
	/// <summary>
	/// Gestattet eine Liste von CompanyInformations-Daten holen und speichern.
	/// </summary>
	public class CompanyInformations : PelteLinObjects
	{
		public CompanyInformations():base( new CompanyInformation().GetType())
		{
			FieldDefs.Tablename="tblCompanyInformation";
			FieldDefs.add("idCompanyInformation",    (int)DBTypes.DBInteger, (int)FieldDefs.DBPK_Autoinc, false );
			FieldDefs.add("CompanyName"	,  (int)DBTypes.DBString,1, true, 250);
			FieldDefs.add("Logo"		,  (int)DBTypes.DBString,1, true, 250);
			FieldDefs.add("HostingPackage",(int)DBTypes.DBInteger, 1, true);
			FieldDefs.add("Created"		,(int)DBTypes.DBDate, 1, true);
			FieldDefs.add("CreatedBy"	,(int)DBTypes.DBString,1, true, 40);
			FieldDefs.add("Modified"	,(int)DBTypes.DBDate, 1, true);
			FieldDefs.add("ModifiedBy"	,(int)DBTypes.DBString	,1, true, 40);
			FieldDefs.add("GTCAccepted"	,(int)DBTypes.DBBoolean ,1, true);
			FieldDefs.add("GTCAcceptedBy" ,(int)DBTypes.DBString,1,true, 40);
			FieldDefs.add("HostingID"	,(int)DBTypes.DBString,1,true, 20);
			FieldDefs.add("HostingValidFrom"	,(int)DBTypes.DBDate,1,true);
			FieldDefs.add("HostingValidTo"	,(int)DBTypes.DBDate,1,true);
			FieldDefs.add("Timezone"	,(int)DBTypes.DBString,1, true, 250);
		}
	}
}
