/*
 * Names the Aggregate base for FieldMapping rows and adds nothing beyond its two constructors.
 */
using System.Collections.Generic;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    /// <summary>
    /// Typed collection of FieldMapping rows.
    /// </summary>
    public class FieldMappingAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<FieldMapping>
    {
        public FieldMappingAggregate()
        {
        }

        /// <summary>
        /// Passes the sequence straight to the base constructor.
        /// </summary>
        public FieldMappingAggregate(IEnumerable<FieldMapping> collection) : base(collection)
        {
        }
    }
}
