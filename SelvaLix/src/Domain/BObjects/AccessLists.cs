using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using MySql.Data.MySqlClient;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;

namespace SelvaLix.Domain.BObjects
{
    /// <summary>
    /// One access list of a user together with its items.
    /// </summary>
    public class AccessListBO
    {
        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public AccessList AccessList { get; set; }
        public AccessListItemAggregate AccessListItems { get; set; }

        public AccessListBO()
        {
            AccessList = new AccessList();
            AccessListItems = new AccessListItemAggregate();
        }

        /// <summary>
        /// Replaces the items by those stored for this list; false when they could not be loaded.
        /// </summary>
        public bool loadAccessListItems(AccessListItemService alisvc)
        {
            try
            {
                AccessListItems = new AccessListItemAggregate(alisvc.LoadByQuery("SELECT * FROM tblAccessListItem WHERE idxAccessList = @id", null, new { id = AccessList.idAccessList }));
                return true;
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error loading the items of AccessList {0}", AccessList.idAccessList), ex);
                return false;
            }
        }

        public bool loadAccessListItems(string connectionString)
        {
            using (MySqlConnection conn = new MySqlConnection(connectionString))
            {
                return loadAccessListItems(new AccessListItemService(conn));
            }
        }
    }

    /// <summary>
    /// The access lists of a user, found by name.
    /// </summary>
    public class AccessListsBO : List<AccessListBO>
    {
        /// <summary>
        /// The first list with this name, or null.
        /// </summary>
        public AccessListBO this[string name]
        {
            get { return Find(x => x.AccessList.Name == name); }
        }
    }
}
