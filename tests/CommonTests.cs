/*
 * Exercises the mobile site's shared handler, the account check and the upgrade handler over HTTP.
 * Each test seeds rows into the erp or eai database with Site.Sql, or files into the web folder,
 * then calls a handler through a Site session and checks the text or JSON it answers. Signed-in
 * sessions come from Site.SignedIn, and Site.Unique keeps each test's rows apart from those of
 * other tests.
 */
using System;
using System.IO;
using System.Text.Json;
using Xunit;

namespace Web.Tests
{
    public class CommonTests
    {
        [Fact]
        public void GetDateTimeAddsDaysMonthsOrYears()
        {
            Site site = Site.SignedIn(out _);
            // Each call sends AddType and AddNum with a fixed format, and the answer is compared
            // with the same shift applied here to the current time; AddType x with an empty AddNum
            // has no shift and answers today.
            string Date(string type, string num) => site.Text("/M/ashx/Common.ashx", ("FunType", "GetDateTime"), ("AddType", type), ("AddNum", num), ("Format", "yyyy/MM/dd"));

            Assert.Equal(DateTime.Now.AddDays(-2).ToString("yyyy/MM/dd"), Date("d", "-2"));
            Assert.Equal(DateTime.Now.AddMonths(1).ToString("yyyy/MM/dd"), Date("m", "1"));
            Assert.Equal(DateTime.Now.AddYears(1).ToString("yyyy/MM/dd"), Date("y", "1"));
            Assert.Equal(DateTime.Now.ToString("yyyy/MM/dd"), Date("x", ""));
        }

        [Fact]
        public void GetprintListsTheUsersPrintersDefaultFirst()
        {
            Site site = Site.SignedIn(out string account);
            // P1 goes in first but only P2 is the default, so P2 at the head of the list shows
            // that the default sorts first rather than insertion order.
            Site.Sql("erp", "INSERT INTO naj_bas_action_print (user_id, print_id, print_def, print_desc) VALUES (@u, 'P1', 'N', 'second'), (@u, 'P2', 'Y', 'default')", ("u", account));

            var printers = JsonDocument.Parse(site.Text("/M/ashx/Common.ashx", ("FunType", "Getprint"))).RootElement;

            Assert.Equal(2, printers.GetArrayLength());
            Assert.Equal("P2", printers[0].GetProperty("print_id").GetString());
        }

        [Fact]
        public void TheAdminAccountsPrintersAreThoseOfPcadmin()
        {
            // Any earlier admin account and the printers of both admin and pcadmin are removed
            // first, so Assert.Single sees only the two rows seeded here, and admin's own AD row
            // must be left out.
            Site.Sql("eai", "DELETE FROM sysUser WHERE Acunt = 'admin'");
            Site.AddUser("admin", "pw");
            Site.Sql("erp", "DELETE FROM naj_bas_action_print WHERE user_id IN ('pcadmin', 'admin')");
            Site.Sql("erp", "INSERT INTO naj_bas_action_print (user_id, print_id, print_def, print_desc) VALUES ('pcadmin', 'PC', 'Y', 'pcadmin'), ('admin', 'AD', 'Y', 'admin')");
            Site site = new Site();
            site.Get("/M/MLogin.aspx?Account=admin&Password=pw");

            var printers = JsonDocument.Parse(site.Text("/M/ashx/Common.ashx", ("FunType", "Getprint"))).RootElement;

            Assert.Equal("PC", Assert.Single(printers.EnumerateArray()).GetProperty("print_id").GetString());
        }

        [Fact]
        public void CheckAccountAnswersTheMenuForAValidAccountOnly()
        {
            string account = Site.Unique("u"), menu = Site.Unique("F");
            Site.AddUser(account, "secret");
            Site.Sql("eai", "INSERT INTO MenuM (Function_ID, Parent_ID, Name, Pic_Path, Seq, Path) VALUES (@f, NULL, @f, NULL, 1, '#')", ("f", menu));
            Site site = new Site();

            var ok = JsonDocument.Parse(site.Text("/eAIServer/ashx/CheckAccount.ashx", ("Account", account), ("Password", "secret"))).RootElement;
            var refused = JsonDocument.Parse(site.Text("/eAIServer/ashx/CheckAccount.ashx", ("Account", account), ("Password", "wrong"))).RootElement;

            Assert.True(ok.GetProperty("Auth").GetBoolean());
            Assert.Contains("\"Name\":\"" + menu + "\"", ok.GetProperty("Menu").GetString());
            Assert.False(refused.GetProperty("Auth").GetBoolean());
            Assert.Equal("Hello World", site.Text("/eAIServer/ashx/Hello.ashx"));
        }

        [Fact]
        public void UpgradeAnswersTheNewestApk()
        {
            // WEB_ROOT, when set, names the site folder; otherwise the folder is found four levels
            // above the test output.
            string folder = Path.Combine(Environment.GetEnvironmentVariable("WEB_ROOT") ?? Path.Combine(AppContext.BaseDirectory, "../../../../web"), "M/App/upgrade");
            foreach (string apk in new[] { "eAI-Mobile_1.2.0.apk", "eAI-Mobile_1.10.0.apk" })
                File.WriteAllText(Path.Combine(folder, apk), "");

            var version = JsonDocument.Parse(new Site().Text("/M/App/ashx/Upgrade.ashx")).RootElement;

            // 1.10.0 beats 1.2.0 only when the parts are compared as numbers, 10 against 2;
            // compared as text, 1.2.0 would win because '2' sorts after '1'.
            Assert.Equal("1.10.0", version.GetProperty("VerName").GetString());
            Assert.Equal("eAI-Mobile_1.10.0.apk", version.GetProperty("ApkName").GetString());

            // a version with more parts than another that it starts with is the newer
            string longer = Path.Combine(folder, "eAI-Mobile_1.10.0.1.apk");
            File.WriteAllText(longer, "");
            try
            {
                Assert.Equal("1.10.0.1", JsonDocument.Parse(new Site().Text("/M/App/ashx/Upgrade.ashx")).RootElement.GetProperty("VerName").GetString());
            }
            finally
            {
                // The longer file is deleted even when the check fails, so 1.10.0 stays the newest
                // for the first assertions of a later run.
                File.Delete(longer);
            }
        }
    }
}
