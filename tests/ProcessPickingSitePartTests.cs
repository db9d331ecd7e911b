/*
 * Tests two handlers through the form fields they post: a picking handler that loads ERP issue
 * slips, and a site part handler for TR03 requisitions and TR04 returns. Rows come from
 * PickingSlip and InvSlip, which seed a slip in the erp database with stock, bin, lot and JIT
 * receipt data. SavePicking and SavePart then make the page's calls in order: they fetch the slip,
 * fetch the JIT draws, and save what the handler proposed. Saved rows are read back from the eai
 * database. ClosedMonth marks a month closed so the month checks can be exercised.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Web.Tests
{
    /// <summary> Process picking (ProcessPicking_Inv) and site part requisition and return TR03/TR04 (Site_Part_rec_ret_inv) </summary>
    public class ProcessPickingSitePartTests
    {
        private const string Picking = "/M/Pur/ashx/ProcessPicking_Inv.ashx", SitePart = "/M/Pur/ashx/Site_Part_rec_ret_inv.ashx";

        private static JsonElement Pick(Site site, string fun, params (string, string)[] form)
        {
            // FunType goes first, then the caller's (name, value) fields; every picking answer
            // must be JSON, or Parse throws.
            return JsonDocument.Parse(site.Text(Picking, form.Prepend(("FunType", fun)).ToArray())).RootElement;
        }

        private static string Part(Site site, string fun, params (string, string)[] form)
        {
            // The site part handler answers some calls with plain text, such as "Y", "", a web
            // number or "true", so the raw body is returned unparsed.
            return site.Text(SitePart, form.Prepend(("FunType", fun)).ToArray());
        }

        private static JsonElement Rows(JsonElement data, string name)
        {
            // Several answers hold an array that was serialized into a string property, so that
            // string is parsed a second time.
            return JsonDocument.Parse(data.GetProperty(name).GetString()).RootElement;
        }

        private static decimal Qty(JsonElement row, string name)
        {
            // GetDecimal throws unless the property is a JSON number, so a quantity sent back as a
            // string fails here.
            return row.GetProperty(name).GetDecimal();
        }

        /// <summary> The 10th of May of a year no open month uses, that month closed in the ERP </summary>
        private static DateTime ClosedMonth()
        {
            // The year is random and far from the 2026 dates the slips use. When the row for that
            // year already exists, NOT EXISTS skips the insert and the existing closed flag stays
            // as it is.
            int year = new Random().Next(3000, 6000);
            // The third column is the closed flag, as the explicit column list in
            // JitReceiptsForTr03AndTr04AreDrawnOldestFirst shows.
            Site.Sql("erp", "INSERT INTO inv_current SELECT @y, '05', 'Y' WHERE NOT EXISTS (SELECT 1 FROM inv_current WHERE inv_year = @y AND period = '05')", ("y", year.ToString()));
            return new DateTime(year, 5, 10);
        }

        private class Slip
        {
            /// <summary>
            /// U is the unique suffix; the other fields are keys built from it with one-letter
            /// prefixes.
            /// </summary>
            public string U, Doc, Item, Jit, Stockroom;
        }

        /// <summary> An ERP picking slip (2026-03-10) of a stock item (40 on hand, 50 not issued) and a JIT item (25 on hand,
        /// 30 not issued), with two JIT receipts of 10 and 20 in inspection, the newer entered first </summary>
        private static Slip PickingSlip()
        {
            string u = Site.Unique("");
            Slip s = new Slip { U = u, Doc = "PK" + u, Item = "A" + u, Jit = "J" + u, Stockroom = "S" + u };
            // The older receipt O has 15 received and 5 accepted, leaving 10 in inspection, while
            // N has all 20 still in inspection. A draw of 25 therefore takes 10 from O and 15 from
            // N. The shared 'JIT' stockroom is inserted only when no earlier test has added it.
            Site.Sql("erp", @"INSERT INTO sfc_issm (doc_nbr, doc_date, doc_type, head_status, mo_nbr, mo_nbr_step, process_seq, process_id, work_center) VALUES (@d, '2026-03-10', '1', 'NA', 'M' || @u, '1', '10', 'P10', 'W' || @u);
                INSERT INTO bas_wrk (work_center, work_center_name) VALUES ('W' || @u, 'Line ' || @u);
                INSERT INTO sfc_mo_pro (mo_nbr, mo_nbr_step, process_seq, process_id, work_center, mo_qty, release_qty, finish_qty) VALUES ('M' || @u, '1', '10', 'P10', 'W' || @u, 100, 90, 20);
                INSERT INTO sfc_issd (doc_nbr, doc_seq, item_no, stockroom, loc_no, tran_qty, lot_nbr, aux_qty) VALUES (@d, '001', @a, @s, '', 50, '', 2), (@d, '002', @j, 'JIT', '', 30, '', 0);
                INSERT INTO bas_item_master (item_no, item_name, item_spk, item_unit, lot_ctl, aux_unit) VALUES (@a, 'Item A', 'spec A', 'PCS', 'N', 'BOX'), (@j, 'Item J', 'spec J', 'PCS', 'N', 'BOX');
                INSERT INTO bas_item_planned (item_no, naj_jit_yn) VALUES (@a, 'N'), (@j, 'Y');
                INSERT INTO bas_stockroom (stockroom, stockroom_name, loc_ctl) VALUES (@s, 'Store ' || @u, 'N');
                INSERT INTO bas_stockroom SELECT 'JIT', 'JIT', 'N' WHERE NOT EXISTS (SELECT 1 FROM bas_stockroom WHERE stockroom = 'JIT');
                INSERT INTO sfc_mo_bom (mo_nbr, mo_nbr_step, process_seq, process_id, work_center, item_no, issue_qty, paid_iss_qty) VALUES ('M' || @u, '1', '10', 'P10', 'W' || @u, @a, 60, 10), ('M' || @u, '1', '10', 'P10', 'W' || @u, @j, 30, 0);
                INSERT INTO inv_stockroom_balance (stockroom, item_no, oh_qty) VALUES (@s, @a, 40), ('JIT', @j, 25);
                INSERT INTO pur_receive_master (rec_nbr, rec_date, kind, vendor_id, rec_year, rec_period) VALUES ('N' || @u, '2026-02-01', 'RV01', 'V1', '2026', '02'), ('O' || @u, '2026-01-05', 'RV01', 'V2', '2026', '01');
                INSERT INTO pur_receive_detail (rec_nbr, rec_seq, item_no, stockroom, lot_nbr, loc_no, rec_unit, rec_qty, iqc_acpt_qty, iqc_reject_qty, transaction_code, rec_detail_status, posted_renew) VALUES ('N' || @u, '1', @j, 'JIT', '', '', 'PCS', 20, 0, 0, 'IV05', 'CL', ''),
                                                      ('O' || @u, '1', @j, 'JIT', '', '', 'PCS', 15, 5, 0, 'IV05', 'CL', '')",
                ("u", u), ("d", s.Doc), ("a", s.Item), ("j", s.Jit), ("s", s.Stockroom));
            return s;
        }

        /// <summary> Saves a picking slip the way the page does: the slip and the JIT draws as the handler answered them </summary>
        private static JsonElement SavePicking(Site site, Slip s, string hissueDate = "2026-03-12")
        {
            JsonElement slip = Pick(site, "GetErpOrdersing", ("orderNo", s.Doc), ("date", "2026-03-10"));
            // On hand 25 and not issued 30 repeat the JIT line's figures, so the draws add up to
            // the smaller of the two, 25.
            JsonElement jit = Pick(site, "GetJITRec", ("kind", "TR03"), ("item_no", s.Jit), ("oh_qty", "25"), ("No_iss_qty", "30"), ("web_nbr", s.Doc), ("web_seq", "002"));
            // The head and line arrays go back exactly as GetErpOrdersing produced them, so the
            // saved quantities are its proposals of 40 and 25.
            return Pick(site, "SaveRec", ("HeadJson", slip.GetProperty("json").GetString()), ("DetailJson", slip.GetProperty("json2").GetString()),
                ("JITJson", jit.GetProperty("json").GetString()), ("hissue_date", hissueDate));
        }

        [Fact]
        public void PagesShowTheSignedInUserAndSendOthersToSignIn()
        {
            Site site = Site.SignedIn(out string account);
            foreach (string page in new[] { "/M/Pur/ProcessPicking_Inv.aspx", "/M/Pur/Site_Part_rec_ret_inv.aspx" })
            {
                // The page's user label holds "Name " followed by the signed-in account.
                Assert.Contains("MainContent_lbluser\">Name " + account + "</span>", site.Text(page));
                var stranger = new Site().Get(page);
                // A new Site carries no session, so both pages must answer with a 302 to the
                // sign-in landing page.
                Assert.Equal(HttpStatusCode.Found, stranger.StatusCode);
                Assert.EndsWith("/M/index.html", stranger.Headers.Location.ToString());
            }
        }

        [Fact]
        public void ErpSlipsAreFoundByMonthAndNumber()
        {
            Site site = Site.SignedIn(out _);
            Slip s = PickingSlip();

            JsonElement cards = Pick(site, "GetErpOrder", ("Sdate", "2026-03"), ("Edate", "2026-03"), ("SOrder", s.Doc), ("EOrder", s.Doc));
            JsonElement list = Pick(site, "GetErpOrderlist", ("Sdate", "2026-03"), ("Edate", "2026-03"), ("SOrder", s.Doc), ("EOrder", s.Doc), ("objID", "txtS"));
            // The same slip number with an April range finds nothing, because the slip is dated
            // 2026-03-10.
            JsonElement other = Pick(site, "GetErpOrderlist", ("Sdate", "2026-04"), ("Edate", "2026-04"), ("SOrder", s.Doc), ("EOrder", s.Doc), ("objID", "txtS"));

            // Each card's toMaster call carries both the slip number and its date, which
            // GetErpOrdersing needs next.
            Assert.Contains("toMaster('" + s.Doc + "','2026-03-10');", cards.GetProperty("html").GetString());
            Assert.Contains("Line " + s.U, cards.GetProperty("html").GetString());
            Assert.Contains("$('#txtS').val('" + s.Doc + "')", list.GetProperty("html").GetString());
            Assert.False(other.GetProperty("result").GetBoolean());
        }

        [Fact]
        public void GetErpOrdersingProposesTheSmallerOfOnHandAndNotIssued()
        {
            Site site = Site.SignedIn(out _);
            Slip s = PickingSlip();

            JsonElement slip = Pick(site, "GetErpOrdersing", ("orderNo", s.Doc), ("date", "2026-03-10"));

            Assert.True(slip.GetProperty("result").GetBoolean());
            // release_qty comes from the sfc_mo_pro row seeded with 90.
            Assert.Equal(90m, Qty(Rows(slip, "json")[0], "release_qty"));
            // The lines are sorted by doc_seq here so the test does not depend on the order the
            // handler returns them in.
            JsonElement[] lines = Rows(slip, "json2").EnumerateArray().OrderBy(l => l.GetProperty("doc_seq").GetString()).ToArray();
            // The stock item is proposed at min(40 on hand, 50 not issued) = 40, and the JIT item
            // at min(25, 30) = 25.
            Assert.Equal(new[] { 40m, 25m }, lines.Select(l => Qty(l, "real_qty")));
            Assert.Equal(50m, Qty(lines[0], "No_iss_qty"));
            // The element id joins the slip number and the line's doc_seq.
            Assert.Contains("id=\"real_qty_" + s.Doc + "001\" >40<", slip.GetProperty("html2").GetString());
        }

        [Fact]
        public void GetErpOrdersingListsALineWithoutPlanningOrBomRow()
        {
            Site site = Site.SignedIn(out _);
            Slip s = PickingSlip();
            // With its planning and BOM rows removed, the stock line must still be listed:
            // issue_qty comes back as JSON null while on hand is still read from the stockroom
            // balance.
            Site.Sql("erp", "DELETE FROM bas_item_planned WHERE item_no = @a; DELETE FROM sfc_mo_bom WHERE item_no = @a", ("a", s.Item));

            JsonElement[] lines = Rows(Pick(site, "GetErpOrdersing", ("orderNo", s.Doc), ("date", "2026-03-10")), "json2").EnumerateArray().ToArray();

            JsonElement line = Assert.Single(lines, l => l.GetProperty("item_no").GetString() == s.Item);
            Assert.Equal(JsonValueKind.Null, line.GetProperty("issue_qty").ValueKind);
            Assert.Equal(40m, Qty(line, "oh_qty"));
        }

        [Fact]
        public void LookupsAnswerStockroomsBinsAndLots()
        {
            Site site = Site.SignedIn(out _);
            Slip s = PickingSlip();
            // The bin is marked as the item's default, and the lot carries an expiry date that the
            // lot list must show.
            Site.Sql("erp", @"INSERT INTO bas_item_loc (item_no, stockroom, loc_no, loc_default, loc_desc) VALUES (@a, @s, 'B' || @u, 'Y', 'Bin ' || @u);
                INSERT INTO inv_lot_master (item_no, lot_nbr, lot_spk_1, lot_spk_2, lot_spk_3, io_date, expire_date) VALUES (@a, 'L' || @u, 'x', 'y', 'z', '2026-01-01', '2027-01-01')", ("a", s.Item), ("s", s.Stockroom), ("u", s.U));

            // The stockroom callback receives the code, the name and the loc_ctl flag seeded as
            // 'N'.
            Assert.Contains("StockroomBack('" + s.Stockroom + "', 'Store " + s.U + "', 'N',true);", Pick(site, "QueryStockroom").GetProperty("html").GetString());
            Assert.Contains("LocNoback('B" + s.U + "', true);", Pick(site, "QueryLocNo", ("Stockroom", s.Stockroom), ("item_no", s.Item)).GetProperty("html").GetString());
            string lots = Pick(site, "Querylotnbr", ("itemNo", s.Item)).GetProperty("html").GetString();
            Assert.Contains("lot_nbrback('L" + s.U + "',true);", lots);
            Assert.Contains("2027-01-01", lots);
        }

        [Fact]
        public void OnHandComesFromTheBalanceThatTheBinAndLotControlsName()
        {
            Site site = Site.SignedIn(out _);
            Slip s = PickingSlip();
            // Three balances are seeded: 40 for the stockroom, 12 for bin B1 and 7 for lot L1.
            Site.Sql("erp", "INSERT INTO inv_loc_balance (stockroom, item_no, loc_no, oh_qty) VALUES (@s, @a, 'B1', 12); INSERT INTO inv_lot_balance (stockroom, item_no, lot_nbr, oh_qty) VALUES (@s, @a, 'L1', 7)", ("s", s.Stockroom), ("a", s.Item));
            string OnHand(string loc, string lot, string bin = "false") => Pick(site, "getoh_Qty", ("stockroom", s.Stockroom), ("loc_ctl", loc), ("loc_no", "B1"),
                ("lot_ctl", lot), ("lot_nbr", "L1"), ("boolStockroom", bin), ("item_no", s.Item)).GetProperty("json").GetString();

            // Traced flag by flag: with no bin or lot control the answer is the stockroom's 40,
            // bin control alone gives 12, and lot control alone gives 7. With both controls the
            // answer is 40. Bin control with boolStockroom "true" gives 0.
            Assert.Equal(new[] { "40", "12", "7", "40", "0" }, new[] { OnHand("N", "N"), OnHand("Y", "N"), OnHand("N", "Y"), OnHand("Y", "Y"), OnHand("Y", "N", "true") });
        }

        [Fact]
        public void CheckinputDataRefusesAQuantityAboveOnHandOrNotIssuedAndUnknownCodes()
        {
            Site site = Site.SignedIn(out _);
            Slip s = PickingSlip();
            // Only bin B1 is registered under the stockroom, so B1 passes the bin check and B2
            // does not.
            Site.Sql("erp", "INSERT INTO bas_stockroom_loc (stockroom, loc_no, loc_desc) VALUES (@s, 'B1', 'bin')", ("s", s.Stockroom));
            // The defaults match the stock line: 40 on hand and 50 not issued.
            JsonElement Check(string id, string value, string oh = "40", string notIssued = "50") => Pick(site, "checkinputData", ("id", id), ("value", value),
                ("itemNo", s.Item), ("Stockroom", s.Stockroom), ("oh_qty", oh), ("No_iss_qty", notIssued));

            // 41 is above on hand, and the message names the limit, 40.
            Assert.Equal("實際領料量不可大於40!", Check("txtreal_qty_1", "41").GetProperty("msg").GetString());
            // With only 30 not issued, the limit becomes 30, the smaller of the two figures.
            Assert.Equal("實際領料量不可大於30!", Check("txtreal_qty_1", "31", "40", "30").GetProperty("msg").GetString());
            Assert.True(Check("txtreal_qty_1", "40").GetProperty("result").GetBoolean());
            Assert.Equal("實際領料量不可小於0!", Check("txtreal_qty_1", "-1").GetProperty("msg").GetString());
            // A known stockroom code is answered with its name in json2.
            Assert.Equal("Store " + s.U, Check("txtstockroom_1", s.Stockroom).GetProperty("json2").GetString());
            Assert.True(Check("txtloc_no_1", "B1").GetProperty("result").GetBoolean());
            Assert.False(Check("txtloc_no_1", "B2").GetProperty("result").GetBoolean());
            // No lot called "nolot" is seeded for the item, so the lot check fails.
            Assert.False(Check("txtlot_nbr_1", "nolot").GetProperty("result").GetBoolean());
        }

        [Fact]
        public void JitReceiptsAreDrawnOldestFirst()
        {
            Site site = Site.SignedIn(out _);
            Slip s = PickingSlip();

            JsonElement jit = Pick(site, "GetJITRec", ("kind", "TR03"), ("item_no", s.Jit), ("oh_qty", "25"), ("No_iss_qty", "30"), ("web_nbr", s.Doc), ("web_seq", "002"));

            // json2 is the total to draw, min(25 on hand, 30 not issued).
            Assert.Equal("25", jit.GetProperty("json2").GetString());
            JsonElement rows = Rows(jit, "json");
            // O comes before N by receipt date, even though N was inserted first.
            Assert.Equal(new[] { "O" + s.U, "N" + s.U }, rows.EnumerateArray().Select(r => r.GetProperty("rec_nbr").GetString()));
            // O gives its full 10 in inspection, and N gives the remaining 15 of the 25.
            Assert.Equal(new[] { 10m, 15m }, rows.EnumerateArray().Select(r => Qty(r, "real_qty")));
            // The id is jreal_qty_ followed by rec_nbr and rec_seq, and the value is written with
            // three decimals.
            Assert.Contains("id=\"jreal_qty_O" + s.U + "1\" value=\"10.000\"", jit.GetProperty("html").GetString());
        }

        [Fact]
        public void SaveRecStoresTheSlipItsLinesAndTheJitDrawsOnce()
        {
            Site site = Site.SignedIn(out string account);
            Slip s = PickingSlip();

            JsonElement saved = SavePicking(site, s);
            // Saving the same slip a second time must be refused, with a message containing the
            // duplicate marker checked below.
            JsonElement again = SavePicking(site, s);

            Assert.True(saved.GetProperty("result").GetBoolean(), saved.GetProperty("msg").GetString());
            // The signed-in account is stored as modifier, and both the issue date and the ERP
            // posting date take the hissue_date that was passed.
            Assert.Equal(account, Site.Scalar("eai", "SELECT modifier FROM sfc_issm WHERE web_nbr = @d AND hissue_date = '2026-03-12' AND erp_posted_date = '2026-03-12'", ("d", s.Doc)));
            // 40 from the stock line plus 25 from the JIT line.
            Assert.Equal(65m, Site.Scalar("eai", "SELECT sum(real_qty) FROM sfc_issd WHERE web_nbr = @d", ("d", s.Doc)));
            // The JIT draws are stored per receipt; ordered by receipt date they read 10 from O,
            // then 15 from N.
            Assert.Equal("10,15", Site.Scalar("eai", "SELECT string_agg(real_qty::int::text, ',' ORDER BY rec_date) FROM pur_rec WHERE web_nbr = @d AND web_seq = '002'", ("d", s.Doc)));
            Assert.False(again.GetProperty("result").GetBoolean());
            Assert.Contains("已經存在", again.GetProperty("msg").GetString());
        }

        [Fact]
        public void ASavedSlipIsListedAndReadBack()
        {
            Site site = Site.SignedIn(out _);
            Slip s = PickingSlip();
            SavePicking(site, s);

            Assert.Contains("GetWebOrder('" + s.Doc + "');", Pick(site, "GetWebOrderList").GetProperty("html").GetString());
            JsonElement order = Pick(site, "GetWebOrder", ("orderNo", s.Doc));
            Assert.Equal("M" + s.U, Rows(order, "json")[0].GetProperty("mo_nbr").GetString());
            // json2 holds the two slip lines and json3 holds the two JIT draws.
            Assert.Equal(2, Rows(order, "json2").GetArrayLength());
            Assert.Equal(2, Rows(order, "json3").GetArrayLength());
            // JITOPEN receives the slip, the line, the JIT item and that line's 25 on hand and 30
            // not issued.
            Assert.Contains("JITOPEN('" + s.Doc + "','002','" + s.Jit + "',25,30);", order.GetProperty("html2").GetString());
            string draws = Pick(site, "GetJITRecQuery", ("doc_nbr", s.Doc), ("doc_seq", "002")).GetProperty("html").GetString();
            // N's draw of 15 is read back from the stored rows.
            Assert.Contains("id=\"jreal_qty_N" + s.U + "1\" value=\"15.000\"", draws);
        }

        [Fact]
        public void GetWebOrderListLeavesOutSlipsPostedInEitherCase()
        {
            Site site = Site.SignedIn(out _);
            string u = Site.Unique("W");
            // The three slips differ only in posted_flag: upper case 'P', lower case 'p' and NULL.
            Site.Sql("eai", @"INSERT INTO sfc_issm (web_nbr, erp_posted_date, modifier, modify_date, posted_flag)
                              VALUES (@u || 'P', now(), 'm', now(), 'P'), (@u || 'L', now(), 'm', now(), 'p'), (@u || 'N', now(), 'm', now(), NULL)", ("u", u));

            string html = Pick(site, "GetWebOrderList").GetProperty("html").GetString();

            // Only the slip with a NULL flag is listed; a flag of either case keeps a slip out.
            Assert.Contains("GetWebOrder('" + u + "N');", html);
            Assert.DoesNotContain("GetWebOrder('" + u + "P');", html);
            Assert.DoesNotContain("GetWebOrder('" + u + "L');", html);
        }

        [Fact]
        public void UpdateRecMovesTheIssueDateUnlessItsMonthIsClosed()
        {
            Site site = Site.SignedIn(out _);
            Slip s = PickingSlip();
            SavePicking(site, s);
            // The head is fetched fresh. Update sends empty line and JIT arrays, so the only
            // change checked is the issue date.
            string head = Pick(site, "GetErpOrdersing", ("orderNo", s.Doc), ("date", "2026-03-10")).GetProperty("json").GetString();
            JsonElement Update(string date) => Pick(site, "UpdateRec", ("HeadJson", head), ("DetailJson", ""), ("JITJson", ""), ("hissue_date", date));

            Assert.True(Update("2026-03-20").GetProperty("result").GetBoolean());
            // The ERP posting date follows the new issue date.
            Assert.Equal(new DateTime(2026, 3, 20), Site.Scalar("eai", "SELECT erp_posted_date FROM sfc_issm WHERE web_nbr = @d AND hissue_date = '2026-03-20'", ("d", s.Doc)));
            Assert.EndsWith("已月結!", Update(ClosedMonth().ToString("yyyy-MM-dd")).GetProperty("msg").GetString());
            // Month 13 and day 45 fail date parsing, and the handler answers with its fixed
            // date-format message.
            Assert.Equal("發料日期格式錯誤，請輸入正確的日期", Update("2026-13-45").GetProperty("msg").GetString());
        }

        [Fact]
        public void AClosedMonthRefusesThePickingSlip()
        {
            Site site = Site.SignedIn(out _);
            Slip s = PickingSlip();
            DateTime closed = ClosedMonth();

            Assert.False(Pick(site, "checkDateMonth", ("date", closed.ToString("yyyy-MM"))).GetProperty("result").GetBoolean());
            // The month after the closed one has no row in inv_current, so it counts as open.
            Assert.True(Pick(site, "checkDateMonth", ("date", closed.AddMonths(1).ToString("yyyy-MM"))).GetProperty("result").GetBoolean());
            Assert.EndsWith("已月結!", Pick(site, "GetErpOrdersing", ("orderNo", s.Doc), ("date", closed.ToString("yyyy-MM-dd"))).GetProperty("msg").GetString());
            // Both loading and saving the slip with a date in the closed month answer with the
            // closed-month message.
            Assert.EndsWith("已月結!", SavePicking(site, s, closed.ToString("yyyy-MM-dd")).GetProperty("msg").GetString());
            // The refused save leaves no header row behind.
            Assert.Equal(0L, Site.Scalar("eai", "SELECT count(*) FROM sfc_issm WHERE web_nbr = @d", ("d", s.Doc)));
        }

        /// <summary> An open ERP slip of the kind (2026-03-05, a department of its own): 01 a lot line (9 asked, 7 of the lot
        /// on hand), 02 a JIT line (8 asked), 03 a bin line (5 asked, 12 in the bin); the JIT item has a receipt of 4 in inspection </summary>
        private static Slip InvSlip(string kind, string u = null)
        {
            // A caller may pass its own suffix, as the quote test does; otherwise a unique one is
            // made.
            u = u ?? Site.Unique("");
            Slip s = new Slip { U = u, Doc = "T" + u, Item = "A" + u, Jit = "J" + u, Stockroom = "S" + u };
            // The kind parameter is written to both the master and the detail rows. The JIT
            // receipt R has 6 received and 2 accepted, leaving the 4 in inspection that the
            // summary mentions.
            Site.Sql("erp", @"INSERT INTO inv_transaction_master (inv_nbr, kind, inv_date, inv_head_status, dept_no, inv_year, inv_period) VALUES (@d, @k, '2026-03-05', 'OP', 'D' || @u, '2026', '03');
                INSERT INTO inv_transaction_detail (inv_nbr, inv_seq, kind, item_no, item_unit, stockroom, loc_no, lot_nbr, naj_pre_qty) VALUES (@d, '01', @k, @a, 'PCS', @s, '', 'L' || @u, 9), (@d, '02', @k, @j, 'PCS', 'JIT', '', '', 8),
                                                          (@d, '03', @k, @a, 'PCS', @s, 'B' || @u, '', 5);
                INSERT INTO bas_item_master (item_no, item_name, item_spk, item_unit, lot_ctl, aux_unit) VALUES (@a, 'Item A', 'spec A', 'PCS', 'Y', 'BOX'), (@j, 'Item J', 'spec J', 'PCS', 'N', 'BOX');
                INSERT INTO bas_item_planned (item_no, naj_jit_yn) VALUES (@a, 'N'), (@j, 'Y');
                INSERT INTO inv_lot_balance (stockroom, item_no, lot_nbr, oh_qty) VALUES (@s, @a, 'L' || @u, 7);
                INSERT INTO inv_loc_balance (stockroom, item_no, loc_no, oh_qty) VALUES (@s, @a, 'B' || @u, 12);
                INSERT INTO pur_receive_master (rec_nbr, rec_date, kind, vendor_id, rec_year, rec_period) VALUES ('R' || @u, '2026-01-05', 'RV01', 'V1', '2026', '01');
                INSERT INTO pur_receive_detail (rec_nbr, rec_seq, item_no, stockroom, lot_nbr, loc_no, rec_unit, rec_qty, iqc_acpt_qty, iqc_reject_qty, transaction_code, rec_detail_status, posted_renew) VALUES ('R' || @u, '1', @j, 'JIT', '', '', 'PCS', 6, 2, 0, 'IV05', 'CL', '')",
                ("u", u), ("d", s.Doc), ("k", kind), ("a", s.Item), ("j", s.Jit), ("s", s.Stockroom));
            return s;
        }

        private static JsonElement GetRec(Site site, Slip s, string kind)
        {
            // Setting both ends of the number range to the slip's own number limits the answer to
            // this slip.
            return JsonDocument.Parse(Part(site, "GetRec", ("PurIDs", ""), ("kind", kind), ("TableID", "tbRec"), ("SDate", ""), ("EDate", ""),
                ("SOrder", s.Doc), ("EOrder", s.Doc), ("CheckBoxFun", "cb"), ("ButtonFun", "bf"), ("EndIndex", "0"))).RootElement;
        }

        /// <summary> Saves a slip the way the page does: the lines and the JIT draws as the handler answered them </summary>
        private static string SavePart(Site site, Slip s, string kind, string date = "2026-03-15")
        {
            string lines = GetRec(site, s, kind).GetProperty("json").GetString();
            string jit = JsonDocument.Parse(Part(site, "GetJITRec", ("kind", "TR03"), ("item_no", s.Jit), ("pre_qty", "8"), ("web_seq", "2"))).RootElement.GetProperty("json").GetString();
            // The raw answer is returned; for a save it is the new web number.
            return Part(site, "SaveRec", ("RecJson", lines), ("trandate", date), ("kind", kind), ("JITJson", kind == "TR03" ? jit : "null"));
        }

        [Fact]
        public void SlipsAreListedAndAClosedMonthIsTold()
        {
            Site site = Site.SignedIn(out _);
            Slip s = InvSlip("TR03");
            DateTime closed = ClosedMonth();
            string late = "C" + s.U;
            // A second TR03 slip is dated in the closed month, with period '05', for the close
            // checks below.
            Site.Sql("erp", "INSERT INTO inv_transaction_master (inv_nbr, kind, inv_date, inv_head_status, dept_no, inv_year, inv_period) VALUES (@n, 'TR03', @date, 'OP', 'D', @y, '05')", ("n", late), ("date", closed), ("y", closed.Year.ToString()));

            string list = Part(site, "QueryQrder", ("TotxtID", "txtS"), ("Kind", "TR03"), ("Sval", s.Doc), ("Eval", s.Doc), ("Stime", "2026-03-01"), ("Etime", "2026-03-31"));
            Assert.Contains("$('#txtS').val('" + s.Doc + "');", list);
            Assert.Contains("2026-03-05", list);
            // Asking for TR04 with a TR03 slip number gives back empty text, not an empty list.
            Assert.Equal("", Part(site, "QueryQrder", ("TotxtID", "txtS"), ("Kind", "TR04"), ("Sval", s.Doc), ("Eval", s.Doc), ("Stime", ""), ("Etime", "")));
            Assert.Equal($"[{{\"closed\":\"Y\",\"inv_date\":\"{closed:yyyy-MM-dd}\"}}]", Part(site, "checkOrderClose", ("inv_nbr", late)));
            // checkclose answers "Y" for a date in the closed month and "N" for a date in the
            // following month.
            Assert.Equal("Y", Part(site, "checkclose", ("Post_date", closed.ToString("yyyy-MM-dd"))));
            Assert.Equal("N", Part(site, "checkclose", ("Post_date", closed.AddMonths(1).ToString("yyyy-MM-dd"))));
        }

        [Fact]
        public void QueryinvListsTheDepartmentsOpenLinesLeavingOutThoseChosen()
        {
            Site site = Site.SignedIn(out _);
            Slip s = InvSlip("TR03");

            string html = Part(site, "Queryinv", ("TableID", "tb"), ("kind", "TR03"), ("SDate", "2026-03-01"), ("EDate", "2026-03-31"),
                ("SDept", "D" + s.U), ("EDept", "D" + s.U), ("KeyList", "'" + s.Doc + "03'"));

            Assert.Contains("id='tb_tr_" + s.Doc + "01'", html);
            // The JIT line is listed with a quantity of 0.
            Assert.Contains("id='tb_trans_qty_" + s.Doc + "02' style='width:15%; text-align: left'>0<", html);
            // The line named in KeyList is left out of the table.
            Assert.DoesNotContain(s.Doc + "03", html);
        }

        [Fact]
        public void GetRecCapsTr03QuantitiesAtTheOnHandOfTheLotOrBin()
        {
            Site site = Site.SignedIn(out _);
            Slip s = InvSlip("TR03");

            JsonElement rec = GetRec(site, s, "TR03");

            Assert.Equal(new[] { 7m, 0m, 5m }, Rows(rec, "json").EnumerateArray().Select(r => Qty(r, "trans_qty")));
            Assert.Matches("id='tbRec_lot_nbr_" + s.Doc + "01'[^>]*>L" + s.U + "<", rec.GetProperty("html").GetString());
            Assert.Equal(new[] { 9m, 0m, 5m }, Rows(GetRec(site, InvSlip("TR04"), "TR04"), "json").EnumerateArray().Select(r => Qty(r, "trans_qty")));
        }

        [Fact]
        public void ChecktransQtyRefusesAQuantityAboveOnHand()
        {
            Site site = Site.SignedIn(out _);
            Slip s = InvSlip("TR03");
            string Check(string qty, string loc, string lot) => Part(site, "checktrans_qty", ("item_no", s.Item), ("trans_qty", qty), ("stockroom", s.Stockroom), ("loc_no", loc), ("lot_nbr", lot));

            // 8 is above the lot's 7; the message carries both numbers.
            Assert.Equal("領料量8 不可> 庫存在手量7 !!", Check("8", "", "L" + s.U));
            // A quantity equal to on hand passes, and passing is answered with empty text.
            Assert.Equal("", Check("7", "", "L" + s.U));
            // With a bin and no lot, the limit is the bin's 12.
            Assert.Equal("領料量13 不可> 庫存在手量12 !!", Check("13", "B" + s.U, ""));
        }

        [Fact]
        public void ChecktransQtyWithoutBinOrLotTakesTheStockroomsOnHand()
        {
            Site site = Site.SignedIn(out _);
            Slip s = InvSlip("TR03");
            // The stockroom balance of 20 is the only figure left when neither a bin nor a lot is
            // given.
            Site.Sql("erp", "INSERT INTO inv_stockroom_balance (stockroom, item_no, oh_qty) VALUES (@s, @a, 20)", ("s", s.Stockroom), ("a", s.Item));

            Assert.Equal("領料量21 不可> 庫存在手量20 !!", Part(site, "checktrans_qty", ("item_no", s.Item), ("trans_qty", "21"), ("stockroom", s.Stockroom), ("loc_no", ""), ("lot_nbr", "")));
        }

        [Fact]
        public void ASlipWhoseNumbersHoldAQuoteIsListedReadAndChecked()
        {
            Site site = Site.SignedIn(out _);
            // The suffix's first character is replaced by an apostrophe, so every key built from
            // it contains a quote.
            Slip s = InvSlip("TR03", "'" + Site.Unique("").Substring(1));
            string Draws(string kind) => Part(site, "GetJITRec", ("kind", kind), ("item_no", s.Jit), ("pre_qty", "8"), ("web_seq", "2"));

            Assert.Contains("2026-03-05", Part(site, "QueryQrder", ("TotxtID", "txtS"), ("Kind", "TR03"), ("Sval", s.Doc), ("Eval", s.Doc), ("Stime", "2026-03-01"), ("Etime", "2026-03-31")));
            Assert.Equal(new[] { 7m, 0m, 5m }, Rows(GetRec(site, s, "TR03"), "json").EnumerateArray().Select(r => Qty(r, "trans_qty")));
            Assert.Equal(2, Regex.Matches(Part(site, "Queryinv", ("TableID", "tb"), ("kind", "TR03"), ("SDate", "2026-03-01"), ("EDate", "2026-03-31"),
                ("SDept", "D" + s.U), ("EDept", "D" + s.U), ("KeyList", "'" + s.Doc + "03','x'")), "<tr ").Count);
            Assert.Equal("R" + s.U, Assert.Single(Rows(JsonDocument.Parse(Draws("TR03")).RootElement, "json").EnumerateArray()).GetProperty("rec_nbr").GetString());
            // No RV02 receipt is seeded in this test, so TR04 draws come back as empty text.
            Assert.Equal("", Draws("TR04"));
            Assert.StartsWith("[", Part(site, "checkOrderClose", ("inv_nbr", s.Doc)));
        }

        [Fact]
        public void JitReceiptsForTr03AndTr04AreDrawnOldestFirst()
        {
            Site site = Site.SignedIn(out _);
            Slip s = InvSlip("TR03");
            // A separate random year range keeps these inv_current rows apart from those
            // ClosedMonth adds. Period 01 is inserted as open only if no row for it exists yet,
            // and period 02 is inserted as closed.
            string year = new Random().Next(6000, 9000).ToString();
            // Q is an RV01 receipt with 3 in inspection; X, W and Z are RV02 receipts with 5, 2
            // and 9. Z's receipt period is the one marked closed.
            Site.Sql("erp", @"INSERT INTO inv_current SELECT @y, '01', 'N' WHERE NOT EXISTS (SELECT 1 FROM inv_current WHERE inv_year = @y AND period = '01');
                INSERT INTO inv_current (inv_year, period, closed) VALUES (@y, '02', 'Y');
                INSERT INTO pur_receive_master (rec_nbr, rec_date, kind, vendor_id, rec_year, rec_period) VALUES ('Q' || @u, '2026-01-02', 'RV01', 'V2', '2026', '01'),
                    ('X' || @u, '2026-02-02', 'RV02', 'V1', @y, '01'), ('W' || @u, '2026-01-02', 'RV02', 'V1', @y, '01'), ('Z' || @u, '2026-01-01', 'RV02', 'V1', @y, '02');
                INSERT INTO pur_receive_detail (rec_nbr, rec_seq, item_no, stockroom, lot_nbr, loc_no, rec_unit, rec_qty, iqc_acpt_qty, iqc_reject_qty, transaction_code, rec_detail_status, posted_renew) VALUES ('Q' || @u, '1', @j, 'JIT', '', '', 'PCS', 3, 0, 0, 'IV05', 'CL', ''),
                    ('X' || @u, '1', @j, 'JIT', '', '', 'PCS', 5, 0, 0, 'IV11', 'CL', ''), ('W' || @u, '1', @j, 'JIT', '', '', 'PCS', 2, 0, 0, 'IV11', 'CL', ''),
                    ('Z' || @u, '1', @j, 'JIT', '', '', 'PCS', 9, 0, 0, 'IV11', 'CL', '')", ("y", year), ("u", s.U), ("j", s.Jit));
            JsonElement Draws(string kind) => Rows(JsonDocument.Parse(Part(site, "GetJITRec", ("kind", kind), ("item_no", s.Jit), ("pre_qty", "6"), ("web_seq", "2"))).RootElement, "json");

            JsonElement tr03 = Draws("TR03"), tr04 = Draws("TR04");

            // TR03 draws from the RV01 receipts, oldest first: Q gives 3 and R gives the remaining
            // 3 of the 6.
            Assert.Equal(new[] { "Q" + s.U + ":3", "R" + s.U + ":3" }, tr03.EnumerateArray().Select(r => r.GetProperty("rec_nbr").GetString() + ":" + Qty(r, "trans_qty")));
            // TR04 draws from the RV02 receipts: W gives 2, X gives the remaining 4, and Z, though
            // it is the oldest, does not appear.
            Assert.Equal(new[] { "W" + s.U + ":2", "X" + s.U + ":4" }, tr04.EnumerateArray().Select(r => r.GetProperty("rec_nbr").GetString() + ":" + Qty(r, "trans_qty")));
        }

        [Fact]
        public void SaveRecAnswersWebNumbersRunningByKindWithinTheDay()
        {
            Site site = Site.SignedIn(out string account);
            Slip s = InvSlip("TR03"), back = InvSlip("TR04");
            // The web number holds the day of saving from the local clock, not trandate.
            string today = DateTime.Now.ToString("yyyyMMdd");

            // The second save uses trandate "0000-00-00"; it still gets a number but no ERP
            // posting date.
            string first = SavePart(site, s, "TR03"), second = SavePart(site, s, "TR03", "0000-00-00"), ret = SavePart(site, back, "TR04");

            Assert.Matches("^A" + today + @"\d{3}$", first);
            // Substring(9) skips the letter and the eight date digits, leaving the running number,
            // so "…001" is followed by "…002".
            Assert.Equal(int.Parse(first.Substring(9)) + 1, int.Parse(second.Substring(9)));
            // A TR04 return is numbered with a "B" prefix.
            Assert.StartsWith("B" + today, ret);
            Assert.Equal(account, Site.Scalar("eai", "SELECT modifier FROM inv_trans_mst WHERE web_nbr = @n AND erp_posted_date = '2026-03-15'", ("n", first)));
            Assert.Equal(DBNull.Value, Site.Scalar("eai", "SELECT erp_posted_date FROM inv_trans_mst WHERE web_nbr = @n", ("n", second)));
            // The lines are renumbered to three-digit web_seq values and keep the capped
            // quantities 7, 0 and 5.
            Assert.Equal("001:7,002:0,003:5", Site.Scalar("eai", "SELECT string_agg(web_seq || ':' || trans_qty::int, ',' ORDER BY web_seq) FROM inv_trans_detail WHERE web_nbr = @n", ("n", first)));
            Assert.Equal("002:R" + s.U + ":4", Site.Scalar("eai", "SELECT string_agg(web_seq || ':' || rec_nbr || ':' || trans_qty::int, ',') FROM inv_trans_rec WHERE web_nbr = @n", ("n", first)));
        }

        [Fact]
        public void GetRecWebShowsWhoPostedAndWhen()
        {
            Site site = Site.SignedIn(out string account);
            string web = SavePart(site, InvSlip("TR03"), "TR03");
            // Posting is set directly in the eai row so the card has poster values to show.
            Site.Sql("eai", "UPDATE inv_trans_mst SET posted_flag = 'P', posted_user = 'poster', posted_date = '2031-07-09' WHERE web_nbr = @n", ("n", web));
            string today = DateTime.Now.ToString("yyyy-MM-dd");

            // The listing is split into cards and the single card that opens this web number is
            // kept; Single throws if no card or more than one matches.
            string card = Part(site, "GetRecWeb", ("SDate", today), ("EDate", today)).Split("<div class=\"cntb\"").Single(c => c.Contains("GetWebOrder('" + web + "'"));

            Assert.Contains("TR03(現場領料)", card);
            Assert.Contains("<td >" + account + "</td>", card);
            Assert.Matches(@"過帳者</td>\s*<td >poster</td>\s*<td class='cnhead'>過帳日期</td>\s*<td >[^<]*2031[^<]*</td>", card);
        }

        [Fact]
        public void GetWebOrderShowsTheSavedLinesWithTheirLotsAndJitDraws()
        {
            Site site = Site.SignedIn(out _);
            Slip s = InvSlip("TR03");
            string web = SavePart(site, s, "TR03");

            JsonElement order = JsonDocument.Parse(Part(site, "GetWebOrder", ("web_nbr", web), ("kind", "TR03"))).RootElement;
            string draws = Part(site, "GetJITRecQuery", ("kind", "TR03"), ("web_nbr", web), ("web_seq", "2"));

            // The Index values are compared after sorting as strings, so only the set of indexes
            // matters.
            Assert.Equal(new[] { "1", "2", "3" }, Rows(order, "json").EnumerateArray().Select(r => r.GetProperty("Index").GetString()).OrderBy(i => i));
            Assert.Matches("id='tbRec_lot_nbr_" + s.Doc + "01'[^>]*>L" + s.U + "<", order.GetProperty("html").GetString());
            Assert.Contains("id=\"rec_nbr_R" + s.U + "1\">R" + s.U + "<", draws);
        }

        [Fact]
        public void UpdateRecReplacesTheLinesAndJitDraws()
        {
            Site site = Site.SignedIn(out _);
            Slip s = InvSlip("TR03");
            string web = SavePart(site, s, "TR03");
            string lines = JsonDocument.Parse(Part(site, "GetWebOrder", ("web_nbr", web), ("kind", "TR03"))).RootElement.GetProperty("json").GetString();
            string kept = "[" + JsonDocument.Parse(lines).RootElement.EnumerateArray().Single(r => r.GetProperty("inv_seq").GetString() == "01").GetRawText().Replace("\"trans_qty\":7.0", "\"trans_qty\":3.0") + "]";
            // A hand-built draw from receipt Y, which is not seeded, with a quantity of 1.
            string jit = "[{\"web_seq\":\"2\",\"Rec_date\":\"2026-01-05\",\"rec_nbr\":\"Y" + s.U + "\",\"rec_seq\":\"1\",\"item_no\":\"" + s.Jit
                + "\",\"item_name\":\"J\",\"item_spk\":\"\",\"stockroom\":\"JIT\",\"lot_nbr\":\"\",\"loc_no\":\"\",\"item_unit\":\"PCS\",\"pre_qty\":6,\"trans_qty\":1,\"vendor_id\":\"V\",\"iqc_qty\":4}]";

            string answer = Part(site, "UpdateRec", ("RecJson", kept), ("trandate", "2026-03-20"), ("kind", "TR03"), ("orderNo", web), ("JITJson", jit));

            Assert.Equal("true", answer);
            Assert.Equal("001:3", Site.Scalar("eai", "SELECT string_agg(web_seq || ':' || trans_qty::int, ',') FROM inv_trans_detail WHERE web_nbr = @n", ("n", web)));
            // Likewise only the hand-built draw remains in place of R's draw of 4.
            Assert.Equal("Y" + s.U + ":1", Site.Scalar("eai", "SELECT string_agg(rec_nbr || ':' || trans_qty::int, ',') FROM inv_trans_rec WHERE web_nbr = @n", ("n", web)));
            // The ERP posting date follows the new trandate.
            Assert.Equal(new DateTime(2026, 3, 20), Site.Scalar("eai", "SELECT erp_posted_date FROM inv_trans_mst WHERE web_nbr = @n", ("n", web)));
        }
    }
}
