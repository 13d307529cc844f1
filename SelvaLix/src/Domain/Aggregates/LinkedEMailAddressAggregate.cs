/*
 * Gives LinkedEMailAddress rows a named collection type over Aggregate, with every behaviour
 * inherited.
 */
using System.Collections.Generic;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    /// <summary>
    /// Typed collection of LinkedEMailAddress rows.
    /// </summary>
    public class LinkedEMailAddressAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<LinkedEMailAddress>
    {
        public LinkedEMailAddressAggregate()
        {
        }

        /// <summary>
        /// Hands the sequence unchanged to the base constructor.
        /// </summary>
        public LinkedEMailAddressAggregate(IEnumerable<LinkedEMailAddress> collection) : base(collection)
        {
        }
    }
}
