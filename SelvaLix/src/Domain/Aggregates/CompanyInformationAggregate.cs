/*
 * Gives CompanyInformation rows a named type over the generic Aggregate base; all behaviour is
 * inherited.
 */
using System.Collections.Generic;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    /// <summary>
    /// Typed collection of CompanyInformation rows.
    /// </summary>
    public class CompanyInformationAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<CompanyInformation>
    {
        public CompanyInformationAggregate()
        {
        }

        /// <summary>
        /// Passes the sequence straight to the base constructor.
        /// </summary>
        public CompanyInformationAggregate(IEnumerable<CompanyInformation> collection) : base(collection)
        {
        }
    }
}
