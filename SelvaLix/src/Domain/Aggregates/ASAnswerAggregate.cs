/*
 * A typed collection of ASAnswer entities on the library's generic Aggregate base. The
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
    public class ASAnswerAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<ASAnswer>
    {
        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public ASAnswerAggregate()
        {
        }

        public ASAnswerAggregate(IEnumerable<ASAnswer> collection)
        {
            this.AddRange(collection);
        }
    }
}
