/*
 * Creates a notice from a key's page and then edits it. Save fetches the notice page fresh and
 * posts its form with only the action and the text set, so every save carries the page's current
 * hidden state. Before the first save the test sets a Referrer to the key page. It then expects
 * the response to end on that page, with a link to the new notice.
 */
using System.Collections.Generic;
using System.Net.Http;
using Xunit;

namespace Admin.Tests
{
    [Collection("keys")]
    public class NoticeTests
    {
        private readonly KeysApp keys;

        public NoticeTests(KeysApp keys)
        {
            this.keys = keys;
        }

        private static HttpResponseMessage Save(HttpClient client, string url, string text)
        {
            string page = client.GetStringAsync(url).Result;
            Dictionary<string, string> fields = new Dictionary<string, string> { { "ctl00$hfBtnAction", "save" }, { "tbNotice", text } };
            return client.PostAsync(url, new FormUrlEncodedContent(KeysApp.Form(page, fields))).Result;
        }

        [Fact]
        public void SavesANewNoticeFromTheKeyAndThenChangesIt()
        {
            using (HttpClient client = keys.App.LoggedIn())
            {
                string id = CreateSerialnumberTests.CreateKey(client);
                string key = "EditKey.aspx?MKWebRF_idWASActivation=" + id + "&PI=0";
                // The key page links to Notice.aspx with idNotice -1 and the activation id, which
                // opens an empty notice for that key.
                Assert.Contains("Notice.aspx?MKWebRF_idNotice=-1&amp;idWASActivation=" + id + "\"", client.GetStringAsync(key).Result);
                client.DefaultRequestHeaders.Referrer = new System.Uri(client.BaseAddress, key);
                HttpResponseMessage res = Save(client, "Notice.aspx?MKWebRF_idNotice=-1&idWASActivation=" + id, "Called about renewal");
                string noticeId = keys.App.Scalar("SELECT idNotice FROM tblNotice WHERE idxWASActivation = @p0", id);
                string url = "Notice.aspx?MKWebRF_idNotice=" + noticeId + "&idWASActivation=" + id;
                Assert.Contains("EditKey.aspx", res.RequestMessage.RequestUri.AbsolutePath);
                // The link in the returned HTML has its ampersands HTML-encoded, so the expected
                // URL is encoded the same way before the comparison.
                Assert.Contains(url.Replace("&", "&amp;") + "\">Called about renewal</a>", res.Content.ReadAsStringAsync().Result);
                Assert.Contains("Called about renewal</textarea>", client.GetStringAsync(url).Result);
                Save(client, url, "Renewed for a year");
                // The second save changes the existing row rather than adding one. ModifiedBy
                // holds the name of the logged-in user.
                Assert.Equal("Renewed for a year|admin", keys.App.Scalar("SELECT CONCAT(Text, '|', ModifiedBy) FROM tblNotice WHERE idNotice = @p0", noticeId));
            }
        }
    }
}
