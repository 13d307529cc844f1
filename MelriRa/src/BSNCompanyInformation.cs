/*
 * Describes the table tblCompanyInformation for the PelteLin object framework. CompanyInformation
 * is the row type and has no members of its own; CompanyInformations registers each column's name,
 * type, modifier, a boolean flag and, for strings, a length limit.
 */
using System.Data.Common;

using PelteLin.NET;

public class CompanyInformation : PelteLinObject{
	public CompanyInformation(){
	}
}

public class CompanyInformations : PelteLinObjects{
	/// <summary>
	/// The base constructor gets the row type, so this collection creates CompanyInformation rows.
	/// The autoincrement key is the only column passed false as the fourth argument.
	/// </summary>
	public CompanyInformations() : base((new CompanyInformation()).GetType()){
		FieldDefs.Tablename= "tblCompanyInformation";
		FieldDefs.add("idCompanyInformation", TYP.NUMBER, TYPMOD.AUTOINC, false);
		FieldDefs.add("CompanyName", TYP.STRING, TYPMOD.NA, true, 250);
		FieldDefs.add("Logo", TYP.STRING, TYPMOD.NA, true, 250);
		FieldDefs.add("HostingPackage", TYP.NUMBER, TYPMOD.NA, true);
		FieldDefs.add("Created", TYP.DATETIME, TYPMOD.NA, true);
		FieldDefs.add("CreatedBy", TYP.STRING, TYPMOD.NA, true, 40);
		FieldDefs.add("Modified", TYP.DATETIME, TYPMOD.NA, true);
		FieldDefs.add("ModifiedBy", TYP.STRING, TYPMOD.NA, true, 40);
		FieldDefs.add("GTCAccepted", TYP.BOOLEAN, TYPMOD.NA, true);
		FieldDefs.add("GTCAcceptedBy", TYP.STRING, TYPMOD.NA, true, 40);
		FieldDefs.add("HostingID", TYP.STRING, TYPMOD.NA, true, 20);
		FieldDefs.add("HostingValidFrom", TYP.DATETIME, TYPMOD.NA, true);
		FieldDefs.add("HostingValidTo", TYP.DATETIME, TYPMOD.NA, true);
		FieldDefs.add("Timezone", TYP.STRING, TYPMOD.NA, true, 250);
	}
}
