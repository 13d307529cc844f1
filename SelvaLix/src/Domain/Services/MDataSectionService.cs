/*
 * Finds the id of a usage-data section row by its six identifying columns and creates the row when
 * none matches. Both steps go through the EntityService base's LoadByQuery and Save on the
 * connection given to the constructor. The optional transaction is passed to both calls, so the
 * lookup and the insert can run in the caller's unit of work.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using log4net;
using PelteLin.NET.Dapper.Domain.Services;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Services
{
    /// <summary>
    /// The sections of the usage data (tblMDataSection).
    /// </summary>
    public class MDataSectionService : EntityService<MDataSectionRepository, MDataSection>
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public MDataSectionService(IDbConnection con) : base(new MDataSectionRepository(con))
        {
        }

        /// <summary>
        /// The id of the section with these six keys, added when missing; -1 on error.
        /// </summary>
        public int getOrAddSection(string projectname, string moduleID, int mdType, string mdSection, string mdEntry, int dType, IDbTransaction trans = null)
        {
            try
            {
                // MDType is stored as text, so mdType is bound as its string form (7 becomes "7");
                // the other five values are bound unchanged. When several rows match, the first
                // one returned is used.
                MDataSection section = LoadByQuery(@"SELECT * FROM tblMDataSection
WHERE Projectname = @projectname AND ModuleID = @moduleID AND MDType = @mdType
  AND MDSection = @mdSection AND MDEntry = @mdEntry AND DType = @dType",
                    trans, new { projectname, moduleID, mdType = mdType.ToString(), mdSection, mdEntry, dType }).FirstOrDefault();
                if (section == null)
                {
                    section = new MDataSection { Projectname = projectname, ModuleID = moduleID, MDType = mdType.ToString(), MDSection = mdSection, MDEntry = mdEntry, DType = dType };
                    // A Save that returns false gives -1 without throwing, the same value as the
                    // catch below.
                    if (!Save(section, trans))
                    {
                        return -1;
                    }
                }
                return section.idMDataSection;
            }
            catch (Exception ex)
            {
                log.Error("Error reading or adding MDataSection", ex);
                // A thrown query or save ends here too, so callers see -1 for any error and get
                // the details only from the log.
                return -1;
            }
        }
    }
}
