/*
 * A typed collection of ASProject entities on the library's generic Aggregate base, with a lookup
 * by project name. The parameterless constructor starts it empty, and the other adds every item of
 * the given sequence through AddRange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using System.Reflection;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    public class ASProjectAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<ASProject>
    {
        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ASProjectAggregate()
        {
        }

        public ASProjectAggregate(IEnumerable<ASProject> collection)
        {
            this.AddRange(collection);
        }

        /// <summary>
        /// Returns the first project whose name equals the argument ignoring case, or null if none
        /// does. A null argument or a project with a null Projectname throws on ToLower.
        /// </summary>
        public ASProject getByProjectname(string projectname) {
            foreach (ASProject p in this) {
                if (p.Projectname.ToLower() == projectname.ToLower()) return p;
            }
            return null;
        }
    }
}
