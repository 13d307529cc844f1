/*
 * Fixes the Aggregate base to ToAcknowledge rows; the class adds nothing beyond its constructors.
 */
using System.Collections.Generic;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    /// <summary>
    /// Typed collection of ToAcknowledge rows.
    /// </summary>
    public class ToAcknowledgeAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<ToAcknowledge>
    {
        public ToAcknowledgeAggregate()
        {
        }

        /// <summary>
        /// Hands the sequence unchanged to the base constructor.
        /// </summary>
        public ToAcknowledgeAggregate(IEnumerable<ToAcknowledge> collection) : base(collection)
        {
        }
    }
}
