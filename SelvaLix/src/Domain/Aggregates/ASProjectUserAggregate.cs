/*
 * A typed collection of the project assignments of users. Besides the two constructors it can flag
 * every entry for removal. UserBO.saveProjects then deletes the flagged entries instead of saving
 * them.
 */
using System.Collections.Generic;
using System.Linq;
using log4net;
using System.Reflection;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    public class ASProjectUserAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<ASProjectUser>
    {
        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ASProjectUserAggregate()
        {
        }

        public ASProjectUserAggregate(IEnumerable<ASProjectUser> collection)
        {
            this.AddRange(collection);
        }

        /// <summary>
        /// This only sets the flag in memory. Nothing reaches the database until the entries are
        /// passed to a save routine such as UserBO.saveProjects.
        /// </summary>
        public void setAllToDelete() {
            foreach (ASProjectUser pu in this){
                pu.ToDelete = true;
            }
        }
    }
}
