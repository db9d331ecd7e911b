/*
 * Checks sign-in and session handling of the mobile site through Site clients. It covers the
 * MLogin query-string sign-in, refusal of wrong or disabled accounts, the locked form when
 * unlicensed, the master page's redirect and header, logout through Common.ashx, and recovery of a
 * lapsed session. Accounts come from Site.AddUser or Site.SignedIn, and a new Site starts without
 * a session.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Web.Tests
{
    public class SignInTests
    {
        [Fact]
        public void AppSignInSetsTheSessionAndOpensTheLandingPage()
        {
            string account = Site.Unique("u");
            Site.AddUser(account, "secret");
            Site site = new Site();

            // Credentials travel in the query string. Success answers 302 to the landing page and
            // leaves a session that greets the account.
            var response = site.Get("/M/MLogin.aspx?Account=" + account + "&Password=secret");

            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            Assert.Equal("/M/defaultPage.aspx", response.Headers.Location.OriginalString);
            Assert.Contains("Name " + account, site.Text("/M/Mdefault.aspx"));
        }

        /// <summary>
        /// Three refused cases: an existing account with a wrong password, an account never added
        /// (null) tried with "secret", and the right password for an account added with onWork
        /// false.
        /// </summary>
        [Theory]
        [InlineData("wrong")]
        [InlineData(null)]
        [InlineData("secret", false)]
        public void WrongPasswordUnknownOrDisabledAccountSignsNobodyIn(string password, bool onWork = true)
        {
            string account = Site.Unique("u");
            if (password != null)
                Site.AddUser(account, "secret", onWork: onWork);
            Site site = new Site();

            var response = site.Get("/M/MLogin.aspx?Account=" + account + "&Password=" + (password ?? "secret"));

            // A refusal redisplays the form with 200 instead of redirecting and leaves no session,
            // so the master page still sends the client to the index.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("/M/index.html", site.Get("/M/Mdefault.aspx").Headers.Location.OriginalString);
        }

        [Fact]
        public void WithoutALicenceTheFormIsLocked()
        {
            // A visitor's sign-in page, expected in the unlicensed state: the message shows in
            // lblMsg and the account, password and button inputs are disabled.
            string page = new Site().Text("/M/MLogin.aspx");

            Assert.Matches("<span id=\"lblMsg\"[^>]*>系統尚未授權，請聯絡系統廠商</span>", page);
            foreach (string control in new[] { "txtAccount", "txtPwd", "btnLogin" })
                Assert.Matches("<input[^>]*name=\"" + control + "\"[^>]*disabled=\"disabled\"", page);
        }

        [Fact]
        public void TheMasterSendsAVisitorWithoutASessionToTheIndexAndShowsHeadAndUserToASignedInOne()
        {
            Assert.Equal("/M/index.html", new Site().Get("/M/Mdefault.aspx").Headers.Location.OriginalString);

            Site site = Site.SignedIn(out string account);
            // The header text comes from the Head row of sysConfig.
            string head = (string)Site.Scalar("eai", "SELECT Value FROM sysConfig WHERE Name = 'Head'");
            string page = site.Text("/M/Mdefault.aspx");

            Assert.Contains("<span id=\"ctl00_Panelhead\">" + head + "</span>", page);
            Assert.Contains("<span id=\"ctl00_lbluser\">Name " + account + "</span>", page);
        }

        [Fact]
        public void LogoutEndsTheSession()
        {
            Site site = Site.SignedIn(out _);

            Assert.Equal("True", site.Text("/M/ashx/Common.ashx", ("FunType", "Logout")));
            // After logout, the GetDateTime answer no longer holds today's date, and the master
            // page redirects again.
            Assert.DoesNotContain(System.DateTime.Now.ToString("yyyyMMdd"), site.Text("/M/ashx/Common.ashx", ("FunType", "GetDateTime"), ("AddType", "d"), ("Format", "yyyyMMdd")));
            Assert.Equal(HttpStatusCode.Found, site.Get("/M/Mdefault.aspx").StatusCode);
        }

        [Fact]
        public void ALapsedSessionIsRestoredFromTheSignInCookie()
        {
            Site site = Site.SignedIn(out string account);
            // Only the ASP.NET session cookie is expired. The other cookies stay in the jar, and
            // the greeting must still come back through them.
            foreach (Cookie cookie in site.Cookies.GetCookies(new System.Uri(Site.Url)))
                if (cookie.Name == "ASP.NET_SessionId")
                    cookie.Expired = true;

            Assert.Contains("Name " + account, site.Text("/M/Mdefault.aspx"));
        }
    }
}
