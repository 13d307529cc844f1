/*
 * A member-free subclass of Aggregate for PModule rows; all behaviour is inherited.
 */
using System.Collections.Generic;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    /// <summary>
    /// Typed collection of PModule rows.
    /// </summary>
    public class PModuleAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<PModule>
    {
        public PModuleAggregate()
        {
        }

        /// <summary>
        /// Forwards the sequence to the base constructor.
        /// </summary>
        public PModuleAggregate(IEnumerable<PModule> collection) : base(collection)
        {
        }
    }
}
