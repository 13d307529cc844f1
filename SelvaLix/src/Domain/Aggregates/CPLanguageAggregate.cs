/*
 * Names the Aggregate base for CPLanguage rows, adding no members beyond its constructors.
 */
using System.Collections.Generic;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    /// <summary>
    /// Typed collection of CPLanguage rows.
    /// </summary>
    public class CPLanguageAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<CPLanguage>
    {
        public CPLanguageAggregate()
        {
        }

        /// <summary>
        /// Forwards the sequence to the base constructor unchanged.
        /// </summary>
        public CPLanguageAggregate(IEnumerable<CPLanguage> collection) : base(collection)
        {
        }
    }
}
