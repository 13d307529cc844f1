/*
 * Gives ASUserNotification rows a named collection type over Aggregate, with no members of its
 * own.
 */
using System.Collections.Generic;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    /// <summary>
    /// Typed collection of ASUserNotification rows.
    /// </summary>
    public class ASUserNotificationAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<ASUserNotification>
    {
        public ASUserNotificationAggregate()
        {
        }

        /// <summary>
        /// Passes the sequence unchanged to the base constructor.
        /// </summary>
        public ASUserNotificationAggregate(IEnumerable<ASUserNotification> collection) : base(collection)
        {
        }
    }
}
