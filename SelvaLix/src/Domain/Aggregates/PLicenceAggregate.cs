/*
 * Gives PLicence rows a named collection type over Aggregate; both constructors only call the
 * base.
 */
using System.Collections.Generic;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    /// <summary>
    /// Typed collection of PLicence rows.
    /// </summary>
    public class PLicenceAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<PLicence>
    {
        public PLicenceAggregate()
        {
        }

        /// <summary>
        /// Hands the sequence unchanged to the base constructor.
        /// </summary>
        public PLicenceAggregate(IEnumerable<PLicence> collection) : base(collection)
        {
        }
    }
}
