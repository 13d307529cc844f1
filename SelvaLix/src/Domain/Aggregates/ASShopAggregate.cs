/*
 * A member-free subclass of Aggregate for ASShop rows; all behaviour comes from the base.
 */
using System.Collections.Generic;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    /// <summary>
    /// Typed collection of ASShop rows.
    /// </summary>
    public class ASShopAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<ASShop>
    {
        public ASShopAggregate()
        {
        }

        /// <summary>
        /// Forwards the sequence to the base constructor as is.
        /// </summary>
        public ASShopAggregate(IEnumerable<ASShop> collection) : base(collection)
        {
        }
    }
}
