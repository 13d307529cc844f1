using System.Collections.Generic;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    /// <summary>
    /// Typed collection of CPText rows.
    /// </summary>
    public class CPTextAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<CPText>
    {
        public CPTextAggregate()
        {
        }

        public CPTextAggregate(IEnumerable<CPText> collection) : base(collection)
        {
        }

        /// <summary>
        /// The first text with this token, or null.
        /// </summary>
        public CPText getForToken(string token)
        {
            return Find(t => t.Token == token);
        }
    }
}
