/*
 * Round-trips an ASProject through ASProjectService. Save assigns idProject, and a reload returns
 * the stored fields with no pending ChangedAttributes. A second save of the loaded object then
 * updates the same project. Loading with As3Db.Missing is expected to give null.
 */
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using Xunit;

namespace SelvaLix.Tests
{
    [Collection("as3")]
    public class ProjectServiceTests
    {
        private readonly As3Db db;

        public ProjectServiceTests(As3Db db)
        {
            this.db = db;
        }

        [Fact]
        public void SavedProjectIsLoadedAndUpdated()
        {
            ASProject prj = new ASProject { Projectname = "Alpha", Projectdesc = "First", CheckLicenceDays = 30, InstCodeTypes = "13;5", Active = true };
            Assert.True(ASProjectService.save(db.ConnStr, prj));

            ASProject loaded = ASProjectService.getByProjectId(db.ConnStr, prj.idProject)[0];
            Assert.Equal("First", loaded.Projectdesc);
            Assert.Equal(30, loaded.CheckLicenceDays);
            Assert.Equal("13;5", loaded.InstCodeTypes);
            Assert.Empty(loaded.ChangedAttributes);

            loaded.VisibleInCP = true;
            Assert.True(ASProjectService.save(db.ConnStr, loaded));
            // The lookup by "ALPHA" finds the project saved as "Alpha", so getByProjectname
            // ignores case.
            Assert.True(ASProjectService.getAllProjects(db.ConnStr).getByProjectname("ALPHA").VisibleInCP);
        }

        [Fact]
        public void LoadingWithoutDatabaseGivesNull()
        {
            Assert.Null(ASProjectService.getAllProjects(As3Db.Missing));
        }
    }
}
