using System;
using PelteLin.NET;

namespace SelvaLix.service {
	/// <summary>
	/// an item in a access list is no more than a single place/information
	/// in the collection of access list items
	/// Conditions are connected with "or", i.e. accepted if at least one of the conditions is fulfilled
	/// </summary>
	public class AccessListItem:PelteLinObject {
		public AccessListItem(){
		}
	}

	/// <summary>
	/// Container for Access List Items
	/// </summary>
	public class AccessListItems:PelteLinObjects {
		public AccessListItems():base(new AccessListItem().GetType()){
			FieldDefs.Tablename="tblAccessListItem";
			FieldDefs.add("idAccessListItem", (int)DBTypes.DBInteger, 
				(int)FieldDefs.DBPK_Autoinc, false);
			FieldDefs.add("idxAccessList",(int) DBTypes.DBInteger, 1, false);
			FieldDefs.add("Value",(int) DBTypes.DBString, 1, true, 50);
			FieldDefs.add("Created",(int) DBTypes.DBDate, 	1, true);
			FieldDefs.add("CreatedBy",(int) DBTypes.DBString,1, true, 40);
			FieldDefs.add("Modified",(int) DBTypes.DBDate, 1, true);
			FieldDefs.add("ModifiedBy",(int) DBTypes.DBString	,1, true, 40);
		}

		/// <summary>
		/// Adds the value only if no item already has it, ignoring case, so "ABC" and "abc" count
		/// as one entry. A null value throws.
		/// </summary>
		public void AddValue(string value){
			bool exists=false;
			foreach(AccessListItem item in this){
				if(item.getFieldByName("Value").AsString.ToLower()==value.ToLower()){
					exists=true;
					break;
				}
			}
			if(!exists){
				AccessListItem item=new AccessListItem();
				// initObject links the new item to this collection's field definitions before the
				// Value field is set.
				item.initObject(this);
				item.getFieldByName("Value").AsString=value;
				this.Add(item);
			}
		}
	}
}
