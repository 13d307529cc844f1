/*
 * Names the Aggregate base for MDataHead rows, declaring nothing but two constructors.
 */
using System.Collections.Generic;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    /// <summary>
    /// Typed collection of MDataHead rows.
    /// </summary>
    public class MDataHeadAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<MDataHead>
    {
        public MDataHeadAggregate()
        {
        }

        /// <summary>
        /// Passes the sequence straight to the base constructor.
        /// </summary>
        public MDataHeadAggregate(IEnumerable<MDataHead> collection) : base(collection)
        {
        }
    }
}
