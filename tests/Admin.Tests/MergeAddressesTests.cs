/*
 * Checks the address merge end to end. Two customer rows are inserted, and a small page written
 * into the web root puts their ids into the session. A grid callback then picks, field by field,
 * which row's value survives. Finally the table is read to check that one row remains with the
 * chosen values.
 */
using System.IO;
using System.Net.Http;
using Xunit;

namespace Admin.Tests
{
    [Collection("admin")]
    public class MergeAddressesTests
    {
        private readonly AdminApp app;

        public MergeAddressesTests(AdminApp app)
        {
            this.app = app;
        }

        [Fact]
        public void TwoAddressesAreMergedIntoOneWithTheValuesChosenPerField()
        {
            app.Exec("INSERT INTO tblCustomerInfo (CompanyName, City) VALUES ('Merge One', 'Berlin'), ('Merge Two', 'Bonn')");
            // GROUP_CONCAT joins the two new ids with commas, and the helper page written below
            // splits that same string again.
            string ids = app.Scalar("SELECT GROUP_CONCAT(idCustomerInfo) FROM tblCustomerInfo WHERE CompanyName LIKE 'Merge %'");
            // the ids ticked in the customer list (a page the first commit lacks), which leaves them in the session
            File.WriteAllText(Path.Combine(app.WebRoot, "MergeIds.aspx"), "<%@ Page Language=\"C#\" %><% Session[\"MergeAddressesCustomerIds\"] = "
                + "new System.Collections.Generic.List<string>(Request.QueryString[\"ids\"].Split(',')).ConvertAll<object>(id => int.Parse(id)); %>");
            // The helper page turns each id into an int before it stores the list. The merge page
            // therefore finds the session entry as a list of boxed ints under its key.
            using (HttpClient client = app.NewClient())
            {
                AdminApp.Login(client, "admin", AdminApp.AdminPassword);
                client.GetStringAsync("MergeIds.aspx?ids=" + ids).Wait();
                string page = client.GetStringAsync("MergeAddresses.aspx").Result;
                Assert.Contains(">Merge Two</label>", page);
                // In Args each field maps to the index of the selected row whose value is kept.
                // CompanyName 1 takes the name of the second row and City 0 takes the city of the
                // first, which gives Merge Two|Berlin.
                ConfForm.PostBackFrom(client, "MergeAddresses.aspx", page, "__EVENTTARGET", "ctl00$MainContent$grid",
                    "__EVENTARGUMENT", "CB|{\"Command\":\"merge\",\"Args\":{\"CompanyName\":1,\"City\":0}}");
                Assert.Equal("Merge Two|Berlin", app.Scalar("SELECT GROUP_CONCAT(CONCAT(CompanyName, '|', City)) FROM tblCustomerInfo WHERE CompanyName LIKE 'Merge %'"));
            }
        }
    }
}
