/*
 * A typed collection of ASLPM entities on the library's generic Aggregate base. The parameterless
 * constructor starts it empty, and the other adds every item of the given sequence through
 * AddRange.
 */
using System.Collections.Generic;
using System.Linq;
using log4net;
using System.Reflection;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    public class ASLPMAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<ASLPM>
    {
        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public ASLPMAggregate()
        {
        }

        public ASLPMAggregate(IEnumerable<ASLPM> collection)
        {
            this.AddRange(collection);
        }
    }
}
