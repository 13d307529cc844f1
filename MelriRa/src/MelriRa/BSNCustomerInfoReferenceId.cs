/*
 * Keeps a customer's reference ids and the link table tblCustomerInfoWASActivation in step.
 * CustomerInfoReferenceIds.storeCollInDB reads the customer's AddressType as a mode and passes it
 * to HandleMappings. HandleMappings calls CreateMappings or DeleteMappings for each row depending
 * on State and on whether ReferenceId changed; both run through ChangeMapping. ReadDetails then
 * recounts the references, and only after that does the base store run. Mode "1" matches request
 * Customername and license token 4; any other mode matches Reseller and token 38, and mode "2"
 * also matches activations directly by their own Reseller.
 */
using System;
using System.Data.Common;
using System.Reflection;

using PelteLin.NET;
using log4net;

namespace MelriRa{
	public class CustomerInfoReferenceId : PelteLinObject{
		private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Adds or removes link rows between this row's idxCustomerInfo and each activation whose
		/// request, activation reseller or license value matches referenceId. Returns true when
		/// done, and also when referenceId is null or empty, in which case no transaction is
		/// opened. Returns false after a rollback if any statement throws or execQuery reports
		/// failure.
		/// </summary>
		private bool ChangeMapping(SJDBProperty dbp, string mode, bool delete, string referenceId){
			try{
				if(!String.IsNullOrEmpty(referenceId)){
					// Single quotes are doubled because the id is pasted into SQL literals; for
					// example O'Brien becomes O''Brien and ends up as N'O''Brien'.
					referenceId= referenceId.Replace("'", "''");
					string sCustomerInfo= this.getFieldByName("idxCustomerInfo").AsString;
					// Wraps the customer key as a Unicode literal. A null key yields N'' because
					// concatenating null adds nothing.
					sCustomerInfo= "N'" + (sCustomerInfo == null ? sCustomerInfo : sCustomerInfo.Replace("'", "''")) + "'";
					string sQuery= String.Empty;
					// All statements below share this transaction, so a failure in a later one
					// also undoes the earlier ones through the rollback in the catch.
					dbp.startTransaction();
					if(delete){
						// Mode "2" first drops links to activations whose own Reseller matches and
						// that have either no request or a request naming a different reseller.
						// This is the same set the insert branch adds for that mode.
						if(mode == "2") {
							sQuery= "delete from tblCustomerInfoWASActivation";
							sQuery+= " where idxCustomerInfo = " + sCustomerInfo;
							sQuery+= " and idxWASActivation in (";
							sQuery+= " select A.idWASActivation from tblWASActivation A left join tblHistory H on H.idxWASActivation = A.idWASActivation left join tblWASRequest R on R.idWASRequest = H.idxWASRequest";
							sQuery+= " where (R.idWASRequest is null or R.Reseller <> A.Reseller) and A.Reseller like N'" + referenceId + "'";
							sQuery+= ")";
							log.Debug("Delete wasactivation mappings with: " + sQuery);
							if(!dbp.execQuery(sQuery)){
								throw new Exception("Delete wasactivation mappings failed!");
							}
						}				
						
						// Drops links to activations reached through tblHistory from requests
						// whose Customername (mode "1") or Reseller (other modes) matches.
						sQuery= "delete from tblCustomerInfoWASActivation";
						sQuery+= " where idxCustomerInfo = " + sCustomerInfo;
						sQuery+= " and idxWASActivation in (";
						sQuery+= " select A.idWASActivation from tblWASRequest R inner join tblHistory H on H.idxWASRequest = R.idWASRequest inner join tblWASActivation A on H.idxWASActivation = A.idWASActivation";
						sQuery+= " where R." + ((mode == "1")?"Customername":"Reseller") + " like N'" + referenceId + "'";
						sQuery+= ")";
						log.Debug("Delete wasrequests mappings with: " + sQuery);
						if(!dbp.execQuery(sQuery)){
							throw new Exception("Delete wasrequests mappings failed!");
						}

						// Drops links to activations of value sets that hold a value with the
						// mode's token whose LVValue or LVChangeValue matches. Modifier is not
						// checked here, so both cases the inserts tell apart are covered.
						sQuery= "delete from tblCustomerInfoWASActivation";
						sQuery+= " where idxCustomerInfo = " + sCustomerInfo;
						sQuery+= " and idxWASActivation in (";
						sQuery+= " select A.idxWASActivation from tblLicValue V inner join tblLicValuePart P on P.idLicValuePart = V.idxLicValuePart inner join tblLicValueGroup G on P.idxLicValueGroup = G.idLicValueGroup inner join tblLicValueSet S on S.idLicValueSet = G.idxLicValueSet inner join tblLVSActivation A on A.idxLicValueSet = S.idLicValueSet";
						sQuery+= " where V.LVToken = " + ((mode == "1")?"4":"38") + " and (V.LVValue like N'" + referenceId + "' or V.LVChangeValue like N'" + referenceId + "')";
						sQuery+= ")";
						log.Debug("Delete license files mappings with: " + sQuery);
						if(!dbp.execQuery(sQuery)){
							throw new Exception("Delete license files mappings failed!");
						}
					}
					else{
						if(mode == "2") {
							sQuery= "insert into tblCustomerInfoWASActivation";
							sQuery+= " (idxCustomerInfo, idxWASActivation)";
							sQuery+= " select " + sCustomerInfo + ", A.idWASActivation from tblWASActivation A left join tblHistory H on H.idxWASActivation = A.idWASActivation left join tblWASRequest R on R.idWASRequest = H.idxWASRequest";
							sQuery+= " where (R.idWASRequest is null or R.Reseller <> A.Reseller) and A.Reseller like N'" + referenceId + "'";
							// The not in guard skips activations already linked to this customer
							// by an earlier statement or call, so running the creation again adds
							// no second pair for them.
							sQuery+= " and A.idWASActivation not in (select idxWASActivation from tblCustomerInfoWASActivation where idxCustomerInfo = " + sCustomerInfo + ")";
							log.Debug("Create wasactivation mappings with: " + sQuery);
							if(!dbp.execQuery(sQuery)){
								throw new Exception("Create wasactivation mappings failed!");
							}
						}
						
						// Links activations reached through tblHistory from requests whose
						// Customername or Reseller, chosen by mode, matches.
						sQuery= "insert into tblCustomerInfoWASActivation";
						sQuery+= " (idxCustomerInfo, idxWASActivation)";
						sQuery+= " select " + sCustomerInfo + ", A.idWASActivation from tblWASRequest R inner join tblHistory H on H.idxWASRequest = R.idWASRequest inner join tblWASActivation A on H.idxWASActivation = A.idWASActivation";
						sQuery+= " where R." + ((mode == "1")?"Customername":"Reseller") + " like N'" + referenceId + "'";
						sQuery+= " and A.idWASActivation not in (select idxWASActivation from tblCustomerInfoWASActivation where idxCustomerInfo = " + sCustomerInfo + ")";
						log.Debug("Create wasrequests mappings with: " + sQuery);
						if(!dbp.execQuery(sQuery)){
							throw new Exception("Create wasrequests mappings failed!");
						}

						sQuery= "insert into tblCustomerInfoWASActivation";
						sQuery+= " (idxCustomerInfo, idxWASActivation)";
						// When Modifier is null or 0 the match is on LVValue, otherwise on
						// LVChangeValue. For example, a value with Modifier 1 whose LVChangeValue
						// equals the id links its set's activations even if LVValue differs.
						sQuery+= " select " + sCustomerInfo + ", A.idxWASActivation from tblLicValue V inner join tblLicValuePart P on P.idLicValuePart = V.idxLicValuePart inner join tblLicValueGroup G on P.idxLicValueGroup = G.idLicValueGroup inner join tblLicValueSet S on S.idLicValueSet = G.idxLicValueSet inner join tblLVSActivation A on A.idxLicValueSet = S.idLicValueSet";
						sQuery+= " where V.LVToken = " + ((mode == "1")?"4":"38");
						sQuery+= " and ((isnull(V.Modifier, 0) = 0 and V.LVValue like N'" + referenceId + "') or (isnull(V.Modifier, 0) <> 0 and V.LVChangeValue like N'" + referenceId + "'))";
						sQuery+= " and A.idxWASActivation not in (select idxWASActivation from tblCustomerInfoWASActivation where idxCustomerInfo = " + sCustomerInfo + ")";

						log.Debug("Create old license files mappings with: " + sQuery);
						if(!dbp.execQuery(sQuery)){
							throw new Exception("Create license files mappings failed!");
						}
						
						sQuery= "insert into tblCustomerInfoWASActivation";
						sQuery+= " (idxCustomerInfo, idxWASActivation)";
						// Applies the same Modifier rule to tblLicVal, which joins straight to the
						// value set and is limited to rows with GroupType 0 and PartType 0.
						sQuery+= " select " + sCustomerInfo + ", A.idxWASActivation from tblLicVal V inner join tblLicValueSet S on S.idLicValueSet = V.idxLicValueSet inner join tblLVSActivation A on A.idxLicValueSet = S.idLicValueSet";
						sQuery+= " where V.LVToken = " + ((mode == "1")?"4":"38");
						sQuery+= " and GroupType = 0 and PartType = 0";
						sQuery+= " and ((isnull(V.Modifier, 0) = 0 and V.LVValue like N'" + referenceId + "') or (isnull(V.Modifier, 0) <> 0 and V.LVChangeValue like N'" + referenceId + "'))";
						sQuery+= " and A.idxWASActivation not in (select idxWASActivation from tblCustomerInfoWASActivation where idxCustomerInfo = " + sCustomerInfo + ")";

						log.Debug("Create new license files mappings with: " + sQuery);
						if(!dbp.execQuery(sQuery)){
							throw new Exception("Create license files mappings failed!");
						}

					}
					// Commit is reached only after every statement succeeded; any exception jumps
					// to the rollback instead.
					dbp.commit();
				}
				return true;
			}
			catch(Exception ex){
				dbp.rollback();
				log.Error("CustomerInfoReferenceIds.ChangeMapping caused an exception:", ex);
				return false;
			}
		}
		
		public bool CreateMappings(SJDBProperty dbp, string mode){
			// Uses the current ReferenceId value.
			return this.ChangeMapping(dbp, mode, false, this.getFieldByName("ReferenceId").AsString);
		}
		
		public bool DeleteMappings(SJDBProperty dbp, string mode, bool useOrgVal){
			// useOrgVal picks the value from getOrgString instead of the current AsString.
			// HandleMappings passes true when ReferenceId has Changed, so links for that value are
			// removed before links for the current value are created.
			return this.ChangeMapping(dbp, mode, true, (useOrgVal?this.getFieldByName("ReferenceId").getOrgString():this.getFieldByName("ReferenceId").AsString));
		}
	}

	/// <summary>
	/// Holds the reference ids of one customer. storeCollInDB takes the mode from the first row's
	/// idxCustomerInfo only, so all rows are expected to share it.
	/// </summary>
	public class CustomerInfoReferenceIds : PelteLinObjects{
		private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public CustomerInfoReferenceIds() : base((new CustomerInfoReferenceId()).GetType()){
			FieldDefs.Tablename= "tblCustomerInfoReferenceId";
			FieldDefs.add("idCustomerInfoReferenceId", TYP.NUMBER, TYPMOD.AUTOINC, false);
			FieldDefs.add("idxCustomerInfo", TYP.STRING, TYPMOD.KEYINDEXED, false);
			FieldDefs.add("ReferenceId", TYP.STRING, TYPMOD.NA, false, 255);
			FieldDefs.add("Created", TYP.DATETIME, TYPMOD.NA, true);
			FieldDefs.add("CreatedBy", TYP.STRING, TYPMOD.NA, true, 40);
			FieldDefs.add("Modified", TYP.DATETIME, TYPMOD.NA, true);
			FieldDefs.add("ModifiedBy", TYP.STRING, TYPMOD.NA, true, 40);
			// NumberOfReferences is marked READONLY and is filled by ReadDetails with a computed
			// count.
			FieldDefs.add("NumberOfReferences", TYP.NUMBER, TYPMOD.READONLY, false);
		}
		
		public new CustomerInfoReferenceId this[int index] { 
			get{ return base[index] as CustomerInfoReferenceId; } 
			set{ base[index]= value; } 
		}

		/// <summary>
		/// Compares with case and surrounding whitespace ignored on both sides, and returns the
		/// first match or null. A row whose ReferenceId is null throws on Trim.
		/// </summary>
		public CustomerInfoReferenceId this[string refId] { 
			get{ 
				foreach(CustomerInfoReferenceId refIdItem in this){
					if(refIdItem.getFieldByName("ReferenceId").AsString.Trim().ToLower() == refId.Trim().ToLower()){
						return refIdItem;
					}
				}
				return null; 
			}
		}
		
		/// <summary>
		/// Counts, for each row, the records equal to its ReferenceId (= here, not like). In mode
		/// "2" it counts directly matching activations, then in every mode the requests, then
		/// license values with the mode's token whose LVValue or LVChangeValue equals it. For
		/// example, 3 + 2 + 1 gives NumberOfReferences 6. A license value matching in both columns
		/// counts once. Returns false if any query throws.
		/// </summary>
		public bool ReadDetails(SJDBProperty dbp, string mode){
			try{
				foreach(CustomerInfoReferenceId refIdItem in this){
					int iCount= 0;
					string sRefId= refIdItem.getFieldByName("ReferenceId").AsString;
					sRefId= (sRefId == null) ? sRefId : sRefId.Replace("'", "''");
					if(mode == "2") {
						string sQuery= "select count(*) as anz from tblWASActivation A left join tblHistory H on H.idxWASActivation = A.idWASActivation left join tblWASRequest R on R.idWASRequest = H.idxWASRequest";
						sQuery+= " where (R.idWASRequest is null or R.Reseller <> A.Reseller) and A.Reseller = N'" + sRefId + "'";
						iCount+= dbp.getInt(sQuery, "anz");
					}
					string sStatement= "select count(*) as anz from tblWASRequest R where R." + ((mode == "1")?"Customername":"Reseller") + " = N'" + sRefId + "'";
					iCount+= dbp.getInt(sStatement, "anz");	
					sStatement= "select count(*) as anz from tblLicValue where LVToken = " + ((mode == "1")?"4":"38") + " and (LVValue = N'" + sRefId + "' or LVChangeValue = N'" + sRefId + "')";
					iCount+= dbp.getInt(sStatement, "anz");
					refIdItem.getFieldByName("NumberOfReferences").AsInteger= iCount;
				}
				return true;
			}
			catch(Exception ex){
				log.Error("CustomerInfoReferenceIds.ReadDetails caused an exception:", ex);
				return false;
			}
		}
				
		/// <summary>
		/// Trims the value and adds a new row only if no existing ReferenceId equals it
		/// case-insensitively after trimming. For example, with "ABC" present, " abc " is not
		/// added. A null value throws at Trim.
		/// </summary>
		public void AddIfNew(string value){
			value= value.Trim();
			CustomerInfoReferenceId newId= new CustomerInfoReferenceId();
			// initObject ties the new row to this collection before its field is set. The row is
			// built before the duplicate check and dropped if a match is found.
			newId.initObject(this);
			newId.getFieldByName("ReferenceId").AsString= value;
			foreach(CustomerInfoReferenceId refId in this){
				if(refId.getFieldByName("ReferenceId").AsString.Trim().ToLower() == value.ToLower()){
					newId= null;
					break;
				}
			}
			if(newId != null){
				this.Add(newId);
			}
		}
		
		/// <summary>
		/// Mapping work runs before base.storeCollInDB, and a false result throws instead of
		/// storing. An empty collection goes straight to the base store.
		/// </summary>
		public override bool storeCollInDB(SJDBProperty dbp){
			string sMode= String.Empty;
			if(this.Count > 0){
				string sCustomerInfo= this[0].getFieldByName("idxCustomerInfo").AsString;
				// The mode is the customer's AddressType, with null read as 1, so such customers
				// match by Customername and token 4.
				sMode= dbp.getStr("select isnull(AddressType, 1) as AddressType from tblCustomerInfo where idCustomerInfo = N'" + (sCustomerInfo == null ? sCustomerInfo : sCustomerInfo.Replace("'", "''")) + "'", "AddressType");
				if(!this.HandleMappings(dbp, sMode)){
					throw new Exception("Error while handling reference mappings!");
				}
			}
			return base.storeCollInDB(dbp);
		}
		
		/// <summary>
		/// State 1 creates links and State 2 deletes them for the current id. State 0 with a
		/// changed ReferenceId deletes for the getOrgString value and then creates for the current
		/// one; all other rows are left alone. A failed create or delete is only logged, so the
		/// result depends on ReadDetails or on an exception.
		/// </summary>
		private bool HandleMappings(SJDBProperty dbp, string mode){
			try{
				foreach(CustomerInfoReferenceId refId in this){
					if(refId.State == 1){
						if(refId.CreateMappings(dbp, mode)){
							log.Debug("Mappings created for " + refId.getFieldByName("ReferenceId").AsString);
						}
						else{
							log.Error("Error while creating mappings for " + refId.getFieldByName("ReferenceId").AsString);
						}
					}
					else if(refId.State == 2){
						if(refId.DeleteMappings(dbp, mode, false)){
							log.Debug("Mappings deleted for " + refId.getFieldByName("ReferenceId").AsString);
						}
						else{
							log.Error("Error while deleting mappings for " + refId.getFieldByName("ReferenceId").AsString);
						}
					}
					else if(refId.State == 0 && refId.getFieldByName("ReferenceId").Changed){
						if(refId.DeleteMappings(dbp, mode, true)){
							log.Debug("Mappings deleted for " + refId.getFieldByName("ReferenceId").getOrgString());
						}
						else{
							log.Error("Error while deleting mappings for " + refId.getFieldByName("ReferenceId").getOrgString());
						}
						if(refId.CreateMappings(dbp, mode)){
							log.Debug("Mappings created for " + refId.getFieldByName("ReferenceId").AsString);
						}
						else{
							log.Error("Error while creating mappings for " + refId.getFieldByName("ReferenceId").AsString);
						}
					}
				}
				// ReadDetails' result becomes the return value and, through storeCollInDB, decides
				// whether storing goes ahead.
				return this.ReadDetails(dbp, mode);
			}
			catch(Exception ex){
				log.Error("CustomerInfoReferenceIds.HandleMappings caused an exception:", ex);
				return false;
			}
		}
	}
}
