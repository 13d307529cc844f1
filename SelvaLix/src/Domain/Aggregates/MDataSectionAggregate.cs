/*
 * Fixes the Aggregate base to MDataSection rows; all behaviour comes from the base class.
 */
using System.Collections.Generic;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    /// <summary>
    /// Typed collection of MDataSection rows.
    /// </summary>
    public class MDataSectionAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<MDataSection>
    {
        public MDataSectionAggregate()
        {
        }

        /// <summary>
        /// Hands the sequence unchanged to the base constructor.
        /// </summary>
        public MDataSectionAggregate(IEnumerable<MDataSection> collection) : base(collection)
        {
        }
    }
}
