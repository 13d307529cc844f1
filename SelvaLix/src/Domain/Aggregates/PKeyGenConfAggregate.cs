/*
 * Names the Aggregate base for PKeyGenConf rows and adds no members of its own.
 */
using System.Collections.Generic;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    /// <summary>
    /// Typed collection of PKeyGenConf rows.
    /// </summary>
    public class PKeyGenConfAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<PKeyGenConf>
    {
        public PKeyGenConfAggregate()
        {
        }

        /// <summary>
        /// Passes the sequence straight to the base constructor.
        /// </summary>
        public PKeyGenConfAggregate(IEnumerable<PKeyGenConf> collection) : base(collection)
        {
        }
    }
}
