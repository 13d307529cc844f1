using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.BObjects
{
    /// <summary>
    /// One licence of a project with its modules and configuration entries, as imported and saved
    /// together.
    /// </summary>
    public class ASPLicenceBO
    {
        public PLicence plicence = new PLicence();
        public PModuleAggregate pmodules = new PModuleAggregate();
        public PConfigAggregate pconfigs = new PConfigAggregate();
    }
}
