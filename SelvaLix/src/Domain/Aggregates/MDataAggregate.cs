/*
 * A member-free subclass of Aggregate for MData rows; both constructors only call the base.
 */
using System.Collections.Generic;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    /// <summary>
    /// Typed collection of MData rows.
    /// </summary>
    public class MDataAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<MData>
    {
        public MDataAggregate()
        {
        }

        /// <summary>
        /// Forwards the sequence to the base constructor.
        /// </summary>
        public MDataAggregate(IEnumerable<MData> collection) : base(collection)
        {
        }
    }
}
