/*
 * Checks ERP posting of receipt slips. Each test puts unposted slips into pur_rec_mst or sub_recm
 * in the eai database and job log lines into sys_job_log in the erp database. It then calls the
 * shared handler's CallERP, CallERPPrint or batchpostingProcess, or the batch page handler's
 * GetOrderList. A posted slip is recognised through Posted, which shows its posted flag and the
 * ERP number written back, and the answers carry the job log lines of the user and window back as
 * text.
 */
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace Web.Tests
{
    /// <summary> ERP posting through the ERP's SOAP service (its stand-in stubs/ERP.asmx) and the batch posting pages </summary>
    public class ErpPostingTests
    {
        private const string Common = "/M/ashx/Common.ashx", Handler = "/M/Pur/ashx/Batchpostingprocess.ashx";

        /// <summary>
        /// keyin serves as both the key-in date and the modify date, and a null posted leaves the
        /// slip unposted; the table name is joined into the SQL, so only fixed names are passed.
        /// </summary>
        private static void AddDocument(string table, string no, string kind, string modifier, string keyin, string posted = null)
        {
            Site.Sql("eai", "INSERT INTO " + table + @" (rec_nbr, kind, posted_flag, keyin_date, vendor_id, vendor_name, modifier, modify_date)
                             VALUES (@n, @k, @p, @d::timestamp, 'V1', 'Vendor', @m, @d::timestamp)",
                ("n", no), ("k", kind), ("p", posted), ("d", keyin), ("m", modifier));
        }

        private static void AddJobLog(string user, string window, string text, int daysAgo = 0)
        {
            // daysAgo is taken off the current time, so 1 puts the line on the day before, outside
            // today's log.
            Site.Sql("erp", "INSERT INTO sys_job_log (user_id, win_name, proc_date, description) VALUES (@u, @w, now() - make_interval(days => @d), @t)",
                ("u", user), ("w", window), ("d", daysAgo), ("t", text));
        }

        private static string Posted(string table, string no)
        {
            // NULLs become empty text, so an untouched slip reads /.
            return (string)Site.Scalar("eai", "SELECT coalesce(posted_flag, '') || '/' || coalesce(erp_rec_nbr, '') FROM " + table + " WHERE rec_nbr = @n", ("n", no));
        }

        [Fact]
        public void CallERPPostsTheDocumentAndAnswersTodaysJobLogOfTheUsersWindow()
        {
            Site site = Site.SignedIn(out string account);
            string no = Site.Unique("R");
            AddDocument("pur_rec_mst", no, "RV11", account, "2024-05-02");
            AddJobLog(account, "w_najpur_p_0431", "line one");
            AddJobLog(account, "w_najpur_p_0431", "line two");
            // The line from the day before and the one of window 0433 must both stay out of the
            // message, which ends each kept line with a newline.
            AddJobLog(account, "w_najpur_p_0431", "yesterday", 1);
            AddJobLog(account, "w_najpur_p_0433", "other window");

            var answer = JsonDocument.Parse(site.Text(Common, ("FunType", "CallERP"), ("OrderType", "RV11"), ("OrderNo", no))).RootElement[0];

            Assert.Equal("True", answer.GetProperty("Result").GetString());
            Assert.Equal("line one\nline two\n", answer.GetProperty("Message").GetString());
            // The ERP answers its own number as E followed by the slip number, which is also
            // written back as erp_rec_nbr with flag P.
            Assert.Equal("E" + no, answer.GetProperty("ERP").GetString());
            Assert.Equal("P/E" + no, Posted("pur_rec_mst", no));
        }

        [Fact]
        public void CallERPPrintAnswersOKForAKnownDocument()
        {
            Site site = Site.SignedIn(out string account);
            string no = Site.Unique("S");
            AddDocument("sub_recm", no, "SV11", account, "2024-05-02");

            Assert.Equal("OK", site.Text(Common, ("FunType", "CallERPPrint"), ("PrintNo", "P1"), ("OrderType", "SV11"), ("orderNo", no)));
        }

        [Fact]
        public async Task TheStandInsErrorTextReachesTheCallerAsA500()
        {
            Site site = Site.SignedIn(out _);
            string no = Site.Unique("X");

            // Both calls name a slip that was never added, so the ERP's error must come back as a
            // 500 whose body carries its text.
            foreach (var response in new[] {
                site.Post(Common, ("FunType", "CallERP"), ("OrderType", "RV11"), ("OrderNo", no)),
                site.Post(Common, ("FunType", "CallERPPrint"), ("PrintNo", "P1"), ("OrderType", "RV11"), ("orderNo", no)) })
            {
                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                Assert.Contains("ERP: no document RV11 " + no, await response.Content.ReadAsStringAsync());
            }
        }

        [Fact]
        public void BatchPostingPostsEveryUnpostedDocumentInTheRangeAndAnswersTheJobLog()
        {
            Site site = Site.SignedIn(out string account);
            string p = Site.Unique("B");
            // The range is the first to the fifth of the month and numbers 1 to 4. Slips 1 and 2
            // lie inside it, 2 with flag N still counting as unposted, while 3 is keyed in before
            // the start and 5 is past the last number.
            AddDocument("pur_rec_mst", p + "1", "RV11", account, "2024-03-01");
            AddDocument("pur_rec_mst", p + "2", "RV14", account, "2024-03-05", "N");
            AddDocument("pur_rec_mst", p + "3", "RV11", account, "2024-02-28");
            AddDocument("pur_rec_mst", p + "5", "RV11", account, "2024-03-02");
            AddJobLog(account, "w_najpur_p_0431", "rv11 posted");
            // ALL-Pur covers both RV11 and RV14, whose logs come from windows 0431 and 0435.
            AddJobLog(account, "w_najpur_p_0435", "rv14 posted");

            string answer = site.Text(Common, ("FunType", "batchpostingProcess"), ("kind", "ALL-Pur"), ("SDate", "2024/03/01"),
                ("EDate", "2024/03/05"), ("OrderSNo", p + "1"), ("OrderENo", p + "4"));

            Assert.Contains("rv11 posted\n", answer);
            Assert.Contains("rv14 posted\n", answer);
            Assert.Equal("P/E" + p + "1", Posted("pur_rec_mst", p + "1"));
            Assert.Equal("P/E" + p + "2", Posted("pur_rec_mst", p + "2"));
            Assert.Equal("/", Posted("pur_rec_mst", p + "3"));
            Assert.Equal("/", Posted("pur_rec_mst", p + "5"));
        }

        [Fact]
        public void TheAdminAccountIsPostedAsPcadmin()
        {
            Site site = Site.SignedIn(out _);
            string no = Site.Unique("A");
            AddDocument("sub_recm", no, "SV14", "admin", "2024-04-01");
            string mine = Site.Unique("pcadmin log "), other = Site.Unique("admin log ");
            AddJobLog("pcadmin", "w_najsub_p_0435", mine);
            // The slip's modifier is admin, and only pcadmin's log under the same window may reach
            // the answer.
            AddJobLog("admin", "w_najsub_p_0435", other);

            string answer = site.Text(Common, ("FunType", "batchpostingProcess"), ("kind", "SV14"), ("SDate", "2024/04/01"),
                ("EDate", "2024/04/01"), ("OrderSNo", no), ("OrderENo", no));

            Assert.Contains(mine, answer);
            Assert.DoesNotContain(other, answer);
            Assert.Equal("P/E" + no, Posted("sub_recm", no));
        }

        [Fact]
        public void GetOrderListListsTheUnpostedDocumentsOfKindDateAndNumberRangeAndDropsAPostedOne()
        {
            Site site = Site.SignedIn(out string account);
            string p = Site.Unique("L");
            AddDocument("sub_recm", p + "1", "SV11", account, "2024-06-10");
            AddDocument("sub_recm", p + "2", "SV11", account, "2024-06-11");
            AddDocument("sub_recm", p + "3", "SV14", account, "2024-06-10");
            AddDocument("sub_recm", p + "4", "SV11", account, "2024-06-10", "P");
            AddDocument("sub_recm", p + "5", "SV11", account, "2024-06-12");
            // The list asks for SV11 from the tenth to the eleventh and numbers 1 to 6. Slip 3 is
            // SV14, 4 is posted, 5 is keyed in on the twelfth and 7 is past 6, so only 1 and 2 are
            // listed.
            AddDocument("sub_recm", p + "7", "SV11", account, "2024-06-10");
            string List() => site.Text(Handler, ("FunType", "GetOrderList"), ("kind", "SV11"), ("SDate", "2024/06/10"),
                ("EDate", "2024/06/11"), ("OrderSNo", p + "1"), ("OrderENo", p + "6"), ("TextBox", "txtNo"));

            string list = List();

            Assert.Contains("<a onclick=\"$(document.getElementById('txtNo')).val('" + p + "1');\"", list);
            Assert.Contains("<td style='width:30%'>" + p + "2</td><td style='width:30%'>" + account + "</td><td style='width:40%'>2024-06-11</td>", list);
            foreach (string absent in new[] { "3", "4", "5", "7" })
                Assert.DoesNotContain(p + absent, list);

            // Posting slip 1 gives it flag P, so the same list no longer shows it.
            site.Text(Common, ("FunType", "CallERP"), ("OrderType", "SV11"), ("OrderNo", p + "1"));
            Assert.DoesNotContain(p + "1", List());
        }

        [Theory]
        [InlineData("/M/Pur/Batchpostingprocess.aspx")]
        [InlineData("/M/Pur/BatchpostingprocessSub.aspx")]
        public void TheBatchPostingPagesShowTheUsersNameAndSendAVisitorToTheSignIn(string page)
        {
            Site site = Site.SignedIn(out string account);

            Assert.Contains("<span id=\"ctl00_MainContent_lbluser\">Name " + account + "</span>", site.Text(page));
            // A fresh Site without a session is sent to the sign-in page.
            Assert.Equal("/M/index.html", new Site().Get(page).Headers.Location.OriginalString);
        }
    }
}
