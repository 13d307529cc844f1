/*
 * Fixes the Aggregate base to CustomerInfoReferenceId rows; the class declares only two
 * constructors that call the base.
 */
using System.Collections.Generic;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    /// <summary>
    /// Typed collection of CustomerInfoReferenceId rows.
    /// </summary>
    public class CustomerInfoReferenceIdAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<CustomerInfoReferenceId>
    {
        public CustomerInfoReferenceIdAggregate()
        {
        }

        /// <summary>
        /// Hands the sequence unchanged to the base constructor.
        /// </summary>
        public CustomerInfoReferenceIdAggregate(IEnumerable<CustomerInfoReferenceId> collection) : base(collection)
        {
        }
    }
}
