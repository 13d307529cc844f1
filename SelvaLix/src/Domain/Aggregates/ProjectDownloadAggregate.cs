/*
 * Names the Aggregate base for ProjectDownload rows, declaring only two constructors that defer to
 * it.
 */
using System.Collections.Generic;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    /// <summary>
    /// Typed collection of ProjectDownload rows.
    /// </summary>
    public class ProjectDownloadAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<ProjectDownload>
    {
        public ProjectDownloadAggregate()
        {
        }

        /// <summary>
        /// Passes the sequence straight to the base constructor.
        /// </summary>
        public ProjectDownloadAggregate(IEnumerable<ProjectDownload> collection) : base(collection)
        {
        }
    }
}
