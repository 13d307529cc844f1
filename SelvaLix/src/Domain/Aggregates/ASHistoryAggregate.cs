/*
 * A typed collection of ASHistory entities on the library's generic Aggregate base. The
 * parameterless constructor starts it empty, and the other adds every item of the given sequence
 * through AddRange.
 */
using System.Collections.Generic;
using System.Linq;
using log4net;
using System.Reflection;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    public class ASHistoryAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<ASHistory>
    {
        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public ASHistoryAggregate()
        {
        }

        public ASHistoryAggregate(IEnumerable<ASHistory> collection)
        {
            this.AddRange(collection);
        }
    }
}
