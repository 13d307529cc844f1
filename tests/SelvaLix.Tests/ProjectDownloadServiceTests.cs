/*
 * Two test classes share the As3Db fixture through the "as3" xUnit collection, so they get one
 * instance and never run in parallel with the other classes in that collection. The first saves
 * download links for two projects, lists and deletes them, and expects null on a failed
 * connection. The second checks that getOrAddSection hands back a stable id.
 */
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using Xunit;

namespace SelvaLix.Tests
{
    [Collection("as3")]
    public class ProjectDownloadServiceTests
    {
        private readonly As3Db db;

        public ProjectDownloadServiceTests(As3Db db)
        {
            this.db = db;
        }

        [Fact]
        public void LinksAreListedPerProjectAndDeleted()
        {
            ProjectDownload link = new ProjectDownload { idxProject = 41, DownloadDesc = "Setup", DownloadURL = "http://127.0.0.1/setup.exe" };
            Assert.True(ProjectDownloadService.save(db.ConnStr, link));
            // A link for project 42 is stored so that Assert.Single below proves getForProject
            // returns only project 41's rows.
            Assert.True(ProjectDownloadService.save(db.ConnStr, new ProjectDownload { idxProject = 42, DownloadURL = "http://127.0.0.1/other" }));

            ProjectDownload loaded = Assert.Single(ProjectDownloadService.getForProject(db.ConnStr, 41));
            Assert.Equal("Setup", loaded.DownloadDesc);
            Assert.NotEqual(System.DateTime.MinValue, loaded.Created);

            // Only the id is set on the object passed to delete, so deletion is keyed on
            // idProjectDownload, which save wrote back into link.
            Assert.True(ProjectDownloadService.delete(db.ConnStr, new ProjectDownload { idProjectDownload = link.idProjectDownload }));
            Assert.Empty(ProjectDownloadService.getForProject(db.ConnStr, 41));
            Assert.Null(ProjectDownloadService.getForProject(As3Db.Missing, 41));
        }
    }

    [Collection("as3")]
    public class MDataSectionServiceTests
    {
        private readonly As3Db db;

        public MDataSectionServiceTests(As3Db db)
        {
            this.db = db;
        }

        [Fact]
        public void ASectionIsAddedOnceAndFoundAfterwards()
        {
            using (MySql.Data.MySqlClient.MySqlConnection conn = new MySql.Data.MySqlClient.MySqlConnection(db.ConnStr))
            {
                MDataSectionService svc = new MDataSectionService(conn);
                int id = svc.getOrAddSection("Prj", "M1", 1, "sec", "entry", 2);

                Assert.True(id > 0);
                Assert.Equal(id, svc.getOrAddSection("Prj", "M1", 1, "sec", "entry", 2));
                // Changing only the last argument gives a different id, so that argument is part
                // of the lookup.
                Assert.NotEqual(id, svc.getOrAddSection("Prj", "M1", 1, "sec", "entry", 3));
            }
        }
    }
}
