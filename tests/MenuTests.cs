/*
 * Tests the menu handler at /M/ashx/Function.ashx against rows each test inserts itself. A test
 * adds groups, menu items and permission rows through Site.Sql, signs a user in, asks the handler
 * for a menu with a FunType, and looks for the expected links in the markup it returns. Menu
 * unwraps that markup from the JSON string the handler sends. The first test ends by asking
 * without a session and expects a redirect.
 */
using System.Net;
using System.Net.Http;
using System.Text.Json;
using Xunit;

namespace Web.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// The handler's body is a single JSON string literal that holds markup, so it is
        /// deserialized to a string; an empty body is returned as "" because deserializing empty
        /// text would throw.
        /// </summary>
        private static string Menu(Site site, string funType, string id = "")
        {
            string json = site.Text("/M/ashx/Function.ashx", ("FunType", funType), ("ID", id));
            return json == "" ? "" : JsonSerializer.Deserialize<string>(json);
        }

        [Fact]
        public void MenusComeFromTheUsersOwnAndHisGroupsPermissions()
        {
            string top = Site.Unique("g"), below = Site.Unique("g"), other = Site.Unique("g");
            // The second column is the parent group: below names top as its parent, and other has
            // no parent.
            Site.Sql("eai", "INSERT INTO sysGroup VALUES (@t, NULL, 't'), (@b, @t, 'b'), (@o, NULL, 'o')", ("t", top), ("b", below), ("o", other));
            string parent = Site.Unique("F"), page = Site.Unique("F"), own = Site.Unique("F"), hidden = Site.Unique("F");
            // parent and hidden link to '#', page sits under parent, and own links straight to a
            // page. The assertions below expect a '#' item to open a SubMenu call and a real path
            // to become a gotoUrl call.
            Site.Sql("eai", @"INSERT INTO MenuM VALUES (@p, NULL, @p, '/Image/error.png', 1, '#'), (@c, @p, @c, NULL, 1, '/M/Mdefault.aspx'),
                                                      (@own, NULL, @own, NULL, 2, '/M/Pur/None.aspx'), (@h, NULL, @h, NULL, 3, '#')",
                ("p", parent), ("c", page), ("own", own), ("h", hidden));
            Site site = Site.SignedIn(out string account, top);
            // the groups below the user's group reach him; another group's do not
            Site.Sql("eai", "INSERT INTO PermissionM VALUES (@b, @p), (@b, @c), (@u, @own), (@o, @h)",
                ("b", below), ("p", parent), ("c", page), ("u", account), ("own", own), ("o", other), ("h", hidden));

            string main = Menu(site, "MainMenu");
            Assert.Contains("javascript: SubMenu(\"" + parent + "\");", main);
            Assert.Contains("javascript: gotoUrl(\"/M/Pur/None.aspx\");", main);
            Assert.DoesNotContain(hidden, main);

            // Unlike the main menu, the sub menu quotes its gotoUrl argument with single quotes.
            string sub = Menu(site, "SubMenu", parent);
            Assert.Contains("gotoUrl('/M/Mdefault.aspx');", sub);
            Assert.Contains(page, sub);

            string panel = Menu(site, "GetPanelMenu");
            Assert.Contains(parent, panel);
            Assert.Contains("gotoUrl(\"/M/Mdefault.aspx\");", panel);
            Assert.DoesNotContain(hidden, panel);

            // without a session the menus send the visitor to the sign-in's landing page
            HttpResponseMessage signedOut = new Site().Post("/M/ashx/Function.ashx", ("FunType", "MainMenu"));
            // HttpStatusCode.Redirect and HttpStatusCode.Found are the same 302 value.
            Assert.Equal(HttpStatusCode.Redirect, signedOut.StatusCode);
            Assert.EndsWith("/M/index.html", signedOut.Headers.Location.ToString());
        }

        [Fact]
        public void AMenuPageThatIsNotThereLinksNowhere()
        {
            string item = Site.Unique("F"), parent = Site.Unique("F");
            Site.Sql("eai", "INSERT INTO MenuM VALUES (@p, NULL, @p, NULL, 1, '#'), (@i, @p, @i, NULL, 1, '/M/Pur/Missing.aspx')", ("p", parent), ("i", item));
            Site site = Site.SignedIn(out string account);
            Site.Sql("eai", "INSERT INTO PermissionM VALUES (@u, @p), (@u, @i)", ("u", account), ("p", parent), ("i", item));

            // The stored path names a page the site does not serve, so the sub menu writes '#' in
            // place of that path.
            Assert.Contains("gotoUrl('#');", Menu(site, "SubMenu", parent));
        }
    }
}
