/*
 * Exercises the stock query page and its handler end to end. Each test signs in a fresh user and
 * seeds ERP rows under a unique prefix, so runs don't see each other's items or stockrooms. It
 * then calls one FunType of the handler and checks the HTML, script or JSON that comes back. HTML
 * answers are read through Cells, which returns the first capture group of every regex match in
 * document order. The tests cover item paging and lookup, one item's balance sums, stockroom
 * picking, and stockroom, bin and lot balances, including how seeded text is encoded.
 */
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Web.Tests
{
    public class StockQueryTests
    {
        /// <summary>
        /// All FunType calls go to this one handler path.
        /// </summary>
        const string Handler = "/M/Pur/ashx/StockQuery.ashx";

        static string[] Cells(string html, string pattern)
        {
            // Matches come back in document order, and only capture group 1 of each is kept, so
            // every pattern passed here must have one group.
            return Regex.Matches(html, pattern).Select(m => m.Groups[1].Value).ToArray();
        }

        [Fact]
        public void ThePageShowsTheUsersNameAndSendsAVisitorWithoutSessionToSignIn()
        {
            Site site = Site.SignedIn(out string account);

            // The name comes from AddUser's 'Name ' || account.
            Assert.Contains("Name " + account, site.Text("/M/Pur/StockQuery.aspx"));

            // A new Site carries no session cookie, and with redirects off the 302 itself is
            // observed.
            var visitor = new Site().Get("/M/Pur/StockQuery.aspx");
            Assert.Equal(HttpStatusCode.Found, visitor.StatusCode);
            Assert.EndsWith("/M/index.html", visitor.Headers.Location.ToString());
        }

        [Fact]
        public void GetitemnoPagesThroughActiveItemsInItemOrder()
        {
            Site site = Site.SignedIn(out _);
            string p = Site.Unique("Q").ToUpper();
            // B has status 'I', so the active rows in item order are A, C, D, E.
            Site.Sql("erp", @"INSERT INTO bas_item_master (item_no, item_name, item_unit, item_status) VALUES
                (@p || 'C', 'c', 'PCS', 'A'), (@p || 'A', 'a', 'KG', 'A'), (@p || 'B', 'b', 'EA', 'I'), (@p || 'E', 'e', 'EA', 'A'), (@p || 'D', 'd', 'EA', 'A')", ("p", p));
            // Reads the 30%-wide cells, which hold the item numbers and, on the first page, the
            // header.
            string[] Page(string start, string end) => Cells(site.Text(Handler, ("FunType", "Getitemno"), ("item_no", p.ToLower()), ("StartRow", start), ("EndRow", end)), "width:30%'>([^<]*)<");

            // Rows 1 to 2 give A and C, since inactive B is skipped; the header cell appears only
            // on this first page.
            Assert.Equal(new[] { "料品代號", p + "A", p + "C" }, Page("1", "2"));
            Assert.Equal(new[] { p + "D", p + "E" }, Page("3", "4"));
            // Past the last active row the page holds no cells at all.
            Assert.Empty(Page("5", "6"));
        }

        [Fact]
        public void GetitemnoEncodesTheItemsNumberNameAndUnit()
        {
            Site site = Site.SignedIn(out _);
            string p = Site.Unique("Q").ToUpper();
            // In SQL '''<B>' is a quote followed by <B>, so the item number is p + "'<B>" and the
            // unit is "P<S".
            Site.Sql("erp", "INSERT INTO bas_item_master (item_no, item_name, item_unit, item_status) VALUES (@p || '''<B>', 'Nut <b>', 'P<S', 'A')", ("p", p));

            string html = site.Text(Handler, ("FunType", "Getitemno"), ("item_no", p), ("StartRow", "1"), ("EndRow", "1"));

            Assert.Contains("$('#txtitem_no').val('" + p + "\\u0027\\u003cB\\u003e')", html);
            // In the table cells the same text is HTML-encoded instead: &#39; for the quote, &lt;
            // and &gt; for the brackets.
            Assert.Contains("<td style='width:30%'>" + p + "&#39;&lt;B&gt;</td><td style='width:60%'>Nut &lt;b&gt;</td><td style='width:10%'>P&lt;S</td>", html);
        }

        [Fact]
        public void GetOneItemNoAnswersTheBalanceWithOnOrderAndUsableSums()
        {
            Site site = Site.SignedIn(out _);
            string item = Site.Unique("Q").ToUpper();
            Site.Sql("erp", "INSERT INTO bas_item_master (item_no, item_name, item_unit, item_status, safety_qty) VALUES (@i, 'Bolt', 'PCS', 'A', 1234.5)", ("i", item));
            Site.Sql("erp", "INSERT INTO inv_item_balance (item_no, oh_qty, aux_qty, onmom_qty, onpur_qty, onsub_qty, iqc_qty, allocated_qty, reserved_qty) VALUES (@i, 50, 1, 10, 15, 5, 2, 20, 3)", ("i", item));

            // The answer must be a JSON array with exactly one row.
            var row = Assert.Single(JsonDocument.Parse(site.Text(Handler, ("FunType", "getOneItem_No"), ("item_no", item))).RootElement.EnumerateArray());

            Assert.Equal("Bolt", row.GetProperty("item_name").GetString());
            // 1234.5 is returned as text with a thousands separator.
            Assert.Equal("1,234.5", row.GetProperty("safety_qty").GetString());
            Assert.Equal("50", row.GetProperty("oh_qty").GetString());
            // On order is onmom + onpur + onsub = 10 + 15 + 5 = 30.
            Assert.Equal("30", row.GetProperty("on_order_qty").GetString());
            // Usable is on order + on hand - allocated = 30 + 50 - 20 = 60; aux 1, iqc 2 and
            // reserved 3 don't enter either sum.
            Assert.Equal("60", row.GetProperty("on_use_qty").GetString());
        }

        [Fact]
        public void GetOneItemNoAnswersAnItemWithoutBalanceWithEmptyBalanceColumns()
        {
            Site site = Site.SignedIn(out _);
            string item = Site.Unique("Q").ToUpper();
            // No inv_item_balance row is seeded for this item.
            Site.Sql("erp", "INSERT INTO bas_item_master (item_no, item_name, item_unit, item_status) VALUES (@i, 'Washer', 'PCS', 'A')", ("i", item));

            var row = Assert.Single(JsonDocument.Parse(site.Text(Handler, ("FunType", "getOneItem_No"), ("item_no", item))).RootElement.EnumerateArray());

            Assert.Equal("Washer", row.GetProperty("item_name").GetString());
            // With no balance row the quantity columns are JSON null, not 0.
            Assert.Equal(JsonValueKind.Null, row.GetProperty("oh_qty").ValueKind);
        }

        [Fact]
        public void QueryStockroomListsTheStockroomsForTheNamedField()
        {
            Site site = Site.SignedIn(out _);
            string room = Site.Unique("S");
            Site.Sql("erp", "INSERT INTO bas_stockroom (stockroom, stockroom_name, loc_ctl) VALUES (@s, 'Main store', 'Y')", ("s", room));

            // toStockroom names the input that the picked stockroom is written into.
            string html = site.Text(Handler, ("FunType", "QueryStockroom"), ("toStockroom", "txtStockrooms"));

            // Each listed stockroom carries a script that fills the named input with its code.
            Assert.Contains("$('#txtStockrooms').val('" + room + "')", html);
            Assert.Contains("<td style='width:50%'>Main store</td>", html);
        }

        [Fact]
        public void GetStockQueryListsStockroomsThenBinsThenLotsWithTheirSums()
        {
            Site site = Site.SignedIn(out _);
            string item = Site.Unique("Q").ToUpper(), s = Site.Unique("S");
            Site.Sql("erp", "INSERT INTO bas_stockroom (stockroom, stockroom_name, loc_ctl) VALUES (@s || '1', 'One', 'Y'), (@s || '2', 'Two', 'N')", ("s", s));
            Site.Sql("erp", "INSERT INTO inv_stockroom_balance (item_no, stockroom, oh_qty, aux_qty, onmom_qty, onpur_qty, onsub_qty, iqc_qty, allocated_qty, demand_qty, reserved_qty) VALUES (@i, @s || '1', 40, 0, 0, 10, 0, 0, 5, 0, 0), (@i, @s || '2', 10, 0, 10, 0, 5, 2, 15, 0, 3)", ("i", item), ("s", s));
            Site.Sql("erp", "INSERT INTO inv_loc_balance (item_no, stockroom, loc_no, oh_qty, aux_qty, onmom_qty, onpur_qty, onsub_qty, iqc_qty, allocated_qty, demand_qty, reserved_qty) VALUES (@i, @s || '1', 'L-01', 40, 0, 0, 10, 0, 0, 5, 0, 0)", ("i", item), ("s", s));
            Site.Sql("erp", "INSERT INTO inv_lot_balance (item_no, stockroom, lot_nbr, oh_qty, aux_qty, onmom_qty, onpur_qty, onsub_qty, iqc_qty, allocated_qty, demand_qty, reserved_qty) VALUES (@i, @s || '2', 'LOT9', 10, 0, 10, 0, 5, 2, 15, 0, 3)", ("i", item), ("s", s));

            // Empty Stockrooms and Stockroome put no bounds on the range; the unique item keeps
            // the answer to this test's two stockrooms.
            string html = site.Text(Handler, ("FunType", "GetStockQuery"), ("item_no", item), ("Stockrooms", ""), ("Stockroome", ""));

            // Each stockroom's code and name appear once in the stockroom block and again in the
            // bin and lot block that follows.
            Assert.Equal(new[] { s + "1", "One", s + "2", "Two", s + "1", "One", s + "2", "Two" }, Cells(html, "<td align=\"left\">([^<]*)<"));
            // The two stockroom rows show &nbsp; here; the bin row carries the 儲: prefix and the
            // lot row the 批: prefix.
            Assert.Equal(new[] { "&nbsp;", "&nbsp;", "儲:L-01", "批:LOT9" }, Cells(html, "left\" colspan=\"2\">([^<]*)<"));
            // on-hand, on order (onmom + onpur + onsub), allocated, usable (on order + on hand - allocated) of stockroom 2
            Assert.Equal(new[] { "10", "15", "15", "10" }, Cells(html, "<td align=\"right\">([^<&]*)<").Skip(7).Take(4));
        }

        [Fact]
        public void StockroomNamesAreEncodedInTheListAndTheBalances()
        {
            Site site = Site.SignedIn(out _);
            string item = Site.Unique("Q").ToUpper(), room = Site.Unique("S");
            Site.Sql("erp", "INSERT INTO bas_stockroom (stockroom, stockroom_name, loc_ctl) VALUES (@s, 'Main <b>', 'N')", ("s", room));
            Site.Sql("erp", "INSERT INTO inv_stockroom_balance (item_no, stockroom, oh_qty, aux_qty, onmom_qty, onpur_qty, onsub_qty, iqc_qty, allocated_qty, demand_qty, reserved_qty) VALUES (@i, @s, 1, 0, 0, 0, 0, 0, 0, 0, 0)", ("i", item), ("s", room));

            // The name is encoded both in the stockroom pick list and in the balance table.
            Assert.Contains("<td style='width:50%'>Main &lt;b&gt;</td>", site.Text(Handler, ("FunType", "QueryStockroom"), ("toStockroom", "txtStockrooms")));
            Assert.Contains("<td align=\"left\">Main &lt;b&gt;</td>", site.Text(Handler, ("FunType", "GetStockQuery"), ("item_no", item), ("Stockrooms", ""), ("Stockroome", "")));
        }

        [Fact]
        public void GetStockQueryKeepsStockroomsFromTheStartToTheEndBoundThatHoldAQuantity()
        {
            Site site = Site.SignedIn(out _);
            string item = Site.Unique("Q").ToUpper(), s = Site.Unique("S");
            Site.Sql("erp", "INSERT INTO bas_stockroom (stockroom, stockroom_name, loc_ctl) VALUES (@s || '1', 'a', 'N'), (@s || '2', 'b', 'N'), (@s || '3', 'c', 'N'), (@s || '4', 'd', 'N')", ("s", s));
            // Stockroom 2 holds only demand_qty 7 and is kept; stockroom 3 holds only zeros and is
            // dropped.
            Site.Sql("erp", @"INSERT INTO inv_stockroom_balance (item_no, stockroom, oh_qty, aux_qty, onmom_qty, onpur_qty, onsub_qty, iqc_qty, allocated_qty, demand_qty, reserved_qty) VALUES
                (@i, @s || '1', 1, 0, 0, 0, 0, 0, 0, 0, 0), (@i, @s || '2', 0, 0, 0, 0, 0, 0, 0, 7, 0),
                (@i, @s || '3', 0, 0, 0, 0, 0, 0, 0, 0, 0), (@i, @s || '4', 1, 0, 0, 0, 0, 0, 0, 0, 0)", ("i", item), ("s", s));

            // Both bounds are given, and 1 and 4 both show up in the answer, so the range includes
            // its ends.
            string html = site.Text(Handler, ("FunType", "GetStockQuery"), ("item_no", item), ("Stockrooms", s + "1"), ("Stockroome", s + "4"));

            // The pattern matches only this test's codes, its prefix plus one digit.
            Assert.Equal(new[] { s + "1", s + "2", s + "4" }, Cells(html, "<td align=\"left\">(" + s + "\\d)<"));
        }

        [Fact]
        public void GetStockQueryFromAStockroomToItselfListsItsStockBinsAndLots()
        {
            Site site = Site.SignedIn(out _);
            string item = Site.Unique("Q").ToUpper(), s = Site.Unique("S");
            // qtyColumns ends with "VALUES (@i, @s, ", so each INSERT puts its own bin or lot
            // value between it and qtyValues, which gives on-hand 3.
            string qtyColumns = "oh_qty, aux_qty, onmom_qty, onpur_qty, onsub_qty, iqc_qty, allocated_qty, demand_qty, reserved_qty) VALUES (@i, @s, ", qtyValues = "3, 0, 0, 0, 0, 0, 0, 0, 0)";
            // Three INSERT statements sent as one command.
            Site.Sql("erp", $@"INSERT INTO inv_stockroom_balance (item_no, stockroom, {qtyColumns}{qtyValues}; INSERT INTO inv_loc_balance (item_no, stockroom, loc_no, {qtyColumns}'L-01', {qtyValues};
                INSERT INTO inv_lot_balance (item_no, stockroom, lot_nbr, {qtyColumns}'LOT1', {qtyValues}", ("i", item), ("s", s));

            string html = site.Text(Handler, ("FunType", "GetStockQuery"), ("item_no", item), ("Stockrooms", s), ("Stockroome", s));

            // One stockroom row, then one bin row and one lot row; a range from s to s still
            // includes s.
            Assert.Equal(new[] { "&nbsp;", "儲:L-01", "批:LOT1" }, Cells(html, "left\" colspan=\"2\">([^<]*)<"));
        }
    }
}
