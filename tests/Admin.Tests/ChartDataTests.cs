/*
 * Posts form fields to the chart web service's methods and compares the JSON it returns with
 * figures worked out from rows the tests insert. A client with no login is used, so these methods
 * answer without a sign-in.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xunit;

namespace Admin.Tests
{
    [Collection("admin")]
    public class ChartDataTests
    {
        private readonly AdminApp app;

        public ChartDataTests(AdminApp app)
        {
            this.app = app;
        }

        /// <summary>
        /// Takes alternating names and values, so an odd count throws on the missing last value.
        /// </summary>
        private string Call(string method, params string[] nameValues)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                fields[nameValues[i]] = nameValues[i + 1];
            }
            using (HttpClient client = app.NewClient())
            {
                return client.PostAsync("ASChartData.asmx/" + method, new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result;
            }
        }

        [Fact]
        public void TransactionsOfLastYearAreCountedAndShared()
        {
            // March 10 of the previous calendar year, inside the "lastyear" range whatever the
            // current date.
            DateTime day = new DateTime(DateTime.Now.Year - 1, 3, 10, 12, 0, 0);
            app.Exec("INSERT INTO tblWASRequest (Projectname, RequestTime, Result) VALUES ('ChartProj', @p0, 0), ('ChartProj', @p0, 0), ('ChartProj', @p1, 3002)",
                day, day.AddDays(1));
            string json = Call("TransactionDistribution", "durationType", "lastyear", "language", "english");
            // Three requests: two with result 0 and one with 3002. 2/3 gives 66.7 and 1/3 gives
            // 33.3. The 3002 label is shortened, and each label ends with its count.
            Assert.Equal("{\"transactionCount\":3,\"data\":[{\"Value\":\"66.7\",\"Text\":\"0 (2)\"},{\"Value\":\"33.3\",\"Text\":\"Serial number not ... (1)\"}]}", json);
            json = Call("TransactionHistory", "durationType", "lastyear", "language", "english");
            Assert.StartsWith("{\"maxValue\":10,\"months\":[\"Jan\"", json);
            // Counts are grouped per day, two on March 10 and one on March 11, dated
            // month/day/year.
            Assert.Contains("\"data\":[{\"date\":\"03/10/" + day.Year + "\",\"reqCount\":2},{\"date\":\"03/11/" + day.Year + "\",\"reqCount\":1},{\"date\":null", json);
        }

        [Fact]
        public void MetricsOfAProjectAreGroupedByEntryAndDay()
        {
            DateTime yesterday = DateTime.Now.Date.AddDays(-1).AddHours(10);
            app.Exec("INSERT INTO tblMDataSection (idMDataSection, Projectname, ModuleID, MDSection, MDEntry, DType) VALUES "
                + "(9101,'MetricProj','','lpsys0','winver',0), (9102,'MetricProj','','lpsys0','winsp',0), (9103,'MetricProj','','signal','fist',1), (9104,'MetricProj','','custom','clicks',1)");
            app.Exec("INSERT INTO tblMDataHead (idMDataHead, MDKey, Occurred) VALUES (9101,'mk1',@p0), (9102,'mk2',@p0), (9103,'mk3',@p0)", yesterday);
            app.Exec("INSERT INTO tblMData (idxMDataHead, idxMDataSection, Occurred, sValue, iValue) VALUES "
                + "(9101,9101,@p0,'Windows 10',NULL), (9101,9102,@p0,'SP1',NULL), (9102,9101,@p0,'Windows 10',NULL), (9102,9102,@p0,'SP1',NULL), "
                + "(9103,9101,@p0,'Windows 11',NULL), (9103,9102,@p0,'SP0',NULL), (9101,9103,@p0,NULL,1), (9102,9103,@p0,NULL,1), (9101,9104,@p0,NULL,7)", yesterday);
            string[] args = { "durationType", "last7days", "entry", "os", "project", "MetricProj", "module", "null", "version", "null", "language", "english" };
            // Each data head's winver and winsp values are joined into one OS text. mk1 and mk2
            // both give "Windows 10 SP1" (2), and mk3 gives "Windows 11 SP0" (1).
            Assert.Equal("{\"total\":0,\"data\":[{\"Value\":\"2\",\"Text\":\"Windows 10 SP1\"},{\"Value\":\"1\",\"Text\":\"Windows 11 SP0\"}]}", Call("GeneralAnalytics", args));
            // A head one second after today's midnight is the only one inside "today".
            app.Exec("INSERT INTO tblMDataHead (idMDataHead, MDKey, Occurred) VALUES (9104,'mk4',@p0)", DateTime.Now.Date.AddSeconds(1));
            app.Exec("INSERT INTO tblMData (idxMDataHead, idxMDataSection, Occurred, sValue) VALUES (9104,9101,@p0,'Windows 12'), (9104,9102,@p0,'SP2')", DateTime.Now.Date.AddSeconds(1));
            args[1] = "today";
            Assert.Equal("{\"total\":0,\"data\":[{\"Value\":\"1\",\"Text\":\"Windows 12 SP2\"}]}", Call("GeneralAnalytics", args));
            args[1] = "last7days";
            args[3] = "fist";
            // The date separator of the current culture may be a dot, so it is replaced to match
            // the month/day/year text in the JSON.
            string date = yesterday.ToString("MM/dd/yyyy").Replace(".", "/");
            string json = Call("GeneralSignals", args);
            // The fist signal has value 1 under heads 9101 and 9102 on the same day, so both the
            // day and the maximum are 2.
            Assert.Contains("\"maxValues\":{\"date\":null,\"fist\":2,", json);
            Assert.Contains("\"data\":[{\"date\":\"" + date + "\",\"fist\":2,", json);
            args[3] = "clicks";
            json = Call("GeneralCustomeMetrics", args);
            // The single clicks row has iValue 7, yet the day shows 1, so this method counts rows
            // per day instead of summing values.
            Assert.Contains("\"data\":[{\"date\":\"" + date + "\",\"entry\":1}", json);
            Assert.EndsWith("\"texts\":{\"title\":\"Custom metrics\",\"entry\":\"clicks\"}}", json);
        }

        [Fact]
        public void AnEntryNameThatIsNoColumnNameGivesNoData()
        {
            // An entry holding quotes and OR matches no known entry, so the method returns an
            // empty body rather than data.
            Assert.Equal("", Call("GeneralAnalytics", "durationType", "all", "entry", "x' OR '1'='1", "project", "%", "module", "null", "version", "null", "language", "english"));
        }
    }
}
