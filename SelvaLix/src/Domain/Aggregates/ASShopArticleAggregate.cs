/*
 * Fixes the Aggregate base to ASShopArticle rows and adds no members; both constructors only call
 * the base.
 */
using System.Collections.Generic;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    /// <summary>
    /// Typed collection of ASShopArticle rows.
    /// </summary>
    public class ASShopArticleAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<ASShopArticle>
    {
        public ASShopArticleAggregate()
        {
        }

        /// <summary>
        /// Hands the sequence straight to the base.
        /// </summary>
        public ASShopArticleAggregate(IEnumerable<ASShopArticle> collection) : base(collection)
        {
        }
    }
}
