/*
 * Names the Aggregate base for ASRequest rows; the class adds nothing, and both constructors defer
 * to the base.
 */
using System.Collections.Generic;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    /// <summary>
    /// Typed collection of ASRequest rows.
    /// </summary>
    public class ASRequestAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<ASRequest>
    {
        public ASRequestAggregate()
        {
        }

        /// <summary>
        /// Passes the sequence straight to the base constructor.
        /// </summary>
        public ASRequestAggregate(IEnumerable<ASRequest> collection) : base(collection)
        {
        }
    }
}
