/*
 * Gives ASRequestActivationLink rows a named collection type over the generic Aggregate base,
 * adding no members of its own.
 */
using System.Collections.Generic;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    /// <summary>
    /// Typed collection of ASRequestActivationLink rows.
    /// </summary>
    public class ASRequestActivationLinkAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<ASRequestActivationLink>
    {
        public ASRequestActivationLinkAggregate()
        {
        }

        /// <summary>
        /// Hands the sequence unchanged to the base constructor.
        /// </summary>
        public ASRequestActivationLinkAggregate(IEnumerable<ASRequestActivationLink> collection) : base(collection)
        {
        }
    }
}
