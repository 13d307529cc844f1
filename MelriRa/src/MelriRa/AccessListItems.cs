/*
 * Defines the item entity and collection for tblAccessListItem. The constructor declares the
 * table's columns, and AddValue appends a new item only when no existing item already holds the
 * same value.
 */
using System;
using System.Web;
using log4net;

using PelteLin.NET;
using MelriRa;


namespace MelriRa {
    /// <summary>
    /// Entityklasse für die Tabelle tblAccessListItems
    /// </summary>
    public class AccessListItem : PelteLinObject {

        public AccessListItem() : base() { }
        
    }

	/// <summary>
	/// Collection class for the table tblAccessListItem
	/// </summary>
	public class AccessListItems : PelteLinObjects {
		public AccessListItems() : base(new AccessListItem().GetType()) {
            FieldDefs.Tablename = "tblAccessListItem";
            // The numeric arguments are passed to FieldDefs.add as given; idxAccessList ties each
            // item to its parent list.
            FieldDefs.add("idAccessListItem", 3, 4, false);
            FieldDefs.add("idxAccessList", 3, 1, false);
            FieldDefs.add("Value", 200, 1, true, 50);
            FieldDefs.add("Created", 133, 1, true);
            FieldDefs.add("CreatedBy", 200, 1, true, 40);
            FieldDefs.add("Modified", 133, 1, true);
            FieldDefs.add("ModifiedBy", 200, 1, true, 40);
		}

        public void AddValue(string value) {
            bool vExists = false;
            foreach (AccessListItem item in this) {
                // The match ignores case, e.g. adding "ABC" when "abc" exists does nothing; each
                // call scans all items, and a null value throws.
                if (item.getFieldByName("Value").AsString.ToLower() == value.ToLower()) {
                    vExists = true;
                    break;
                }
            }

            if (!vExists) {
                AccessListItem itm = new AccessListItem();
                // initObject ties the new item to this collection before Value is set.
                itm.initObject(this);
                itm.getFieldByName("Value").AsString = value;
                this.Add(itm);
            }            
        }
            
    }
}
