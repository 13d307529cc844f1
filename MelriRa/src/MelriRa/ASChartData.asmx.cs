/*
 * Serves dashboard chart data as JSON from ASMX web methods: licensed versus used transactions, a
 * pie of request results, a per-day request history, distributions of collected system values,
 * per-day signal counts, and a per-day series for one custom metric. Each web method turns a
 * duration keyword into a start and end time through CalcDuration, runs a parameterised MySQL
 * query, reshapes the rows into one of the private structs and hands it to ResponseJSON, which
 * writes the JSON straight into the HTTP response. The metric queries come from two builders that
 * pivot per-entry rows of tblMData into one column per entry name; IsValidEntryName checks those
 * names because they are spliced into the SQL text. Every web method opens its own connection,
 * logs and swallows any exception, and closes reader and connection in finally, so a failure
 * before ResponseJSON writes no JSON.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Services;
using MySql.Data.MySqlClient;
using SelvaLix.service;
using SelvaLix;
using SelvaLix.Impl;
using LPWebAdmin;
using SelvaLix.Domain.BObjects;
using SelvaLix.Common;
using System.Reflection;
using log4net;
using SelvaLix.Extensions;
using System.Data.SqlTypes;

namespace MelriRa
{
    /// <summary>
    /// Zusammenfassungsbeschreibung für chartData
    /// </summary>
    [WebService(Namespace = "http://www.vendor.example/ActivationServer/ASChartData")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class ASChartData : System.Web.Services.WebService
    {
        /// <summary>
        /// Shared by all requests; the logger is named after this class, and every web method
        /// writes its debug trace and caught exceptions here.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Reply of TransactionUsage; JavaScriptSerializer emits public fields under their own
        /// names, so renaming a field in any of these structs changes the JSON keys the chart
        /// client reads.
        /// </summary>
        private struct TransUsage
        {
            public int licensedTransactions;
            public int currentTransactions;
        }

        /// <summary>
        /// Writes licensed versus used transaction counts for the hosting period in
        /// ASConfiguration.HostingData; when that data is missing, only a debug line is logged and
        /// no JSON is written.
        /// </summary>
        [WebMethod]
        public void TransactionUsage()
        {
            MySqlConnection myCon = null;
            MySqlDataReader myReader = null;
            try
            {
                log.Debug("TransactionUsage called...");

                TransUsage tu = new TransUsage();

                // A null HostingData skips the query entirely rather than reporting zero usage.
                if (ASConfiguration.HostingData != null)
                {
                    log.Debug("Licensed transactions " + ASConfiguration.HostingData.NoOfTrans.ToString() + " for range " + ASConfiguration.HostingData.TimeRange);

                    tu.licensedTransactions = ASConfiguration.HostingData.NoOfTrans;

                    myCon = new MySqlConnection(ASConfiguration.ConnectionString);
                    // The range is half-open on calendar days: ActiveFrom and ActiveUntil are cut
                    // to midnight, so requests made on the ActiveUntil day itself fall outside the
                    // count.
                    string query = "select count(*) as size from tblWASRequest where Requesttime >= @start and Requesttime < @end";
                    MySqlCommand cmd = new MySqlCommand(query, myCon);
                    cmd.Parameters.AddWithValue("@start", ASConfiguration.HostingData.ActiveFrom.Date);
                    cmd.Parameters.AddWithValue("@end", ASConfiguration.HostingData.ActiveUntil.Date);

                    myCon.Open();
                    myReader = cmd.ExecuteReader();

                    if (myReader.Read())
                    {
                        // COUNT(*) yields exactly one row, so a single Read suffices; the null
                        // check keeps currentTransactions at zero if DBNull comes back.
                        tu.currentTransactions = (myReader.IsDBNull(0) ? 0 : myReader.GetInt32(0));
                    }

                    ResponseJSON(tu);
                }
                else
                {
                    log.Debug("Hosting data couldn't be read!");
                }
            }
            catch (Exception ex)
            {
                log.Error("TransactionUsage caused an exception:", ex);
            }
            finally
            {
                // The reader is closed before the connection; either may still be null when the
                // failure happened before it was created.
                if (myReader != null && !myReader.IsClosed)
                {
                    myReader.Close();
                }
                if (myCon != null)
                {
                    myCon.Close();
                }
            }
        }

        /// <summary>
        /// One pie slice. TransactionDistribution first stores the raw count as Value and later
        /// overwrites it with a percentage; GeneralAnalytics leaves the raw count in place.
        /// </summary>
        private struct PieChartData
        {
            public string Value;
            public string Text;
        }

        /// <summary>
        /// transactionCount sums all result groups, not only the slices shown, so the percentages
        /// of the returned slices add up to about 100.
        /// </summary>
        private struct TransDistribution
        {
            public int transactionCount;
            public PieChartData[] data;
        }

        /// <summary>
        /// Builds a pie of request results in the chosen period with at most four slices: the three
        /// largest result groups plus one combined slice for the rest. The LPWebFrontend with an
        /// empty user is set up only so that result codes can be turned into display text in the
        /// requested language.
        /// </summary>
        [WebMethod]
        public void TransactionDistribution(string durationType, string language)
        {
            MySqlConnection myCon = null;
            MySqlDataReader myReader = null;
            try
            {
                log.Debug("TransactionDistribution called...");

                LPWebFrontend frontend = new LPWebFrontend();
                frontend.userloggedin = new UserBO();
                frontend.Language = language;

                TransDistribution td = new TransDistribution();
                // Four slots hold the three largest groups and the combined remainder; the array
                // is shrunk later when fewer slices are needed.
                td.data = new PieChartData[4] { new PieChartData(), new PieChartData(), new PieChartData(), new PieChartData() };

                DateTime start, end;
                CalcDuration(durationType, out start, out end);

                // NULL results are folded into result 0 so they form one group, and the descending
                // order on count makes the first three rows the largest groups.
                string query = "SELECT ifnull(Result, 0), COUNT(*) as size FROM tblWASRequest WHERE RequestTime >= @start AND RequestTime <= @end GROUP BY ifnull(Result, 0) ORDER BY size DESC";
                myCon = new MySqlConnection(ASConfiguration.ConnectionString);
                MySqlCommand cmd = new MySqlCommand(query, myCon);
                cmd.Parameters.AddWithValue("@start", start);
                cmd.Parameters.AddWithValue("@end", end);

                myCon.Open();
                myReader = cmd.ExecuteReader();
                td.transactionCount = 0;
                int i2 = 0;
                int i = 0;

                if (myReader.HasRows)
                {
                    while (myReader.Read())
                    {
                        // Every group adds to the total, including the groups that are merged into
                        // the remainder.
                        td.transactionCount += (myReader.IsDBNull(1) ? 0 : myReader.GetInt32(1));

                        // Once three slices exist, i stays at 3 and each further group only adds
                        // its count to i2, the remainder that becomes the last slice.
                        if (i > 2)
                        {
                            i2 += (myReader.IsDBNull(1) ? 0 : myReader.GetInt32(1));
                            continue;
                        }

                        PieChartData pd = new PieChartData();
                        pd.Value = (myReader.IsDBNull(1) ? string.Empty : myReader.GetInt32(1).ToString());
                        pd.Text = (myReader.IsDBNull(0) ? string.Empty : frontend.DataManipulation.RequestResult.DB2DisplayValue(myReader.GetInt32(0).ToString(), string.Empty));

                        td.data[i] = pd;

                        i++;
                    }

                    // The slice count is i, plus one if a remainder exists. Example: two groups
                    // give i = 2 and i2 = 0, so the array shrinks to 2; five groups give i = 3 and
                    // i2 = the sum of groups four and five, so 3 + 1 = 4 and the four-slot array
                    // stays.
                    if ((i + (i2 > 0 ? 1 : 0)) < 4)
                    {
                        PieChartData[] newData = new PieChartData[(i + (i2 > 0 ? 1 : 0))];

                        for (int j = 0; j < i; j++)
                        {
                            newData[j] = td.data[j];
                        }

                        td.data = newData;
                    }

                    // The remainder slice always takes the last slot, which is index 3 when the
                    // array was not shrunk.
                    if (i2 > 0)
                    {
                        PieChartData pd = new PieChartData();
                        pd.Value = i2.ToString();
                        pd.Text = LanguageCollection.getTextForID(language, 724);
                        td.data[td.data.Length - 1] = pd;
                    }

                    for (int j = 0; j < td.data.Length; j++)
                    {
                        double value = Convert.ToDouble(td.data[j].Value);
                        // The share is a percentage of all transactions: 30 requests out of 120
                        // give 30 / (120 / 100) = 25.0.
                        double item = value / ((double)(td.transactionCount) / 100.0);

                        string append = " (" + td.data[j].Value + ")";

                        // The label, including the appended count, is capped at 25 characters.
                        // Example: the suffix " (1234)" has 7 characters, so a long text is cut to
                        // 25 - 3 - 7 = 15 characters plus "...", giving 15 + 3 + 7 = 25.
                        int remaining = 25;
                        if (td.data[j].Text.Length + append.Length > remaining)
                        {
                            td.data[j].Text = td.data[j].Text.Substring(0, (remaining - 3 - append.Length)) + "...";
                        }
                        td.data[j].Text += append;

                        // The percentage is rounded to one decimal; replacing the comma keeps dot
                        // notation when the server culture writes decimal commas, because the
                        // client receives this as a string.
                        td.data[j].Value = Math.Round(item, 1).ToString().Replace(",", ".");
                    }
                }
                else
                {
                    // No requests in the period yields a null data array, so the client gets null
                    // rather than an empty list.
                    td.data = null;
                }

                ResponseJSON(td);
            }
            catch (Exception ex)
            {
                log.Error("TransactionDistribution caused an exception:", ex);
            }
            finally
            {
                if (myReader != null && !myReader.IsClosed)
                {
                    myReader.Close();
                }
                if (myCon != null)
                {
                    myCon.Close();
                }
            }
        }

        /// <summary>
        /// One day of the history; date uses MM/dd/yyyy with '/' separators regardless of server
        /// culture.
        /// </summary>
        private struct HistoryData
        {
            public string date;
            public int reqCount;
        }

        /// <summary>
        /// Reply of TransactionHistory: entries for days with requests, the localised texts 3001 to
        /// 3012 in the months field, chart captions, and the y-axis top.
        /// </summary>
        private struct TransHistory
        {
            /// <summary>
            /// The top of the y-axis, rounded up above the largest daily count.
            /// </summary>
            public int maxValue;

            public string[] months;

            public HistoryData[] data;

            public HistoryTexts texts;
        }

        private struct HistoryTexts
        {
            public string title;
            public string axisDesc;
            public string pointDesc;
        }

        /// <summary>
        /// Writes a per-day request count series for the chosen period, along with localised month
        /// texts and chart captions taken from the language collection for the given language.
        /// </summary>
        [WebMethod]
        public void TransactionHistory(string durationType, string language)
        {
            MySqlConnection myCon = null;
            MySqlDataReader myReader = null;
            try
            {
                log.Debug("TransactionHistory called...");

                myCon = new MySqlConnection(ASConfiguration.ConnectionString);

                DateTime start, end;
                CalcDuration(durationType, out start, out end);

                TransHistory th = new TransHistory();
                th.months = new string[]{ LanguageCollection.getTextForID(language, 3001),
                                          LanguageCollection.getTextForID(language, 3002),
                                          LanguageCollection.getTextForID(language, 3003),
                                          LanguageCollection.getTextForID(language, 3004),
                                          LanguageCollection.getTextForID(language, 3005),
                                          LanguageCollection.getTextForID(language, 3006),
                                          LanguageCollection.getTextForID(language, 3007),
                                          LanguageCollection.getTextForID(language, 3008),
                                          LanguageCollection.getTextForID(language, 3009),
                                          LanguageCollection.getTextForID(language, 3010),
                                          LanguageCollection.getTextForID(language, 3011),
                                          LanguageCollection.getTextForID(language, 3012) };
                th.texts.title = LanguageCollection.getTextForID(language, 729);
                th.texts.axisDesc = LanguageCollection.getTextForID(language, 730);
                th.texts.pointDesc = LanguageCollection.getTextForID(language, 731);

                // Rows are grouped by calendar day and ordered by the latest time in each group,
                // which puts the days in ascending order.
                string query = "SELECT COUNT(*), Date(RequestTime) FROM tblWASRequest WHERE RequestTime >= @start AND RequestTime <= @end GROUP BY Date(RequestTime) ORDER BY MAX(RequestTime)";
                MySqlCommand cmd = new MySqlCommand(query, myCon);
                cmd.Parameters.AddWithValue("@start", start);
                cmd.Parameters.AddWithValue("@end", end);

                myCon.Open();
                myReader = cmd.ExecuteReader();
                if (myReader.HasRows)
                {
                    // The array length comes from the whole requested span via DayDifference
                    // rather than from the row count. Days without requests get no entry of their
                    // own, and slots after the last returned day stay default entries with a null
                    // date and zero count.
                    th.data = new HistoryData[Convert.ToInt32(SelvaLix.Extensions.DateTimeExtension.DayDifference(start, end)) + 1];

                    int i = 0;

                    th.maxValue = 0;
                    while (myReader.Read())
                    {
                        HistoryData hd = new HistoryData();

                        if (!myReader.IsDBNull(0)) { hd.reqCount = myReader.GetInt32(0); }
                        // Under the custom format, '/' stands for the culture's date separator, so
                        // a culture using dots would print '.'; the replacement turns it back into
                        // '/'.
                        if (!myReader.IsDBNull(1)) { hd.date = myReader.GetDateTime(1).ToString("MM/dd/yyyy").Replace(".", "/"); }

                        th.data[i++] = hd;

                        if (hd.reqCount > th.maxValue) { th.maxValue = hd.reqCount; }
                    }

                    // Rounds up to the next multiple of 10 strictly above the maximum: 37 becomes
                    // 40, 40 becomes 50, and 0 becomes 10, leaving headroom on the axis.
                    th.maxValue = th.maxValue + 10 - (th.maxValue % 10);
                }
                else
                {
                    th.data = null;
                }

                ResponseJSON(th);
            }
            catch (Exception ex)
            {
                log.Error("TransactionHistory caused an exception:", ex);
            }
            finally
            {
                if (myReader != null && !myReader.IsClosed)
                {
                    myReader.Close();
                }
                if (myCon != null)
                {
                    myCon.Close();
                }
            }
        }


        /// <summary>
        /// Reply of GeneralAnalytics; each slice carries the raw count as Value and the category
        /// label as Text.
        /// </summary>
        private struct GeneralAnalyticsData
        {
            public int total;
            public PieChartData[] data;
        }

        /// <summary>
        /// Counts how often each value of one collected system entry occurs across metric-data keys
        /// in the period, filtered by project, module and version patterns, and writes the counts
        /// as pie data. Known short entry codes map to fixed grouping queries; any other entry is
        /// used directly as a column name after validation.
        /// </summary>
        [WebMethod]
        public void GeneralAnalytics(string durationType, string entry, string project, string module, string version, string language)
        {
            MySqlConnection myCon = null;
            MySqlDataReader myReader = null;
            try
            {
                // The client sends the text "null" when no module or version is chosen; '%' turns
                // the LIKE filters inside the builder query into match-all.
                if (module == "null") { module = "%"; }
                if (version == "null") { version = "%"; }
                log.Debug("GeneralAnalytics called for: " + durationType + " - " + entry + " - " + project + " - " + module + " - " + version + " - " + language);

                LPWebFrontend frontend = new LPWebFrontend();
                frontend.userloggedin = new UserBO();
                frontend.Language = language;

                GeneralAnalyticsData gad = new GeneralAnalyticsData();

                DateTime start, end;
                CalcDuration(durationType, out start, out end);

                string query = null;
                string section = null;

                // Each case sets the section pattern for the builder's @section filter and the
                // outer query that groups the pivoted columns; the match on entry ignores case.
                switch (entry.ToLower())
                {
                    case "os":
                        {
                            section = "lpsys0";
                            // Versions are grouped with their service pack, joined by a space, and
                            // only the 15 most frequent combinations are kept.
                            query = "SELECT COUNT(*), Concat(winver, ' ', winsp) FROM (" + CreateHorizontalAnalyticsLPSYS0TableQuery(new string[] { "winver", "winsp" }) + ") AS DATA WHERE Concat(winver, ' ', winsp) IS NOT NULL GROUP BY Concat(winver, ' ', winsp) Order By COUNT(*) DESC LIMIT 15";
                        }
                        break;
                    case "pt":
                        {
                            section = "lpsys0";
                            query = "SELECT COUNT(*), iswin64 FROM (" + CreateHorizontalAnalyticsLPSYS0TableQuery(new string[] { "iswin64" }) + ") AS DATA WHERE iswin64 IS NOT NULL GROUP BY iswin64";
                        }
                        break;
                    case "mem":
                        {
                            section = "lpsys0";
                            // Memory buckets: values under 2000 give '0-2'; otherwise Memory/1000
                            // is placed between neighbouring powers of two. Example: 6000 gives
                            // log2(6) ≈ 2.58, floored to 2, so the label is '4-8'.
                            query = "SELECT COUNT(*), CASE WHEN memory < 2000 THEN '0-2' ELSE Concat(CAST(POWER(2,FLOOR(log(Memory/1000 )/log(2))) AS CHAR(10)) , '-' , CAST(POWER(2,FLOOR(log(Memory/1000 )/log(2))+1) AS CHAR(10))) END as  memory FROM (" + CreateHorizontalAnalyticsLPSYS0TableQuery(new string[] { "memory" }) + ") AS DATA WHERE memory IS NOT NULL GROUP BY CASE WHEN memory < 2000 THEN '0-2' ELSE Concat(CAST(POWER(2,FLOOR(log(Memory/1000 )/log(2))) AS CHAR(10)) , '-' , CAST(POWER(2,FLOOR(log(Memory/1000 )/log(2))+1) AS CHAR(10))) END";
                        }
                        break;
                    case "sr":
                        {
                            section = "lpsys0";
                            // Screen sizes fall into 800 by 600 cells. Example: 1366 x 768 gives
                            // 800*floor(1366/800) = 800 and 600*floor(768/600) = 600, so the label
                            // is '800 x 600-1600x1200'.
                            query = "SELECT Count(*),Concat(Cast((800*Floor(screenwidth/800)) AS CHAR(10)) , ' x ' , Cast((600*Floor(screenheight/600)) AS CHAR(10)) , '-' , Cast((800*Floor(screenwidth/800) + 800) AS CHAR(10)) , 'x' , Cast((600*Floor(screenheight/600) + 600) AS CHAR(10))) FROM (" + CreateHorizontalAnalyticsLPSYS0TableQuery(new string[] { "screenwidth", "screenheight" }) + ") AS DATA WHERE  screenwidth + ' x ' + screenheight IS NOT NULL GROUP BY Concat(Cast((800*Floor(screenwidth/800)) AS CHAR(10)) , ' x ' , Cast((600*Floor(screenheight/600)) AS CHAR(10)) , '-' , Cast((800*Floor(screenwidth/800) + 800) AS CHAR(10)) , 'x' , Cast((600*Floor(screenheight/600) + 600) AS CHAR(10)))";
                        }
                        break;
                    case "ul":
                        {
                            section = "lpsys0";
                            query = "SELECT COUNT(*), language FROM (" + CreateHorizontalAnalyticsLPSYS0TableQuery(new string[] { "language" }) + ") AS DATA WHERE language IS NOT NULL GROUP BY language Order By COUNT(*) DESC LIMIT 15";
                        }
                        break;
                    case "hl":
                        {
                            section = "lpsys0";
                            // Home location values are returned raw here and turned into text
                            // while the rows are read.
                            query = "SELECT COUNT(*), homelocation FROM (" + CreateHorizontalAnalyticsLPSYS0TableQuery(new string[] { "homelocation" }) + ") AS DATA WHERE homelocation IS NOT NULL GROUP BY homelocation Order By COUNT(*) DESC LIMIT 15";
                        }
                        break;
                    default:
                        {
                            section = "%";
                            // Validation must come before the concatenation, because entry becomes
                            // part of the SQL as a column name; the section pattern '%' lets any
                            // section match.
                            if (!IsValidEntryName(entry)) { throw new ArgumentException("Invalid entry name."); }
                            query = "SELECT COUNT(*), " + entry + " FROM (" + CreateHorizontalAnalyticsLPSYS0TableQuery(new string[] { entry }) + ") AS DATA WHERE " + entry + " IS NOT NULL GROUP BY " + entry;
                        }
                        break;
                }

                myCon = new MySqlConnection(ASConfiguration.ConnectionString);
                log.Debug("GeneralAnalytics use query: " + query);
                MySqlCommand cmd = new MySqlCommand(query, myCon);
                // Zero removes the command timeout, so a long-running pivot query is not cancelled
                // on the client side.
                cmd.CommandTimeout = 0;
                // Start goes out as yyyy-MM-dd text; end keeps its time of day.
                cmd.Parameters.AddWithValue("@start", start.ToString("yyyy-MM-dd"));
                cmd.Parameters.AddWithValue("@end", end);
                cmd.Parameters.AddWithValue("@project", project);
                cmd.Parameters.AddWithValue("@module", module);
                cmd.Parameters.AddWithValue("@version", version);
                cmd.Parameters.AddWithValue("@section", section);

                myCon.Open();
                myReader = cmd.ExecuteReader();
                gad.total = 0;

                // Rows are gathered in a list because their number is unknown until the reader is
                // drained, then copied into a typed array for serialization.
                ArrayList ar = new ArrayList();

                if (myReader.HasRows)
                {
                    while (myReader.Read())
                    {
                        // Transform value if possible

                        PieChartData pd = new PieChartData();
                        pd.Value = (myReader.IsDBNull(0) ? string.Empty : myReader.GetInt32(0).ToString());
                        if (entry.ToLower() == "hl")
                        {
                            try
                            {
                                // The home location value is parsed as a base-10 integer and
                                // offset by 5000 into the language text ids; a value that does not
                                // parse leaves the label empty instead of failing the whole
                                // request.
                                pd.Text = (myReader.IsDBNull(1) ? string.Empty : LanguageCollection.getTextForID(language, Convert.ToInt32(myReader.GetString(1), 10) + 5000));
                            }
                            catch (Exception)
                            {
                                pd.Text = string.Empty;
                            }
                        }
                        else
                        {
                            pd.Text = (myReader.IsDBNull(1) ? string.Empty : myReader.GetString(1));
                        }

                        ar.Add(pd);
                    }

                    gad.data = new PieChartData[ar.Count];
                    for (int i = 0; i < ar.Count; i++)
                    {
                        gad.data[i] = (PieChartData)ar[i];
                    }
                }
                else
                {
                    gad.data = null;
                }

                ResponseJSON(gad);
            }
            catch (Exception ex)
            {
                log.Error("GeneralAnalytics caused an exception:", ex);
            }
            finally
            {
                if (myReader != null && !myReader.IsClosed)
                {
                    myReader.Close();
                }
                if (myCon != null)
                {
                    myCon.Close();
                }
            }
        }

        /// <summary>
        /// One day of signal counts; each field holds the count for the signal entry of the same
        /// name, and damm and daam are stored negated.
        /// </summary>
        private struct GeneralSignalData
        {
            public string date;

            public int fist;
            public int acmm;
            public int damm;
            public int eist;
            public int fivd;
            public int fiva;
            public int acam;
            public int daam;
        }

        /// <summary>
        /// Reply of GeneralSignals. maxValues accumulates per-signal totals over all returned days;
        /// maxValue and minValue bound the y-axis.
        /// </summary>
        private struct GeneralSignal
        {
            public int maxValue;
            public int minValue;
            public string[] months;

            public GeneralSignalData maxValues;

            public GeneralSignalData[] data;

            public GeneralSignalTexts texts;
        }

        private struct GeneralSignalTexts
        {
            public string title;
            public string fist;
            public string acmm;
            public string damm;
            public string eist;
            public string fivd;
            public string fiva;
            public string acam;
            public string daam;
        }

        /// <summary>
        /// Writes a per-day series of signal counts for one entry or, with entry "all", for eight
        /// fixed entries. Days with no row between the first and last returned day are filled with
        /// zero entries, so the series has no gaps.
        /// </summary>
        [WebMethod]
        public void GeneralSignals(string durationType, string entry, string project, string module, string version, string language)
        {
            MySqlConnection myCon = null;
            MySqlDataReader myReader = null;
            try
            {
                if (module == "null") { module = "%"; }
                if (version == "null") { version = "%"; }
                log.Debug("GeneralSignals called for: " + durationType + " - " + project + " - " + module + " - " + version + " - " + language);

                myCon = new MySqlConnection(ASConfiguration.ConnectionString);

                DateTime start, end;
                CalcDuration(durationType, out start, out end);

                GeneralSignal gs = new GeneralSignal();
                gs.months = new string[]{ LanguageCollection.getTextForID(language, 3001),
                                          LanguageCollection.getTextForID(language, 3002),
                                          LanguageCollection.getTextForID(language, 3003),
                                          LanguageCollection.getTextForID(language, 3004),
                                          LanguageCollection.getTextForID(language, 3005),
                                          LanguageCollection.getTextForID(language, 3006),
                                          LanguageCollection.getTextForID(language, 3007),
                                          LanguageCollection.getTextForID(language, 3008),
                                          LanguageCollection.getTextForID(language, 3009),
                                          LanguageCollection.getTextForID(language, 3010),
                                          LanguageCollection.getTextForID(language, 3011),
                                          LanguageCollection.getTextForID(language, 3012) };
                gs.texts.title = LanguageCollection.getTextForID(language, 729);
                gs.texts.fist = LanguageCollection.getTextForID(language, 747);
                gs.texts.acmm = LanguageCollection.getTextForID(language, 748);
                gs.texts.damm = LanguageCollection.getTextForID(language, 749);
                gs.texts.eist = LanguageCollection.getTextForID(language, 754);
                gs.texts.fivd = LanguageCollection.getTextForID(language, 755);
                gs.texts.fiva = LanguageCollection.getTextForID(language, 756);
                gs.texts.acam = LanguageCollection.getTextForID(language, 757);
                gs.texts.daam = LanguageCollection.getTextForID(language, 758);


                string query = string.Empty;

                // "all" asks the builder for eight columns in this fixed order, and the default
                // branch below reads them back as columns 1 to 8; any other value produces a
                // single count column at index 1.
                if (entry == "all")
                {
                    query = CreateHorizontalAnalyticsSignalTableQuery(new string[] { "fist", "acmm", "damm", "eist", "fivd", "fiva", "acam", "daam" });
                }
                else
                {
                    query = CreateHorizontalAnalyticsSignalTableQuery(new string[] { entry });
                }

                MySqlCommand cmd = new MySqlCommand(query, myCon);
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@start", start);
                cmd.Parameters.AddWithValue("@end", end);
                cmd.Parameters.AddWithValue("@project", project);
                cmd.Parameters.AddWithValue("@module", module);
                cmd.Parameters.AddWithValue("@version", version);
                // The section is fixed to the literal "signal" for this chart.
                cmd.Parameters.AddWithValue("@section", "signal");

                myCon.Open();
                myReader = cmd.ExecuteReader();
                if (myReader.HasRows)
                {
                    // The rows are first loaded into a DataTable only to learn the row count and
                    // the first and last dates, which size the output array.
                    DataTable dtTest = new DataTable();
                    dtTest.Load(myReader);
                    int rows = dtTest.Rows.Count;
                    double maxDayDiff = ((DateTime)dtTest.Rows[0][0]).DayDifference((DateTime)dtTest.Rows[rows - 1][0]);

                    // Room for every returned row plus one filler entry per day spanned between
                    // the first and last date, enough for the gap filling below.
                    gs.data = new GeneralSignalData[rows + (int)maxDayDiff];
                    int i = 0;

                    gs.maxValue = 0;
                    gs.minValue = 0;
                    gs.maxValues.fist = 0;
                    gs.maxValues.acmm = 0;
                    gs.maxValues.damm = 0;
                    gs.maxValues.eist = 0;
                    gs.maxValues.fivd = 0;
                    gs.maxValues.fiva = 0;
                    gs.maxValues.acam = 0;
                    gs.maxValues.daam = 0;

                    DateTime tempDateTime = DateTime.MinValue;

                    // DataTable.Load consumed the first reader, so the command runs a second time
                    // to stream the same rows in the same date order.
                    myReader = cmd.ExecuteReader();
                    while (myReader.Read())
                    {
                        GeneralSignalData gsd = new GeneralSignalData();

                        if (!myReader.IsDBNull(0))
                        {
                            // The first dated row seeds the tracker, so no filler entries come
                            // before it.
                            if (tempDateTime == DateTime.MinValue) { tempDateTime = myReader.GetDateTime(0); }
                            // Gap filling: while DayDifference between the last seen date and this
                            // row's date exceeds 1, a zero entry dated the next day is inserted.
                            // Example: rows for the 3rd and the 6th of a month produce filler
                            // entries for the 4th and 5th before the 6th is stored.
                            while (tempDateTime.DayDifference(myReader.GetDateTime(0)) > 1)
                            {
                                tempDateTime = tempDateTime.AddDays(1);
                                GeneralSignalData emptyData = new GeneralSignalData();
                                emptyData.date = tempDateTime.ToString("MM/dd/yyyy").Replace(".", "/");
                                emptyData.fist = 0;
                                emptyData.acmm = 0;
                                emptyData.damm = 0;
                                emptyData.eist = 0;
                                emptyData.fivd = 0;
                                emptyData.fiva = 0;
                                emptyData.acam = 0;
                                emptyData.daam = 0;

                                gs.data[i++] = emptyData;
                            }

                            gsd.date = myReader.GetDateTime(0).ToString("MM/dd/yyyy").Replace(".", "/");
                            tempDateTime = myReader.GetDateTime(0);
                        }

                        // A single-entry request reads only column 1 into the matching field; the
                        // "all" request reaches the default branch.
                        switch (entry)
                        {
                            case "fist":
                                {
                                    if (!myReader.IsDBNull(1)) { gsd.fist = myReader.GetInt32(1); gs.maxValues.fist += gsd.fist; }
                                }
                                break;
                            case "acmm":
                                {
                                    if (!myReader.IsDBNull(1)) { gsd.acmm = myReader.GetInt32(1); gs.maxValues.acmm += gsd.acmm; }
                                }
                                break;
                            case "damm":
                                {
                                    // The count is stored negated so it plots below zero;
                                    // subtracting the negative value adds its magnitude to the
                                    // total.
                                    if (!myReader.IsDBNull(1)) { gsd.damm = myReader.GetInt32(1) * -1; gs.maxValues.damm -= gsd.damm; }
                                }
                                break;
                            case "eist":
                                {
                                    if (!myReader.IsDBNull(1)) { gsd.eist = myReader.GetInt32(1); gs.maxValues.eist += gsd.eist; }
                                }
                                break;
                            case "fivd":
                                {
                                    if (!myReader.IsDBNull(1)) { gsd.fivd = myReader.GetInt32(1); gs.maxValues.fivd += gsd.fivd; }
                                }
                                break;
                            case "fiva":
                                {
                                    if (!myReader.IsDBNull(1)) { gsd.fiva = myReader.GetInt32(1); gs.maxValues.fiva += gsd.fiva; }
                                }
                                break;
                            case "acam":
                                {
                                    if (!myReader.IsDBNull(1)) { gsd.acam = myReader.GetInt32(1); gs.maxValues.acam += gsd.acam; }
                                }
                                break;
                            case "daam":
                                {
                                    if (!myReader.IsDBNull(1)) { gsd.daam = myReader.GetInt32(1) * -1; gs.maxValues.daam += gsd.daam; }
                                }
                                break;
                            default:
                                {
                                    if (!myReader.IsDBNull(1)) { gsd.fist = myReader.GetInt32(1); gs.maxValues.fist += gsd.fist; }
                                    if (!myReader.IsDBNull(2)) { gsd.acmm = myReader.GetInt32(2); gs.maxValues.acmm += gsd.acmm; }
                                    if (!myReader.IsDBNull(3)) { gsd.damm = myReader.GetInt32(3) * -1; gs.maxValues.damm -= gsd.damm; }
                                    if (!myReader.IsDBNull(4)) { gsd.eist = myReader.GetInt32(4); gs.maxValues.eist += gsd.eist; }
                                    if (!myReader.IsDBNull(5)) { gsd.fivd = myReader.GetInt32(5); gs.maxValues.fivd += gsd.fivd; }
                                    if (!myReader.IsDBNull(6)) { gsd.fiva = myReader.GetInt32(6); gs.maxValues.fiva += gsd.fiva; }
                                    if (!myReader.IsDBNull(7)) { gsd.acam = myReader.GetInt32(7); gs.maxValues.acam += gsd.acam; }
                                    if (!myReader.IsDBNull(8)) { gsd.daam = myReader.GetInt32(8) * -1; gs.maxValues.daam += gsd.daam; }
                                }
                                break;
                        }

                        gs.data[i++] = gsd;

                        // maxValue tracks the largest count among the six non-negated signals on
                        // any day; minValue below tracks the most negative of the two negated
                        // ones.
                        if (gsd.fist > gs.maxValue)
                        {
                            gs.maxValue = gsd.fist;
                        }
                        if (gsd.acmm > gs.maxValue)
                        {
                            gs.maxValue = gsd.acmm;
                        }
                        if (gsd.eist > gs.maxValue)
                        {
                            gs.maxValue = gsd.eist;
                        }
                        if (gsd.fivd > gs.maxValue)
                        {
                            gs.maxValue = gsd.fivd;
                        }
                        if (gsd.fiva > gs.maxValue)
                        {
                            gs.maxValue = gsd.fiva;
                        }
                        if (gsd.acam > gs.maxValue)
                        {
                            gs.maxValue = gsd.acam;
                        }


                        if (gsd.damm < gs.minValue)
                        {
                            gs.minValue = gsd.damm;
                        }
                        if (gsd.daam < gs.minValue)
                        {
                            gs.minValue = gsd.daam;
                        }
                    }

                    // Rounds up to a multiple of 5 strictly above: 12 becomes 15 and 15 becomes
                    // 20.
                    gs.maxValue = gs.maxValue + 5 - (gs.maxValue % 5);

                    // Rounds down to a multiple of 5 strictly below, because C# % keeps the sign
                    // of the dividend: -13 - 5 - (-3) = -15, -10 - 5 - 0 = -15, and 0 becomes -5.
                    gs.minValue = gs.minValue - 5 - (gs.minValue % 5);
                }
                else
                {
                    gs.data = null;
                }

                ResponseJSON(gs);
            }
            catch (Exception ex)
            {
                log.Error("GeneralSignals caused an exception:", ex);
            }
            finally
            {
                if (myReader != null && !myReader.IsClosed)
                {
                    myReader.Close();
                }
                if (myCon != null)
                {
                    myCon.Close();
                }
            }
        }

        private struct CustomeMetricsData
        {
            public string date;
            public int entry;
        }

        /// <summary>
        /// Reply of GeneralCustomeMetrics: one entry per day with the count for the requested entry
        /// name, y-axis bounds, localised month texts, and captions whose entry field echoes the
        /// requested name.
        /// </summary>
        private struct CustomeMetrics
        {
            public int maxValue;
            public int minValue;
            public string[] months;
            public CustomeMetricsData[] data;
            public CustomeMetricsTexts texts;
        }

        private struct CustomeMetricsTexts
        {
            public string title;
            public string entry;
        }

        /// <summary>
        /// Writes a per-day count series for one custom metric entry and fills skipped days with
        /// zero entries, as GeneralSignals does; the series is produced only when a specific
        /// project is selected.
        /// </summary>
        [WebMethod]
        public void GeneralCustomeMetrics(string durationType, string entry, string project, string module, string version, string language)
        {
            MySqlConnection myCon = null;
            MySqlDataReader myReader = null;
            try
            {
                // Module "null" becomes a wildcard only when all projects are selected; with a
                // specific project, the literal "null" reaches the LIKE filter.
                if ((project == "%")) { if (module == "null") { module = "%"; } }
                if (version == "null") { version = "%"; }
                log.Debug("GeneralCustomeMetrics called for: " + durationType + " - " + entry + " - " + project + " - " + module + " - " + version + " - " + language);

                myCon = new MySqlConnection(ASConfiguration.ConnectionString);

                DateTime start, end;
                CalcDuration(durationType, out start, out end);

                CustomeMetrics cm = new CustomeMetrics();
                cm.months = new string[]{ LanguageCollection.getTextForID(language, 3001),
                                          LanguageCollection.getTextForID(language, 3002),
                                          LanguageCollection.getTextForID(language, 3003),
                                          LanguageCollection.getTextForID(language, 3004),
                                          LanguageCollection.getTextForID(language, 3005),
                                          LanguageCollection.getTextForID(language, 3006),
                                          LanguageCollection.getTextForID(language, 3007),
                                          LanguageCollection.getTextForID(language, 3008),
                                          LanguageCollection.getTextForID(language, 3009),
                                          LanguageCollection.getTextForID(language, 3010),
                                          LanguageCollection.getTextForID(language, 3011),
                                          LanguageCollection.getTextForID(language, 3012) };
                cm.texts.title = LanguageCollection.getTextForID(language, 753);
                cm.texts.entry = entry;

                // The entry is checked inside the builder because it is spliced into the SQL; an
                // invalid name leaves the query text empty.
                string query = CreateHorizontalAnalyticsSignalTableQuery(new string[] { entry });

                MySqlCommand cmd = new MySqlCommand(query, myCon);
                cmd.Parameters.AddWithValue("@start", start);
                cmd.Parameters.AddWithValue("@end", end);
                cmd.Parameters.AddWithValue("@project", project);
                cmd.Parameters.AddWithValue("@module", module);
                cmd.Parameters.AddWithValue("@version", version);
                // The section pattern '%' matches any section, whereas GeneralSignals fixes it to
                // "signal".
                cmd.Parameters.AddWithValue("@section", "%");

                myCon.Open();
                myReader = cmd.ExecuteReader();
                // With project "%", no series is built even when rows exist, and data is null, the
                // same as for an empty result.
                if (myReader.HasRows & project != "%")
                {
                    // The size comes from the requested span via DayDifference plus one, so dated
                    // entries and fillers share one array whose unused tail stays default.
                    cm.data = new CustomeMetricsData[Convert.ToInt32(SelvaLix.Extensions.DateTimeExtension.DayDifference(start, end)) + 1];

                    int i = 0;

                    cm.maxValue = 0;
                    cm.minValue = 0;
                    DateTime tempDateTime = DateTime.MinValue;
                    while (myReader.Read())
                    {
                        CustomeMetricsData cmd2 = new CustomeMetricsData();

                        if (!myReader.IsDBNull(0))
                        {
                            if (tempDateTime == DateTime.MinValue) { tempDateTime = myReader.GetDateTime(0); }
                            while (tempDateTime.DayDifference(myReader.GetDateTime(0)) > 1)
                            {
                                tempDateTime = tempDateTime.AddDays(1);
                                CustomeMetricsData emptyData = new CustomeMetricsData();
                                emptyData.date = tempDateTime.ToString("MM/dd/yyyy").Replace(".", "/");
                                emptyData.entry = 0;

                                cm.data[i++] = emptyData;
                            }

                            cmd2.date = myReader.GetDateTime(0).ToString("MM/dd/yyyy").Replace(".", "/");
                            tempDateTime = myReader.GetDateTime(0);
                        }

                        if (!myReader.IsDBNull(1)) { cmd2.entry = myReader.GetInt32(1); }

                        cm.data[i++] = cmd2;

                        if (cmd2.entry > cm.maxValue) { cm.maxValue = cmd2.entry; }

                        // minValue is held at zero because this series has no negated values.
                        cm.minValue = 0;
                    }

                    // Gives the same headroom as GeneralSignals: rounds up to the next multiple of
                    // 5 strictly above the largest count.
                    cm.maxValue = cm.maxValue + 5 - (cm.maxValue % 5);
                }
                else
                {
                    cm.data = null;
                }

                ResponseJSON(cm);
            }
            catch (Exception ex)
            {
                log.Error("GeneralCustomeMetrics caused an exception:", ex);
            }
            finally
            {
                if (myReader != null && !myReader.IsClosed)
                {
                    myReader.Close();
                }
                if (myCon != null)
                {
                    myCon.Close();
                }
            }
        }

        /// <summary>
        /// Serializes o with JavaScriptSerializer and writes it as the whole response body; the
        /// void web methods deliver their result only through this call.
        /// </summary>
        private void ResponseJSON(Object o)
        {
            System.Web.Script.Serialization.JavaScriptSerializer jsonSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            // Clearing first drops anything already buffered, so the JSON is the only body
            // content.
            Context.Response.Clear();
            Context.Response.AddHeader("Content-type", "application/json");
            try
            {
                Context.Response.Write(jsonSerializer.Serialize(o));
            }
            catch (InvalidOperationException)
            {
                // Serialize throws InvalidOperationException when the output exceeds
                // MaxJsonLength, whose default is far below Int32.MaxValue; the retry lifts the
                // cap and serializes again.
                jsonSerializer.MaxJsonLength = System.Int32.MaxValue;
                Context.Response.Write(jsonSerializer.Serialize(o));
            }
            // CompleteRequest skips the remaining pipeline events, so nothing further is appended
            // after the JSON.
            this.Context.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Maps a duration keyword to a start and end time from the server's local clock; unknown
        /// or null keywords fall back to the last 30 days up to now.
        /// </summary>
        private void CalcDuration(string durationType, out DateTime start, out DateTime end)
        {
            switch (durationType)
            {
                case "lastmonth":
                    // The month start is found by going back Day - 1 days. On day 15 that is 14
                    // days back to the 1st, and one month back gives the previous month's 1st; end
                    // is one second before this month's 1st, the last second of the previous
                    // month.
                    start = DateTime.Now.Date.AddDays((DateTime.Now.Day - 1) * -1).AddMonths(-1);
                    end = DateTime.Now.Date.AddDays((DateTime.Now.Day - 1) * -1).AddSeconds(-1);
                    break;
                case "thisyear":
                    start = new DateTime(DateTime.Now.Year, 1, 1);
                    end = DateTime.Now;
                    break;
                case "lastyear":
                    start = new DateTime(DateTime.Now.Year - 1, 1, 1);
                    // End is the last second of the previous year, one second before the first of
                    // January of this year.
                    end = new DateTime(DateTime.Now.Year, 1, 1).AddSeconds(-1);
                    break;
                case "all":
                    // SqlDateTime.MinValue is the lower bound of the SQL datetime type, used as an
                    // open start for "all".
                    start = (DateTime)SqlDateTime.MinValue;
                    end = System.DateTime.Now;
                    break;
                case "today":
                    start = DateTime.Now.Date;
                    end = System.DateTime.Now;
                    break;
                case "yesterday":
                    // Covers the whole previous day, from midnight to one second before today's
                    // midnight.
                    start = DateTime.Now.Date.AddDays(-1);
                    end = DateTime.Now.Date.AddSeconds(-1);
                    break;
                case "thisweek":
                    // DayOfWeek counts from Sunday as 0, so the week starts on Sunday: on a
                    // Wednesday (3) start moves back 3 days, and on a Sunday it stays today.
                    start = DateTime.Now.Date.AddDays(((int)System.DateTime.Now.Date.DayOfWeek) * -1);
                    end = System.DateTime.Now;
                    break;
                case "last7days":
                    // Starts at midnight seven days ago, so today up to now plus the seven
                    // previous calendar days are covered.
                    start = DateTime.Now.Date.AddDays(-7);
                    end = DateTime.Now;
                    break;
                case "thismonth":
                    start = DateTime.Now.Date.AddDays((DateTime.Now.Day - 1) * -1);
                    end = System.DateTime.Now;
                    break;
                default:
                    start = DateTime.Now.Date.AddDays(-30);
                    end = System.DateTime.Now;
                    break;
            }
        }

        /// <summary>
        /// Accepts only non-empty names made of word characters and '$'; \z anchors at the very
        /// end, so a trailing newline, which $ would allow, is rejected. Both query builders and
        /// the default GeneralAnalytics case rely on this before splicing names into SQL.
        /// </summary>
        private static bool IsValidEntryName(string name)
        {
            return !string.IsNullOrEmpty(name) && Regex.IsMatch(name, @"^[\w$]+\z");
        }

        /// <summary>
        /// Builds a pivot query that returns one row per MDKey with one column per entry name, each
        /// holding the entry's value from the head with the highest id in that key's group; callers
        /// wrap it as a derived table named DATA and group on its columns.
        /// </summary>
        private string CreateHorizontalAnalyticsLPSYS0TableQuery(string[] entries = null)
        {
            StringBuilder result = new StringBuilder();

            try
            {
                // Without entries, eighteen default system entry names are pivoted.
                if (entries == null) { entries = new string[] { "winver", "winedition", "winmainver", "winminorver", "winbuild", "winproduct", "winverno", "winspno", "winsp", "memory", "iswin64", "iscpu64", "cpu", "cputype", "cpuvendor", "cpumanufact", "cpulogiccore", "cpuphyscore" }; }
                // Every name goes into the SQL both as a column alias and as a quoted literal, so
                // all names are checked before anything is appended.
                if (entries.Any(e => !IsValidEntryName(e))) { throw new ArgumentException("Invalid entry name."); }

                result.Append("SELECT ");
                bool first = true;
                foreach (string s in entries)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        result.Append(",");
                    }

                    // A correlated subquery per entry takes the value from the head whose id is
                    // MAX(H.idMDataHead) of the outer MDKey group. It picks the typed column by
                    // S.DType (3 date as year-month-day text, 2 dValue, 1 iValue, otherwise
                    // sValue) and applies the project, module, section, version and date filters
                    // through parameters; an empty ModuleID also passes the module filter.
                    result.Append(
                        string.Format(@"
(SELECT DISTINCT
 CASE
	 WHEN S.DType=3 THEN DATE_FORMAT(D.dtValue, '%Y-%m-%d')
	 WHEN S.DType=2 THEN D.dValue
	 WHEN S.DType=1 THEN D.iValue
	 ELSE D.sValue
 END 
FROM tblMData D 
INNER JOIN tblMDataSection S ON S.idMDataSection=D.idxMDataSection 
INNER JOIN tblMDataHead H2 ON H2.idMDataHead = D.idxMDataHead 
LEFT JOIN tblWASActivation A ON A.idWASActivation = H2.idxWASActivation  
LEFT JOIN tblWASRequestActivationLink L ON L.idxWASActivation = A.idWASActivation  
LEFT JOIN tblWASRequest R ON R.idWASRequest = L.idxWASRequest   
WHERE D.idxMDataHead = MAX(H.idMDataHead) AND S.MDEntry = '{0}'  
AND S.Projectname like @project  
AND (ifnull(S.ModuleID, @module) like @module OR S.ModuleID = '')  
AND S.MDSection like @section 
AND ifnull(R.AppVersion,'') like @version  
AND D.Occurred >= @start AND D.Occurred <= @end   
GROUP BY   
CASE WHEN S.DType=3 THEN DATE_FORMAT(D.dtValue, '%Y-%m-%d')  
WHEN S.DType=2 THEN D.dValue 
WHEN S.DType=1 THEN D.iValue 
		 ELSE D.sValue  
END, H2.idMDataHead
) AS {0}", s));
                }

                // The outer source is every head that has data for at least one of the entries,
                // grouped by MDKey so each key yields one row.
                result.Append(" FROM tblMDataHead H WHERE H.idMDataHead in ( SELECT idMdataHEad FROM tblMDataHead H2 INNER JOIN tblMData D2 ON H2.idMDataHead=D2.idxMDataHead INNER JOIN tblMDataSection S2 ON S2.idMDataSection=D2.idxMDataSection AND S2.MDEntry IN ('" + string.Join("', '", entries) + "')) GROUP BY H.MDKey");
            }
            catch (Exception ex)
            {
                // Errors, including invalid names, are only logged; the text built so far is
                // returned, which is empty when validation failed.
                log.Error("CreateHorizontalAnalyticsTableQuery caused an exception:", ex);
            }

            // Newlines and tabs from the verbatim template are removed so the query is one line;
            // the spaces at the start of template lines keep tokens apart.
            return result.ToString().Replace(Environment.NewLine, string.Empty).Replace("\t", string.Empty);
        }

        private string CreateHorizontalAnalyticsSignalTableQuery(string[] entries = null)
        {
            StringBuilder result = new StringBuilder();

            try
            {
                // Without entries, three default signal names are used.
                if (entries == null) { entries = new string[] { "fist", "acmm", "damm" }; }
                // Same check as in the system query builder; a failure lands in the catch and
                // yields an empty query string.
                if (entries.Any(e => !IsValidEntryName(e))) { throw new ArgumentException("Invalid entry name."); }

                // Wrapping in a derived table lets the outer WHERE filter on the computed count
                // aliases, which MySQL does not allow in the inner SELECT's own WHERE.
                result.Append("SELECT * FROM (");

                result.Append("SELECT DISTINCT Date(D2.Occurred) AS date, ");
                bool first = true;
                foreach (string s in entries)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        result.Append(",");
                    }

                    // For fist, fiva and fivd, only each MDKey's latest occurrence counts, so a
                    // key is counted once, on the day of its last event; the other entries count
                    // every occurrence on the day.
                    if (s == "fist" || s == "fiva" || s == "fivd")
                    {
                        result.Append("IFNULL((SELECT COUNT(*) FROM ( SELECT Max(D.Occurred) AS Occ FROM tblMData D " +
                                    " INNER JOIN tblMDataSection S ON S.idMDataSection=D.idxMDataSection " +
                                    " INNER JOIN tblMDataHead H ON H.idMDataHead=D.idxMDataHead " +
                                    " WHERE S.MDEntry = '" + s + "' AND S.Projectname like @project AND (ifnull(S.ModuleID, @module) like @module OR S.ModuleID = '') " +
                                    "AND S.MDSection like @section " +
                                " GROUP BY H.MDKey ) AS Data WHERE Date(Occ) = Date(D2.Occurred) GROUP "+
                                " BY Date(Occ)), 0) AS " + s);
                    }
                    else
                    {
                        result.Append("IFNULL((SELECT COUNT(*) FROM ( SELECT D.Occurred AS Occ FROM tblMData D " +
                                    " INNER JOIN tblMDataSection S ON S.idMDataSection=D.idxMDataSection " +
                                    " INNER JOIN tblMDataHead H ON H.idMDataHead=D.idxMDataHead " +
                                    " WHERE S.MDEntry = '" + s + "' AND S.Projectname like @project AND (ifnull(S.ModuleID, @module) like @module OR S.ModuleID = '') " +
                                   "AND S.MDSection like @section " +
                                ") AS Data WHERE Date(Occ) = Date(D2.Occurred) GROUP BY Date(Occ)), 0) AS " + s);
                    }
                }

                // Candidate days come from rows of these entries inside the requested period; the
                // DISTINCT above reduces them to one row per date.
                result.Append(" FROM tblMData D2 INNER JOIN tblMDataSection S2 ON D2.idxMDataSection=S2.idMDataSection AND S2.MDEntry IN ('" + string.Join("', '", entries) + "') AND D2.Occurred >= @start AND D2.Occurred <= @end");

                result.Append(") AS Data");
                // A day survives if at least one entry count on it is positive.
                result.Append(" WHERE ");
                first = true;
                foreach (string s in entries)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        result.Append(" OR ");
                    }

                    result.Append(s + " > 0");
                }

                // The ascending date order is what the gap filling in GeneralSignals and
                // GeneralCustomeMetrics relies on.
                result.Append(" ORDER BY Date(date) ASC");
            }
            catch (Exception ex)
            {
                log.Error("CreateHorizontalAnalyticsTableQuery caused an exception:", ex);
            }

            return result.ToString().Replace(Environment.NewLine, string.Empty).Replace("\t", string.Empty);
        }
    }
}
