/*
 * Names the Aggregate base for ASUser rows; nothing beyond the two constructors is declared.
 */
using System.Collections.Generic;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    /// <summary>
    /// Typed collection of ASUser rows.
    /// </summary>
    public class ASUserAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<ASUser>
    {
        public ASUserAggregate()
        {
        }

        /// <summary>
        /// Forwards the sequence to the base constructor unchanged.
        /// </summary>
        public ASUserAggregate(IEnumerable<ASUser> collection) : base(collection)
        {
        }
    }
}
