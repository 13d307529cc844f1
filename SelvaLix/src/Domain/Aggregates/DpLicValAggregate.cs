/*
 * A member-free subclass of Aggregate for DpLicVal rows; both constructors defer to the base.
 */
using System.Collections.Generic;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    /// <summary>
    /// Typed collection of DpLicVal rows.
    /// </summary>
    public class DpLicValAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<DpLicVal>
    {
        public DpLicValAggregate()
        {
        }

        /// <summary>
        /// Forwards the sequence to the base constructor as is.
        /// </summary>
        public DpLicValAggregate(IEnumerable<DpLicVal> collection) : base(collection)
        {
        }
    }
}
