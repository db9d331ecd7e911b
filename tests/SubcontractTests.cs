/*
 * Drives the two subcontract receiving handlers, SV11 and the barcode-based SV14, through the
 * FunType calls a page makes. Orders are seeded into the ERP database by Order, and the settings
 * row by SubCtl. Read calls list and load a vendor's open order lines; Lines fetches them as JSON
 * with page-style indexes, and Slip posts them back through SaveRec, whose answer is the new slip
 * number. Saved slips are checked in the eai tables sub_recm and sub_recd, reloaded, replaced
 * through UpdateRec and, for SV14, deleted through deleteRec.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using Xunit;

namespace Web.Tests
{
    /// <summary> Subcontract receiving SV11 (ReceiveSub) and subcontract direct storage SV14 with barcodes (DirectstorageSub) </summary>
    public class SubcontractTests
    {
        /// <summary>
        /// Both handlers answer the same FunType names, so most tests differ only in which path
        /// they pass.
        /// </summary>
        private const string Sv11 = "/M/Pur/ashx/ReceiveSub.ashx", Sv14 = "/M/Pur/ashx/Directstorage_sub.ashx";
        /// <summary>
        /// Computed once when the class loads, from local time, and sent as PlanRecvDate; the
        /// seeded lines are due a day earlier.
        /// </summary>
        private static readonly string Today = DateTime.Now.ToString("yyyy/MM/dd");

        /// <summary> A vendor's order with an item kept in a stockroom with a default location: line 01 waits 45
        /// (100 - 60 + 5), line 02 waits 50, line 03 is closed </summary>
        private static (string vendor, string so, string item) Order()
        {
            // Unique keys, so each test sees only its own vendor's lines.
            string vendor = Site.Unique("V"), so = Site.Unique("SO"), item = Site.Unique("I"), ware = Site.Unique("W");
            Site.Sql("erp", "INSERT INTO bas_item_master (item_no, item_name, item_spk, lot_ctl) VALUES (@i, 'Bolt', 'M8x20', 'Y')", ("i", item));
            Site.Sql("erp", "INSERT INTO bas_stockroom (stockroom, loc_ctl) VALUES (@w, 'Y')", ("w", ware));
            // The item's default bin in the order's finish warehouse; the later checks expect
            // loc_no L-01.
            Site.Sql("erp", "INSERT INTO bas_item_loc (item_no, stockroom, loc_no, loc_default) VALUES (@i, @w, 'L-01', 'Y')", ("i", item), ("w", ware));
            Site.Sql("erp", @"INSERT INTO sub_sof (so_nbr, so_nbr_step, item_no, vendor_id, so_status, so_required_date, so_qty, so_um,
                                  rec_qty, iqc_reject_qty, rec_reject_qty, fin_ware, lot_nbr, naj_steel_no, naj_bar_qty)
                              VALUES (@s, '01', @i, @v, 'OP', now() - interval '1 day', 100, 'PCS', 60, 5, 0, @w, 'LOT1', 'COIL1', 7),
                                     (@s, '02', @i, @v, 'IN', now() - interval '1 day', 50, 'PCS', 0, 0, 0, @w, NULL, 'COIL2', 3),
                                     (@s, '03', @i, @v, 'CL', now() - interval '1 day', 50, 'PCS', 0, 0, 0, @w, NULL, 'COIL2', 3)",
                ("s", so), ("i", item), ("v", vendor), ("w", ware));
            return (vendor, so, item);
        }

        /// <summary> The ERP's one row of subcontract settings; the allowance noissue_extend_qty is 5 </summary>
        private static void SubCtl(string offcutShare, string noissueInv)
        {
            // Every sub_ctl row is deleted first, so the handler reads exactly the one written
            // here.
            Site.Sql("erp", "DELETE FROM sub_ctl; INSERT INTO sub_ctl (naj_offcut_share_yn, noissue_inv_yn, noissue_extend_qty) VALUES (@o, @n, 5)", ("o", offcutShare), ("n", noissueInv));
        }

        private static JsonElement Json(string text) => JsonDocument.Parse(text).RootElement;

        /// <summary> The lines as Queryso_nbrData answers them, numbered as the page numbers them </summary>
        private static JsonArray Lines(Site site, string handler, string ids)
        {
            // ids is a quoted, comma-separated list such as 'SO…01','SO…02'.
            JsonArray rows = JsonNode.Parse(site.Text(handler, ("FunType", "Queryso_nbrData"), ("id", ids))).AsArray();
            for (int i = 0; i < rows.Count; i++)
                rows[i]["index"] = (i + 1).ToString("00");
            return rows;
        }

        private static string Slip(Site site, string handler, JsonArray rows, string vendor, params (string, string)[] more)
        {
            // VendorName is "Vendor " + vendor, which the SV11 save test later finds in sub_recm.
            var form = new (string, string)[] { ("FunType", "SaveRec"), ("RecJson", rows.ToJsonString()), ("VendorID", vendor), ("VendorName", "Vendor " + vendor) };
            // The collection expression appends extra fields, such as naj_offcut_weight, after the
            // base ones.
            return site.Text(handler, [.. form, .. more]);
        }

        [Fact]
        public void BothPagesShowTheSignedInUserAndSendAVisitorToTheSignIn()
        {
            Site site = Site.SignedIn(out string account);
            foreach (string page in new[] { "/M/Pur/ReceiveSub.aspx", "/M/Pur/DirectstorageSub.aspx" })
            {
                string html = site.Text(page);
                Assert.Contains("<span id=\"ctl00_MainContent_lbluser\">Name " + account + "</span>", html);
                Assert.Contains("id=\"ctl00_MainContent_ddlprint\"", html);
                var visitor = new Site().Get(page);
                Assert.Equal(HttpStatusCode.Found, visitor.StatusCode);
                // Compared exactly with the relative path, not just its ending.
                Assert.Equal("/M/index.html", visitor.Headers.Location.OriginalString);
            }
        }

        [Fact]
        public void Sv11ListsTheVendorsOpenLinesWithBarsAndUnitUnderTheirOwnLabels()
        {
            Site site = Site.SignedIn(out _);
            var (vendor, so, _) = Order();

            string table = site.Text(Sv11, ("FunType", "QuerySub"), ("VendorID", vendor), ("PlanRecvDate", Today), ("TableID", "tbSub"), ("KeyList", ""), ("naj_steel_no", ""));
            Assert.Contains("id='tbSub_cde_wait_qty_" + so + "01' style='width:10%; text-align: left'>45</td>", table);
            Assert.Contains("tbSub_tr_" + so + "02", table);
            Assert.DoesNotContain("tbSub_tr_" + so + "03", table);

            // the lines already picked (keyList) drop out; the list labels the bar count 條數 and the unit 單位
            string list = site.Text(Sv11, ("FunType", "Queryso_nbr"), ("vendorId", vendor), ("planRecvDate", Today), ("keyList", "'" + so + "01'"),
                ("toso_nbr", "txtSo"), ("so_nbr_step", "txtStep"), ("naj_steel_no", ""));
            Assert.Contains("$(\"#txtStep\").val(\"02\");", list);
            Assert.DoesNotContain("val(\"01\")", list);
            Assert.Contains("條數</span>&nbsp;0</td>", list);
            Assert.Contains("單位</span>&nbsp;PCS</td>", list);

            // one order, one coil
            string sub = site.Text(Sv11, ("FunType", "Queryso_nbrsub"), ("vendorId", vendor), ("planRecvDate", Today), ("keyList", ""),
                ("toso_nbr", "txtSo"), ("so_nbr_step", "txtStep"), ("so_nbr", so), ("naj_steel_no", "COIL1"));
            Assert.Contains("$(\"#txtStep\").val(\"01\");", sub);
            Assert.DoesNotContain("val(\"02\")", sub);
        }

        [Fact]
        public void Sv11GetRecAddConfirmAndBarCountAnswerTheChosenLines()
        {
            Site site = Site.SignedIn(out _);
            var (_, so, _) = Order();

            // EndIndex "00" makes the rows continue from 00, so they are numbered 01 and 02; {0}
            // in the two function templates is filled per row.
            var rec = Json(site.Text(Sv11, ("FunType", "GetRec"), ("PurIDs", $"'{so}01','{so}02'"), ("TableID", "tbRec"),
                ("CheckBoxFun", "cb(\"{0}\")"), ("ButtonFun", "bt(\"{0}\")"), ("EndIndex", "00")));
            // The answer carries a "json" property holding array text, which is parsed a second
            // time, next to the "html".
            var rows = Json(rec.GetProperty("json").GetString());
            Assert.Equal(2, rows.GetArrayLength());
            Assert.Equal(45m, rows[0].GetProperty("cde_wait_qty").GetDecimal());
            Assert.Equal("L-01", rows[0].GetProperty("loc_no").GetString());
            Assert.Equal("02", rows[1].GetProperty("Index").GetString());
            Assert.Contains("tbRec_tr_" + so + "01", rec.GetProperty("html").GetString());

            var data = Json(site.Text(Sv11, ("FunType", "Queryso_nbrData"), ("id", $"'{so}02'")));
            Assert.Equal("COIL2", Assert.Single(data.EnumerateArray()).GetProperty("naj_steel_no").GetString());

            // With EndIndex "02" the added line is numbered 03.
            var added = Json(site.Text(Sv11, ("FunType", "AddConfirm"), ("Item", data[0].GetRawText()), ("TableID", "tbRec"),
                ("CheckBoxFun", "cb(\"{0}\")"), ("ButtonFun", "bt(\"{0}\")"), ("EndIndex", "02")));
            Assert.Equal("03", Json(added.GetProperty("json").GetString())[0].GetProperty("Index").GetString());
            Assert.StartsWith("<tr id='tbRec_tr_" + so + "02'", added.GetProperty("html").GetString());

            Assert.Equal("7", site.Text(Sv11, ("FunType", "checknaj_bar_qty"), ("id", $"'{so}01'")));
        }

        [Fact]
        public void Sv11ShowsTheDefaultBinOfTheLinesOwnStockroom()
        {
            Site site = Site.SignedIn(out _);
            var (_, so, item) = Order();
            string other = Site.Unique("W");
            // A second stockroom gives the same item another default bin, X-09; the line must
            // still show the bin in its own fin_ware.
            Site.Sql("erp", @"INSERT INTO bas_stockroom (stockroom, loc_ctl) VALUES (@w, 'Y');
                              INSERT INTO bas_item_loc (item_no, stockroom, loc_no, loc_default) VALUES (@i, @w, 'X-09', 'Y')", ("i", item), ("w", other));

            var data = Json(site.Text(Sv11, ("FunType", "Queryso_nbrData"), ("id", $"'{so}01'")));

            Assert.Equal("L-01", Assert.Single(data.EnumerateArray()).GetProperty("loc_no").GetString());
        }

        [Fact]
        public void Sv11OffcutSharingFollowsSubCtl()
        {
            Site site = Site.SignedIn(out _);
            SubCtl("Y", "N");
            // The sub_ctl flag is answered as the text "True" or "False".
            Assert.Equal("True", site.Text(Sv11, ("FunType", "naj_offcut_share_yn")));
            SubCtl("N", "N");
            Assert.Equal("False", site.Text(Sv11, ("FunType", "naj_offcut_share_yn")));
        }

        [Fact]
        public void Sv11SaveRecAnswersTheDaysNextSlipNumber()
        {
            Site site = Site.SignedIn(out string account);
            var (vendor, so, _) = Order();
            JsonArray rows = Lines(site, Sv11, $"'{so}01','{so}02'");
            rows[0]["cde_wait_qty"] = 40;
            rows[0]["naj_bar_qty"] = 7;

            string first = Slip(site, Sv11, rows, vendor, ("naj_offcut_weight", "12.5"));
            string second = Slip(site, Sv11, rows, vendor, ("naj_offcut_weight", "1"));

            // The prefix is "B" plus yyyyMMdd, 9 characters, so Substring(9) is the three-digit
            // counter: after ...012 the next save should give ...013.
            string prefix = "B" + DateTime.Now.ToString("yyyyMMdd");
            Assert.Matches("^" + prefix + @"\d{3}$", first);
            Assert.Equal(prefix + (int.Parse(first.Substring(9)) + 1).ToString("000"), second);
            // Four users saving at the same moment must still get four different numbers.
            string[] together = Site.AtOnce(4, s => Slip(s, Sv11, rows, vendor, ("naj_offcut_weight", "1")));
            Assert.All(together, number => Assert.Matches("^" + prefix + @"\d{3}$", number));
            Assert.Equal(4, together.Distinct().Count());
            // The header holds kind SV11, the vendor name, the signed-in account as modifier, and
            // the first save's offcut weight.
            Assert.Equal("SV11 Vendor " + vendor + " " + account + " 12.5", Site.Scalar("eai",
                "SELECT kind || ' ' || vendor_name || ' ' || modifier || ' ' || naj_offcut_weight FROM sub_recm WHERE rec_nbr = @r", ("r", first)));
            Assert.Equal("0001 40 7 COIL1|0002 50 0 COIL2", Site.Scalar("eai",
                "SELECT string_agg(rec_seq || ' ' || rec_qty || ' ' || naj_bar_qty || ' ' || naj_steel_no, '|' ORDER BY rec_seq) FROM sub_recd WHERE rec_nbr = @r AND kind = 'SV11'", ("r", first)));
        }

        [Fact]
        public void Sv11UpdateRecReplacesTheLinesOfTheSlip()
        {
            Site site = Site.SignedIn(out _);
            var (vendor, so, _) = Order();
            string slip = Slip(site, Sv11, Lines(site, Sv11, $"'{so}01','{so}02'"), vendor, ("naj_offcut_weight", "12.5"));

            var detail = Json(site.Text(Sv11, ("FunType", "getOrderDetailSV11"), ("rec_nbr", slip)));
            JsonArray rows = JsonNode.Parse(detail.GetProperty("json").GetString()).AsArray();
            Assert.Equal(2, rows.Count);
            Assert.Equal("02", (string)rows[1]["Index"]);
            // The header's offcut weight is repeated on each detail row.
            Assert.Equal(12.5m, (decimal)rows[0]["naj_offcut_weight"]);
            Assert.Contains("tbRec_tr_" + so + "02", detail.GetProperty("html").GetString());

            rows.RemoveAt(0);
            rows[0]["cde_wait_qty"] = 33;
            Assert.Equal("true", site.Text(Sv11, ("FunType", "UpdateRec"), ("RecJson", rows.ToJsonString()), ("VendorID", vendor),
                ("VendorName", "v"), ("orderNo", slip), ("naj_offcut_weight", "9")));

            // Only one detail is left, and it keeps rec_seq 0002 rather than being renumbered.
            Assert.Equal("0002 02 33", Site.Scalar("eai", "SELECT string_agg(rec_seq || ' ' || so_seq || ' ' || rec_qty, '|') FROM sub_recd WHERE rec_nbr = @r", ("r", slip)));
            Assert.Equal(9m, Site.Scalar("eai", "SELECT naj_offcut_weight FROM sub_recm WHERE rec_nbr = @r", ("r", slip)));
        }

        [Fact]
        public void Sv14ListsAndLoadsTheVendorsOpenLines()
        {
            Site site = Site.SignedIn(out _);
            var (vendor, so, _) = Order();

            string table = site.Text(Sv14, ("FunType", "QuerySub"), ("VendorID", vendor), ("PlanRecvDate", Today), ("TableID", "tbSub"), ("KeyList", "'" + so + "02'"));
            Assert.Contains("tbSub_tr_" + so + "01", table);
            Assert.DoesNotContain("tbSub_tr_" + so + "02", table);

            string list = site.Text(Sv14, ("FunType", "Queryso_nbr"), ("vendorId", vendor), ("planRecvDate", Today), ("keyList", ""), ("toso_nbr", "txtSo"), ("so_nbr_step", "txtStep"));
            Assert.Contains("待入</span>&nbsp;45</td>", list);
            Assert.DoesNotContain("val(\"03\")", list);
            string sub = site.Text(Sv14, ("FunType", "Queryso_nbrsub"), ("vendorId", vendor), ("planRecvDate", Today), ("keyList", "'" + so + "01'"),
                ("toso_nbr", "txtSo"), ("so_nbr_step", "txtStep"), ("so_nbr", so));
            Assert.Contains("$(\"#txtStep\").val(\"02\");", sub);
            Assert.DoesNotContain("val(\"01\")", sub);

            var data = Json(site.Text(Sv14, ("FunType", "Queryso_nbrData"), ("id", $"'{so}01'")));
            Assert.Equal(vendor, Assert.Single(data.EnumerateArray()).GetProperty("vendor_id").GetString());
            var rec = Json(site.Text(Sv14, ("FunType", "GetRec"), ("PurIDs", $"'{so}01','{so}02'"), ("TableID", "tbRec"),
                ("CheckBoxFun", "cb(\"{0}\")"), ("ButtonFun", "bt(\"{0}\")"), ("EndIndex", "00")));
            Assert.Equal(2, Json(rec.GetProperty("json").GetString()).GetArrayLength());
            Assert.Contains("tbRec_tr_" + so + "0202", rec.GetProperty("html").GetString());

            var added = Json(site.Text(Sv14, ("FunType", "AddConfirm"), ("Item", data[0].GetRawText()), ("TableID", "tbRec"),
                ("CheckBoxFun", "cb(\"{0}\")"), ("ButtonFun", "bt(\"{0}\")"), ("EndIndex", "02")));
            Assert.StartsWith("<li id='tbRec_tr_" + so + "0103'", added.GetProperty("html").GetString());
        }

        [Fact]
        public void Sv14BarCodeLoadsItsOpenLineAndRefusesAFinishedOrUnknownOne()
        {
            Site site = Site.SignedIn(out _);
            var (vendor, so, _) = Order();
            // The barcode is the order number, "00", the two-digit step and a four-digit batch;
            // open therefore loads step 01, batch 0007.
            string open = so + "00" + "01" + "0007", done = so + "00" + "02" + "0008", closed = so + "00" + "03" + "0009";
            Site.Sql("erp", "INSERT INTO naj_pps_pad (bar_code, finish_yn) VALUES (@o, 'N'), (@d, 'Y'), (@c, 'N')", ("o", open), ("d", done), ("c", closed));
            JsonElement Scan(string barcode) => Json(site.Text(Sv14, ("FunType", "BarCode"), ("BarCode", barcode), ("TableID", "tbRec"),
                ("CheckBoxFun", "cb(\"{0}\")"), ("ButtonFun", "bt(\"{0}\")"), ("EndIndex", "01"), ("vendorId", vendor)));

            var scanned = Scan(open);
            var row = Json(scanned.GetProperty("json").GetString())[0];
            // An empty Message means the scan was accepted.
            Assert.Equal("", scanned.GetProperty("Message").GetString());
            Assert.Equal("01", row.GetProperty("so_nbr_step").GetString());
            Assert.Equal(open, row.GetProperty("BarCode").GetString());
            Assert.Equal("0007", row.GetProperty("BatchNo").GetString());

            // Finished pad row, unknown barcode and closed line each get their own message.
            Assert.Equal("此BarCode已做過收料,不可再收料!", Scan(done).GetProperty("Message").GetString());
            Assert.Equal("BarCode  不存在生產規劃排程輔助明細表中!", Scan(Site.Unique("SO") + "00010001").GetProperty("Message").GetString());
            Assert.Equal("BarCode資料不存在", Scan(closed).GetProperty("Message").GetString());
        }

        [Fact]
        public void Sv14NoIssueCheckWarnsWhenTheReceiptNeedsMoreThanIssuedPlusAllowance()
        {
            Site site = Site.SignedIn(out _);
            var (_, so, item) = Order();
            string part = Site.Unique("C");
            // 2 a piece, 150 issued, 5 allowance (sub_ctl), 60 received already: up to 17.5 more may come in
            Site.Sql("erp", "INSERT INTO sub_soi (so_nbr, so_nbr_step, item_no, so_qty, issue_qty, pack_item_yn) VALUES (@s, '01', @c, 200, 150, 'N')", ("s", so), ("c", part));
            Site.Sql("erp", "INSERT INTO inv_bom (assy_no, item_no, qty_per) VALUES (@i, @c, 2)", ("i", item), ("c", part));
            Site.Sql("erp", "INSERT INTO bas_item_planned (item_no, issure_type) VALUES (@c, 'D')", ("c", part));
            // The demand is (received 60 + qty) × qty_per 2, and the limit is issued 150 +
            // allowance 5 = 155.
            string Check(string qty) => site.Text(Sv14, ("FunType", "fw_check_noissue"), ("cde_wait_qty", qty), ("so_nbr", so), ("so_nbr_step", "01"));

            SubCtl("Y", "N");
            // (60 + 17.5) × 2 = 155, which equals the limit, so the check still passes.
            Assert.Equal("", Check("17.5"));
            // (60 + 20) × 2 = 160 is over 155, so the message names the order, the step and the
            // component.
            Assert.Equal($"處理函數fw_check_noissue() \n 委外單號({so})項次(01) \n子件({part})需求量(160)不能大於領料量+寬限(155)! \n", Check("20"));
            SubCtl("Y", "Y");
            // With noissue_inv_yn set to Y, the same 20 passes.
            Assert.Equal("", Check("20"));
        }

        [Fact]
        public void Sv14SaveRecNumbersTheDaysSlipsAndOrderSV14ListsTheUnpostedOnes()
        {
            Site site = Site.SignedIn(out string account);
            var (vendor, so, _) = Order();
            JsonArray rows = Lines(site, Sv14, $"'{so}01'");
            rows[0]["BarCode"] = so + "00010007";

            string first = Slip(site, Sv14, rows, vendor), second = Slip(site, Sv14, rows, vendor);

            // SV14 slips use prefix "A" in the same date-and-counter form as SV11's "B".
            string prefix = "A" + DateTime.Now.ToString("yyyyMMdd");
            Assert.Matches("^" + prefix + @"\d{3}$", first);
            Assert.Equal(prefix + (int.Parse(first.Substring(9)) + 1).ToString("000"), second);
            string[] together = Site.AtOnce(4, s => Slip(s, Sv14, rows, vendor));
            Assert.All(together, number => Assert.Matches("^" + prefix + @"\d{3}$", number));
            Assert.Equal(4, together.Distinct().Count());
            // The detail takes LOT1 from the order line and the full waiting 45 loaded by Lines.
            Assert.Equal("SV14 0001 " + so + "00010007 LOT1 45", Site.Scalar("eai",
                "SELECT kind || ' ' || rec_seq || ' ' || Barcode || ' ' || lot_nbr || ' ' || rec_qty FROM sub_recd WHERE rec_nbr = @r", ("r", first)));

            // Marks the second slip as posted, so OrderSV14 must leave it out.
            Site.Sql("eai", "UPDATE sub_recm SET posted_flag = 'P' WHERE rec_nbr = @r", ("r", second));
            string slips = site.Text(Sv14, ("FunType", "OrderSV14"), ("ordertype", "SV14"), ("moniter", "7"));
            Assert.Contains($"<a onclick=\"GetDetail('{first}');\"", slips);
            Assert.Contains($"<td style='width:30%'>{account}</td>", slips);
            Assert.DoesNotContain(second, slips);
            // Asking for SV11 slips doesn't list this SV14 slip.
            Assert.DoesNotContain(first, site.Text(Sv14, ("FunType", "OrderSV14"), ("ordertype", "SV11"), ("moniter", "47")));
        }

        [Fact]
        public void Sv14UpdateRecReplacesTheLinesAndDeleteRecRemovesTheSlip()
        {
            Site site = Site.SignedIn(out _);
            var (vendor, so, _) = Order();
            JsonArray saved = Lines(site, Sv14, $"'{so}01','{so}02'");
            saved[0]["BarCode"] = so + "00010007";
            string slip = Slip(site, Sv14, saved, vendor);

            var detail = Json(site.Text(Sv14, ("FunType", "getOrderDetailSV14"), ("rec_nbr", slip)));
            JsonArray rows = JsonNode.Parse(detail.GetProperty("json").GetString()).AsArray();
            // BatchNo is taken from the last four digits of the saved barcode.
            Assert.Equal("0007", (string)rows[0]["BatchNo"]);
            Assert.Equal(so + "00010007", (string)rows[0]["BarCode"]);
            Assert.Equal("02", (string)rows[1]["Index"]);
            Assert.Contains("tbRec_tr_" + so + "0202", detail.GetProperty("html").GetString());

            rows.RemoveAt(1);
            rows[0]["cde_wait_qty"] = 12;
            Assert.Equal("true", site.Text(Sv14, ("FunType", "UpdateRec"), ("RecJson", rows.ToJsonString()), ("VendorID", vendor), ("VendorName", "v"), ("orderNo", slip)));
            Assert.Equal("0001 01 12 " + so + "00010007", Site.Scalar("eai",
                "SELECT string_agg(rec_seq || ' ' || so_seq || ' ' || rec_qty || ' ' || Barcode, '|') FROM sub_recd WHERE rec_nbr = @r", ("r", slip)));

            Assert.Equal("true", site.Text(Sv14, ("FunType", "deleteRec"), ("orderNo", slip)));
            // The two counts add up to a long, hence 0L; zero means both header and details are
            // gone.
            Assert.Equal(0L, Site.Scalar("eai", "SELECT (SELECT count(*) FROM sub_recm WHERE rec_nbr = @r) + (SELECT count(*) FROM sub_recd WHERE rec_nbr = @r)", ("r", slip)));
            // Deleting a slip that no longer exists answers "false".
            Assert.Equal("false", site.Text(Sv14, ("FunType", "deleteRec"), ("orderNo", slip)));
        }
    }
}
