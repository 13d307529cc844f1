using System.Net.Http;
using Xunit;

namespace Admin.Tests
{
    [Collection("admin")]
    public class VideoAdministrationTests
    {
        private readonly AdminApp app;

        public VideoAdministrationTests(AdminApp app)
        {
            this.app = app;
        }

        /// <summary>No S3 host answers on S3ServiceUrl (the listing needs hosting data): the page stays without counts.</summary>
        [Fact]
        public void WithoutAnS3HostThePageShowsNoCounts()
        {
            using (HttpClient client = app.NewClient())
            {
                AdminApp.Login(client, "admin", AdminApp.AdminPassword);
                HttpResponseMessage res = client.GetAsync("VideoAdministration.aspx").Result;
                string html = res.Content.ReadAsStringAsync().Result;
                Assert.EndsWith("/VideoAdministration.aspx", res.RequestMessage.RequestUri.AbsolutePath);
                Assert.Equal("", ConfForm.Label(html, "lblObjCount"));
            }
        }
    }
}
