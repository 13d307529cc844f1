/*
 * A member-free subclass of Aggregate for PConfig rows; both constructors defer to the base.
 */
using System.Collections.Generic;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    /// <summary>
    /// Typed collection of PConfig rows.
    /// </summary>
    public class PConfigAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<PConfig>
    {
        public PConfigAggregate()
        {
        }

        /// <summary>
        /// Forwards the sequence to the base constructor.
        /// </summary>
        public PConfigAggregate(IEnumerable<PConfig> collection) : base(collection)
        {
        }
    }
}
