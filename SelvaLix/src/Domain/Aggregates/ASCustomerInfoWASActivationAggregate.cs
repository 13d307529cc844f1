/*
 * A typed collection of ASCustomerInfoWASActivation entities, built on the library's generic
 * Aggregate base. The parameterless constructor starts it empty, and the other fills it from the
 * given sequence by passing that sequence to AddRange.
 */
using System.Collections.Generic;
using System.Linq;
using log4net;
using System.Reflection;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    public class ASCustomerInfoWASActivationAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<ASCustomerInfoWASActivation>
    {
        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public ASCustomerInfoWASActivationAggregate()
        {
        }

        public ASCustomerInfoWASActivationAggregate(IEnumerable<ASCustomerInfoWASActivation> collection)
        {
            this.AddRange(collection);
        }
    }
}
