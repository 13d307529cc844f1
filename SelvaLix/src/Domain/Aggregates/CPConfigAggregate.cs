/*
 * A member-free subclass of Aggregate for CPConfig rows; both constructors defer to the base.
 */
using System.Collections.Generic;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    /// <summary>
    /// Typed collection of CPConfig rows.
    /// </summary>
    public class CPConfigAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<CPConfig>
    {
        public CPConfigAggregate()
        {
        }

        /// <summary>
        /// Hands the sequence straight to the base constructor.
        /// </summary>
        public CPConfigAggregate(IEnumerable<CPConfig> collection) : base(collection)
        {
        }
    }
}
