/*
 * A typed collection of access list items. Its own method adds a value only when no existing item
 * already has that value, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using System.Reflection;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    public class AccessListItemAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<AccessListItem>
    {
        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public AccessListItemAggregate()
        {
        }

        public AccessListItemAggregate(IEnumerable<AccessListItem> collection)
        {
            this.AddRange(collection);
        }

        /// <summary>
        /// Adds a new item only if no existing Value equals this one ignoring case. For example,
        /// with "Admin" already present, AddValue("admin") changes nothing. The new item gets only
        /// its Value; its idxAccessList is set when the list is saved.
        /// </summary>
        public void AddValue(string value) {
            bool bFound = false;
            foreach (AccessListItem ali in this) {
                if (ali.Value.ToLower() == value.ToLower()) {
                    bFound = true;
                    break;
                }
            }
            if (!bFound) {
                AccessListItem ali = new AccessListItem();
                ali.Value = value;
                this.Add(ali);
            }
        }
    }
}
