/*
 * Drives the purchase-receiving handler end to end. Each test seeds the erp and eai databases
 * through Site.Sql, signs in with Site.SignedIn, posts FunType requests through Call and checks
 * the text, script, html or JSON that comes back. Order builds a vendor, an open purchase order,
 * an item, a stockroom and a default bin, and Line adds order lines to it. The grid answers carry
 * their rows as a JSON string inside a JSON object, which Rows unpacks. Save chains GetRec into
 * SaveRec to create an unposted RV11 slip that later steps list, reopen, update or delete.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Xunit;

namespace Web.Tests
{
    /// <summary> Purchase receiving RV11 and the upkeep of unposted slips (ReceivePur.aspx, ReceivePur.ashx) </summary>
    public class ReceivePurTests
    {
        /// <summary>
        /// Read once when the class is first used, so every date a test seeds and every date it
        /// expects share one midnight base.
        /// </summary>
        private static readonly DateTime Today = DateTime.Today;

        /// <summary> A vendor with an open purchase order; an item of type R with a default bin in a stockroom with bins </summary>
        private class Order
        {
            /// <summary>
            /// Each key comes from Site.Unique with its own prefix; the tests filter and match on
            /// these keys, for example QueryVendor gets the vendor key from its third character on.
            /// </summary>
            public string Vendor = Site.Unique("V"), Pur = Site.Unique("P"), Item = Site.Unique("I"), Stockroom = Site.Unique("S"), Bin = Site.Unique("L");

            /// <summary>
            /// Inserts the master rows in this order: the vendor, whose brief name 'B' plus the key
            /// is what Save and the IsVendor check expect; an open ('OP') order header; an item
            /// without lot control and its planning row of type R; a stockroom with bin control
            /// 'Y'; and the bin, both as the item's default location and as a stockroom bin.
            /// </summary>
            public Order()
            {
                Site.Sql("erp", "INSERT INTO bas_vendor_master (vendor_id, vendor_name_brief, vendor_name) VALUES (@v, 'B' || @v, 'N' || @v)", ("v", Vendor));
                Site.Sql("erp", "INSERT INTO pur_purchase_master (pur_nbr, vendor_id, pur_head_status) VALUES (@p, @v, 'OP')", ("p", Pur), ("v", Vendor));
                Site.Sql("erp", "INSERT INTO bas_item_master (item_no, item_name, item_spk, lot_ctl) VALUES (@i, 'name ' || @i, 'spec ' || @i, 'N')", ("i", Item));
                Site.Sql("erp", "INSERT INTO bas_item_planned (item_no, required_operater) VALUES (@i, 'R')", ("i", Item));
                Site.Sql("erp", "INSERT INTO bas_stockroom (stockroom, stockroom_name, loc_ctl) VALUES (@s, 'room ' || @s, 'Y')", ("s", Stockroom));
                Site.Sql("erp", "INSERT INTO bas_item_loc (item_no, stockroom, loc_no, loc_default, loc_desc) VALUES (@i, @s, @l, 'Y', 'bin ' || @l)", ("i", Item), ("s", Stockroom), ("l", Bin));
                Site.Sql("erp", "INSERT INTO bas_stockroom_loc (stockroom, loc_no, loc_desc) VALUES (@s, @l, 'bin ' || @l)", ("s", Stockroom), ("l", Bin));
            }

            /// <summary>
            /// Adds an open line to this order in unit PCS and the order's stockroom, with no
            /// receiving rejects. rec and iqcReject set what is already received and rejected at
            /// inspection, allowCtl and allow set the overage rule, and item replaces the order's
            /// item when given.
            /// </summary>
            public void Line(string seq, decimal qty, DateTime plan, decimal rec = 0, decimal iqcReject = 0, string allowCtl = "N", decimal allow = 0, string item = null)
            {
                Site.Sql("erp", "INSERT INTO pur_purchase_detail (pur_nbr, pur_seq, item_no, pur_qty, pur_unit, stockroom, rec_qty, iqc_reject_qty, rec_reject_qty, plan_recv_date, pur_detail_status, rs_type, allow_qty_ctl, overage_allow) VALUES (@p, @s, @i, @q, 'PCS', @st, @r, @ir, 0, @d, 'OP', 'R', @ac, @a)",
                    ("p", Pur), ("s", seq), ("i", item ?? Item), ("q", qty), ("st", Stockroom), ("r", rec), ("ir", iqcReject), ("d", plan), ("ac", allowCtl), ("a", allow));
            }
        }

        /// <summary>
        /// Posts to the receiving handler with FunType first and the given fields after it, and
        /// returns the answer body as text.
        /// </summary>
        private static string Call(Site site, string funType, params (string, string)[] form)
        {
            return site.Text("/M/Pur/ashx/ReceivePur.ashx", new[] { ("FunType", funType) }.Concat(form).ToArray());
        }

        /// <summary>
        /// Keeps hours and minutes, so a cut-off such as Today.AddHours(15) reaches the handler at
        /// 15:00 and not at midnight.
        /// </summary>
        private static string Date(DateTime date)
        {
            return date.ToString("yyyy-MM-dd HH:mm");
        }

        /// <summary> The grid's answer {json, html}: its rows </summary>
        private static JsonArray Rows(string answer)
        {
            // The 'json' member is a string, not an array, so it is parsed a second time: an
            // answer shaped {"json":"[{...}]","html":"..."} yields the array held inside the
            // string.
            return JsonNode.Parse(JsonNode.Parse(answer)["json"].GetValue<string>()).AsArray();
        }

        private static string Grid(Site site, string funType, string ids, string endIndex = "0", params (string, string)[] more)
        {
            // Sends fixed grid fields: table id tbRec, script templates whose {0} is filled per
            // row, and EndIndex, the last index already on the grid ("0" for an empty one). more
            // is appended after them, as GetRecSort does with Sort.
            return Call(site, funType, new[] { ("PurIDs", ids), ("TableID", "tbRec"), ("CheckBoxFun", "cb(\"{0}\")"), ("ButtonFun", "bt(\"{0}\")"), ("EndIndex", endIndex) }.Concat(more).ToArray());
        }

        private static string Save(Site site, Order o, params string[] seqs)
        {
            // Builds PurIDs from quoted order-plus-sequence keys, so seqs "1","2" give
            // 'P…1','P…2', and passes the rows GetRec returns unchanged; each line is therefore
            // received at the quantity GetRec proposes.
            string rows = Rows(Grid(site, "GetRec", string.Join(",", seqs.Select(s => "'" + o.Pur + s + "'")))).ToJsonString();
            // VendorName matches the brief name Order inserts. The answer is the new slip number,
            // which the other tests list, reopen, update and delete.
            return Call(site, "SaveRec", ("RecJson", rows), ("VendorID", o.Vendor), ("VendorName", "B" + o.Vendor));
        }

        /// <summary> The part of a table's html that holds the row of this key </summary>
        private static string Row(string html, string table, string key)
        {
            // The trailing quote in the match keeps key …1 from also matching …12 or …13. Single
            // throws when the key's row is absent or repeated, and that fails the test.
            return html.Split("<tr id='" + table + "_tr_").Single(r => r.StartsWith(key + "'"));
        }

        [Fact]
        public void ThePageGreetsTheSignedInUserAndSendsOthersToSignIn()
        {
            Site site = Site.SignedIn(out string account);

            // A signed-in client sees its account's greeting, while a fresh Site with no session
            // is redirected to the mobile index.
            Assert.Contains("Name " + account, site.Text("/M/Pur/ReceivePur.aspx"));
            Assert.Equal("/M/index.html", new Site().Get("/M/Pur/ReceivePur.aspx").Headers.Location.OriginalString);
        }

        [Fact]
        public void TheChecksAnswerWhetherOrdersVendorsStockroomsAndBinsExist()
        {
            Order o = new Order();
            o.Line("1", 10, Today.AddDays(-2));
            Site site = Site.SignedIn(out _);

            // Answers True while the header is open ('OP') and False once the same order is set to
            // 'CL'.
            Assert.Equal("True", Call(site, "IsExistPurNbr", ("PurNbr", o.Pur)));
            Site.Sql("erp", "UPDATE pur_purchase_master SET pur_head_status = 'CL' WHERE pur_nbr = @p", ("p", o.Pur));
            Assert.Equal("False", Call(site, "IsExistPurNbr", ("PurNbr", o.Pur)));
            Assert.Equal("B" + o.Vendor, Call(site, "IsVendor", ("VendorID", o.Vendor)));
            // An unknown vendor gives an empty answer rather than False.
            Assert.Equal("", Call(site, "IsVendor", ("VendorID", o.Vendor + "x")));
            // enableLocNo follows the stockroom's loc_ctl, which Order sets to 'Y'; a missing
            // stockroom reports false for both.
            Assert.Equal("{\"isExist\":true,\"enableLocNo\":true}", Call(site, "IsExistStockroom", ("Stockroom", o.Stockroom)));
            Assert.Equal("{\"isExist\":false,\"enableLocNo\":false}", Call(site, "IsExistStockroom", ("Stockroom", o.Stockroom + "x")));
            // IsExistLocNo needs item, stockroom and bin together as in bas_item_loc, so changing
            // only the item fails; IsExistLocNo2 and checkLocNo look at the bin without an item.
            Assert.Equal("True", Call(site, "IsExistLocNo", ("Stockroom", o.Stockroom), ("ItemNo", o.Item), ("LocNo", o.Bin)));
            Assert.Equal("False", Call(site, "IsExistLocNo", ("Stockroom", o.Stockroom), ("ItemNo", o.Item + "x"), ("LocNo", o.Bin)));
            Assert.Equal("True", Call(site, "IsExistLocNo2", ("LocNo", o.Bin)));
            Assert.Equal("False", Call(site, "IsExistLocNo2", ("LocNo", o.Bin + "x")));
            Assert.Equal("True", Call(site, "checkLocNo", ("stockroom", o.Stockroom), ("loc_no", o.Bin)));
            Assert.Equal("False", Call(site, "checkLocNo", ("stockroom", o.Stockroom), ("loc_no", o.Bin + "x")));
            // The header is reopened before the last call, leaving the order as Order made it.
            // getplan_recv_date takes the order number and sequence joined as one ID and answers
            // the plan date without its time.
            Site.Sql("erp", "UPDATE pur_purchase_master SET pur_head_status = 'OP' WHERE pur_nbr = @p", ("p", o.Pur));
            Assert.Equal(Today.AddDays(-2).ToString("yyyy-MM-dd"), Call(site, "getplan_recv_date", ("ID", o.Pur + "1")));
        }

        [Fact]
        public void PickListsOfferVendorsOrderLinesStockroomsUnitsAndBins()
        {
            Order o = new Order();
            o.Line("1", 10, Today.AddHours(10));
            o.Line("2", 10, Today.AddHours(16));
            o.Line("3", 10, Today.AddHours(9));
            string unit = Site.Unique("U");
            Site.Sql("erp", "INSERT INTO bas_item_unit (item_unit, item_unit_name) VALUES (@u, 'unit ' || @u)", ("u", unit));
            Site site = Site.SignedIn(out _);

            // QueryVendor matches on part of the key. It answers script that fills the target box
            // with the id and the label with the brief name.
            Assert.Contains("$(\"#txtV\").val(\"" + o.Vendor + "\");$(\"#lblV\").text(\"B" + o.Vendor + "\");",
                Call(site, "QueryVendor", ("Filter", o.Vendor.Substring(2)), ("ToVendorID", "txtV"), ("ToVendorName", "lblV")));
            // a cut-off at 15:00 keeps its hour: the line due at 10:00 is in, the one due at 16:00 is not
            string seqs = Call(site, "QueryPurSeq", ("ToPurSeq", "txtSeq"), ("VendorID", o.Vendor), ("PurNbr", o.Pur), ("PlanRecvDate", Date(Today.AddHours(15))), ("KeyList", ""));
            Assert.Contains("$(\"#txtSeq\").val(\"1\")", seqs);
            Assert.DoesNotContain("$(\"#txtSeq\").val(\"2\")", seqs);
            string lines = Call(site, "Queryrec_nbr", ("VendorID", o.Vendor), ("PlanRecvDate", Date(Today.AddHours(15))), ("KeyList", "'" + o.Pur + "3'"));
            Assert.Contains("$(\"#txtPurNbr\").val(\"" + o.Pur + "\"); $(\"#txtPurSeq\").val(\"1\")", lines);
            Assert.DoesNotContain("$(\"#txtPurSeq\").val(\"3\")", lines);
            // With loc_ctl 'Y', the stockroom pick also enables the bin box and the sloc control.
            Assert.Contains("$(\"#room\").val(\"" + o.Stockroom + "\");$(\"#loc\").textinput(\"enable\");$(\"#sloc\").removeClass(\"ui-disabled\");",
                Call(site, "QueryStockroom", ("ToStockroom", "room"), ("ToLocNo", "loc"), ("ToSLocNo", "sloc")));
            Assert.Contains("$(\"#unit\").val(\"" + unit + "\");", Call(site, "QueryUnit", ("ToUnit", "unit")));
            // QueryLocNo offers the item's bins in the stockroom and writes the choice into the
            // box named by itemName.
            Assert.Contains("$(\"#bin\").val(\"" + o.Bin + "\");", Call(site, "QueryLocNo", ("itemName", "bin"), ("Stockroom", o.Stockroom), ("item_no", o.Item)));
        }

        [Fact]
        public void OrderLinesComeAsATableAndOneLineAsJson()
        {
            Order o = new Order();
            o.Line("1", 100, Today, rec: 60, iqcReject: 5);
            o.Line("2", 10, Today);
            o.Line("3", 10, Today.AddDays(5));
            Site site = Site.SignedIn(out _);

            string table = Call(site, "QueryPur", ("VendorID", o.Vendor), ("PlanRecvDate", Date(Today.AddDays(1))), ("TableID", "tbPur"), ("KeyList", "'" + o.Pur + "2'"));
            Assert.StartsWith("<table id='tbPur'", table);
            Assert.Contains("tbPur_tr_" + o.Pur + "1'", table);
            Assert.DoesNotContain("tbPur_tr_" + o.Pur + "2'", table);
            Assert.DoesNotContain("tbPur_tr_" + o.Pur + "3'", table);

            // the line to receive: what is still due, in the item's default bin
            JsonNode line = JsonNode.Parse(Call(site, "GetOneRec", ("VendorID", o.Vendor), ("PurNbr", o.Pur), ("PurSeq", "1"))).AsArray().Single();
            // Due is ordered minus received plus rejected at inspection: 100 - 60 + 5 = 45.
            // getOldRecQty reports the same amount as wait_qty.
            Assert.Equal(45m, line["rec_qty"].GetValue<decimal>());
            Assert.Equal(o.Bin, line["loc_no"].GetValue<string>());
            Assert.Equal(45m, JsonNode.Parse(Call(site, "getOldRecQty", ("vendorId", o.Vendor), ("PurNbr", o.Pur), ("PurSeq", "1")))[0]["wait_qty"].GetValue<decimal>());
        }

        [Fact]
        public void TheGridShowsThePickedLinesAndAddsAConfirmedOne()
        {
            Order o = new Order();
            o.Line("1", 10, Today);
            o.Line("2", 20, Today);
            Site site = Site.SignedIn(out _);

            // With EndIndex "0" the rows are numbered from 1, in sequence order.
            string grid = Grid(site, "GetRec", "'" + o.Pur + "1','" + o.Pur + "2'");
            Assert.StartsWith("<table id='tbRec'", JsonNode.Parse(grid)["html"].GetValue<string>());
            Assert.Equal(new[] { "1", "2" }, Rows(grid).Select(r => r["pur_seq"].GetValue<string>()));
            Assert.Equal(new[] { "1", "2" }, Rows(grid).Select(r => r["Index"].GetValue<string>()));

            JsonNode item = JsonNode.Parse(Call(site, "GetOneRec", ("VendorID", o.Vendor), ("PurNbr", o.Pur), ("PurSeq", "2")))[0];
            // The edited quantity of the confirmed line is carried into its grid row unchanged.
            item["rec_qty"] = 7;
            // AddConfirm numbers the new row one past EndIndex and keeps its width, so "02" gives
            // "03". Its html is a lone row, not a table.
            string added = Call(site, "AddConfirm", ("Item", item.ToJsonString()), ("TableID", "tbRec"), ("CheckBoxFun", "cb(\"{0}\")"), ("ButtonFun", "bt(\"{0}\")"), ("EndIndex", "02"));
            Assert.StartsWith("<tr id='tbRec_tr_" + o.Pur + "2'>", JsonNode.Parse(added)["html"].GetValue<string>());
            JsonNode row = Rows(added).Single();
            Assert.Equal("03", row["Index"].GetValue<string>());
            Assert.Equal(7, row["rec_qty"].GetValue<int>());
        }

        [Fact]
        public void ASavedSlipIsListedReopenedAndDeleted()
        {
            Order o = new Order();
            o.Line("1", 10, Today);
            o.Line("2", 20, Today);
            string posted = Site.Unique("Z");
            // A posted ('P') RV11 slip, which the unposted list must leave out.
            Site.Sql("eai", "INSERT INTO pur_rec_mst (kind, rec_nbr, keyin_date, modify_date, posted_flag) VALUES ('RV11', @n, now(), now(), 'P')", ("n", posted));
            Site site = Site.SignedIn(out string account);

            string nbr = Save(site, o, "1", "2");
            string list = Call(site, "OrderRV11");
            // Each listed slip calls GetDetail with its number and its key-in day, and the account
            // that saved it appears too.
            Assert.Contains("GetDetail('" + nbr + "','" + Today.ToString("yyyy-MM-dd") + "');", list);
            Assert.Contains(account, list);
            Assert.DoesNotContain(posted, list);

            string detail = Call(site, "getOrderDetailRV11", ("rec_nbr", nbr));
            Assert.Contains("<table id='tbRec'", JsonNode.Parse(detail)["html"].GetValue<string>());
            // Rows are sorted as strings before comparing, so the answer's row order does not
            // matter. Each line comes back at its full ordered quantity, as GetRec proposed it.
            Assert.Equal(new[] { "1:10:1", "2:20:2" }, Rows(detail).Select(r => r["pur_seq"] + ":" + r["rec_qty"].GetValue<decimal>().ToString("0") + ":" + r["Index"]).OrderBy(s => s));
            Assert.All(Rows(detail), r => Assert.Equal(o.Vendor, r["vendor_id"].GetValue<string>()));

            // Deleting removes the detail rows and drops the slip from the list; a second delete
            // of the same number answers false.
            Assert.Equal("true", Call(site, "deleteRec", ("orderNo", nbr)));
            Assert.Equal(0L, Site.Scalar("eai", "SELECT count(*) FROM pur_rec_detail WHERE rec_nbr = @n", ("n", nbr)));
            Assert.DoesNotContain(nbr, Call(site, "OrderRV11"));
            Assert.Equal("false", Call(site, "deleteRec", ("orderNo", nbr)));
        }

        [Fact]
        public void UnpostedRV14AndRV13SlipsAreListedAndReopened()
        {
            string rv14 = Site.Unique("B"), rv13 = Site.Unique("C"), posted = Site.Unique("B");
            // One RV14 slip has no posted flag and one RV13 slip has 'N'. Both are expected in the
            // unposted lists, while the RV14 slip flagged 'P' is not.
            Site.Sql("eai", @"INSERT INTO pur_rec_mst (kind, rec_nbr, keyin_date, vendor_id, modify_date, posted_flag)
                              VALUES ('RV14', @a, now(), 'V14', now(), NULL), ('RV13', @b, now(), 'V13', now(), 'N'), ('RV14', @p, now(), 'V14', now(), 'P')",
                ("a", rv14), ("b", rv13), ("p", posted));
            // The RV13 line refers to document R1, sequence 3, which the detail grid joins into
            // its row key R13.
            Site.Sql("eai", @"INSERT INTO pur_rec_detail (kind, rec_nbr, rec_seq, pur_nbr, pur_seq, doc_nbr, doc_seq, item_no, lot_nbr, rec_unit, rec_qty, wait_qty)
                              VALUES ('RV14', @a, '001', 'P1', '1', 'P1', '1', 'I1', 'LOT1', 'PCS', 5, 5), ('RV13', @b, '001', 'P1', '1', 'R1', '3', 'I1', NULL, 'PCS', 2, 8)",
                ("a", rv14), ("b", rv13));
            Site site = Site.SignedIn(out _);

            string list14 = Call(site, "OrderRV14");
            // Unlike the RV11 list, these lists pass GetDetail only the slip number.
            Assert.Contains("GetDetail('" + rv14 + "');", list14);
            Assert.DoesNotContain(posted, list14);
            Assert.Contains("GetDetail('" + rv13 + "');", Call(site, "OrderRV13"));

            JsonNode line14 = Rows(Call(site, "getOrderDetailRV14", ("rec_nbr", rv14))).Single();
            // The reopened RV14 line carries lot control Y, its lot number, index 1 and the slip's
            // vendor.
            Assert.Equal("Y LOT1 1 V14", line14["lot_ctl"] + " " + line14["lot_nbr"] + " " + line14["Index"] + " " + line14["vendor_id"]);
            string detail13 = Call(site, "getOrderDetailRV13", ("rec_nbr", rv13));
            Assert.Contains("tbRec_tr_R13'", JsonNode.Parse(detail13)["html"].GetValue<string>());
            JsonNode line13 = Rows(detail13).Single();
            // For RV13, the stored wait_qty 8 comes back as check_qty and the stored rec_qty 2 as
            // return_qty.
            Assert.Equal(new[] { 8m, 2m }, new[] { line13["check_qty"].GetValue<decimal>(), line13["return_qty"].GetValue<decimal>() });
        }

        [Fact]
        public void OverReceiptIsRefusedBeyondTheOrdersAllowance()
        {
            Order o = new Order();
            o.Line("1", 100, Today, rec: 60, iqcReject: 5, allowCtl: "Y", allow: 10);
            o.Line("2", 100, Today, allowCtl: "N", allow: 10);
            Site site = Site.SignedIn(out _);
            // The handler answers a JSON string, so it is deserialized to get the bare True or
            // message.
            string Check(string seq, string qty) => JsonSerializer.Deserialize<string>(Call(site, "checkRecQty", ("PurNbr", o.Pur), ("PurSeq", seq), ("RecQty", qty)));

            // 100 ordered + 10 % allowed, 60 received of which 5 rejected: 55 more may come
            Assert.Equal("True", Check("1", "55"));
            // 56 more would make 55 + 56 = 111 counted against the limit of 110.
            Assert.Equal("*錯誤* 實收數量(111)>採購允收數量(110) 允收10%!!", Check("1", "56"));
            // without the allowance control the order's quantity is the limit
            Assert.Equal("True", Check("2", "100"));
            Assert.StartsWith("*錯誤* 實收數量(101)>採購允收數量(100)", Check("2", "101"));
            // An unknown sequence gets the not-found message instead of True or a quantity error.
            Assert.Equal("檢查資料不存在，請確認採購單號和採購序號是否正確!", Check("9", "1"));
        }

        [Fact]
        public void AUnitOtherThanTheOrdersConvertsByItsRate()
        {
            Order o = new Order();
            o.Line("1", 10, Today);
            // Registers BOX as a purchase unit of the item at a rate of 12.
            Site.Sql("erp", "INSERT INTO bas_item_pur (item_no, pur_unit, pur_unit_rate) VALUES (@i, 'BOX', 12)", ("i", o.Item));
            Site site = Site.SignedIn(out _);
            JsonNode Unit(string unit) => JsonNode.Parse(Call(site, "IsExistUnit", ("PurNbr", o.Pur), ("PurSeq", "1"), ("ItemNo", o.Item), ("Unit", unit)));

            // recQty is -1 both for the order's own unit PCS and for KG, which has no rate; BOX
            // answers its rate 12. KG's answer also carries a message naming the unit.
            Assert.Equal(-1m, Unit("PCS")["recQty"].GetValue<decimal>());
            Assert.Equal(12m, Unit("BOX")["recQty"].GetValue<decimal>());
            JsonNode none = Unit("KG");
            Assert.Equal(-1m, none["recQty"].GetValue<decimal>());
            Assert.StartsWith("單位KG與採購單位", none["msg"].GetValue<string>());
        }

        [Fact]
        public void ItemsOfTypeRDueMoreThanThreeWorkingDaysAheadAreBlocked()
        {
            // the standard calendar: every day works but tomorrow, so the third working day is in three days
            string calendar = Site.Unique("C");
            // pps_ctl names the standard calendar for the whole database, so it is emptied first
            // to leave this test's calendar as its one row.
            Site.Sql("erp", "DELETE FROM pps_ctl");
            Site.Sql("erp", "INSERT INTO pps_ctl (std_calendar_id) VALUES (@c)", ("c", calendar));
            // Covers yesterday through twenty days ahead, with tomorrow at 0 hours and every other
            // day at 8.
            Site.Sql("erp", @"INSERT INTO bas_calendar_detail SELECT @c, d, CASE WHEN d = current_date + 1 THEN 0 ELSE 8 END, 'day'
                              FROM generate_series(current_date - 1, current_date + 20, interval '1 day') d", ("c", calendar));
            Order o = new Order();
            string other = Site.Unique("I");
            // A second item whose planning type is N rather than R, so the three-day rule is
            // expected not to apply to it.
            Site.Sql("erp", "INSERT INTO bas_item_master (item_no, item_name, item_spk, lot_ctl) VALUES (@i, 'name ' || @i, '', 'N'); INSERT INTO bas_item_planned (item_no, required_operater) VALUES (@i, 'N')", ("i", other));
            o.Line("1", 10, Today.AddDays(3));
            o.Line("2", 10, Today.AddDays(4));
            o.Line("3", 10, Today.AddDays(4), item: other);
            Site site = Site.SignedIn(out _);
            (string, string)[] form = { ("VendorID", o.Vendor), ("PlanRecvDate", Date(Today.AddDays(10))), ("TableID", "tbPur"), ("KeyList", ""), ("checkAll", "all('{0}')"), ("checkeach", "one(\"{0}\")") };

            // Each row shows true when the line may be received and false when it is blocked. The
            // plan cut-off in ten days covers all three lines.
            string table = Call(site, "QueryPur3Day", form);
            // the select-all script keeps its quotes inside the single-quoted onclick
            Assert.Contains("<input id='tbPur_all' type='checkbox' onclick='all(&#39;tbPur&#39;)'>", table);
            Assert.Contains(">true<", Row(table, "tbPur", o.Pur + "1"));
            Assert.Contains(">false<", Row(table, "tbPur", o.Pur + "2"));
            Assert.Contains(">true<", Row(table, "tbPur", o.Pur + "3"));

            string found = Call(site, "QueryPur3DayQS", form.Concat(new[] { ("pur_nbr", o.Pur.Substring(1)), ("item_no", other), ("data_sort", "PLAN_RECV_DATE") }).ToArray());
            Assert.Contains(">true<", Row(found, "tbPur", o.Pur + "3"));
            Assert.DoesNotContain("tbPur_tr_" + o.Pur + "1'", found);
        }

        [Fact]
        public void SlipNumbersRunAPlusTheDatePlusThreeDigitsWithinADay()
        {
            string day = DateTime.Now.ToString("yyyyMMdd");
            // A posted slip numbered with yesterday's date and 900; ON CONFLICT lets the test run
            // again without a duplicate-key failure.
            Site.Sql("eai", "INSERT INTO pur_rec_mst (kind, rec_nbr, keyin_date, modify_date, posted_flag) VALUES ('RV11', @n, now(), now(), 'P') ON CONFLICT DO NOTHING", ("n", "A" + DateTime.Now.AddDays(-1).ToString("yyyyMMdd") + "900"));
            Order o = new Order();
            o.Line("1", 10, Today);
            Site site = Site.SignedIn(out _);

            string first = Save(site, o, "1"), second = Save(site, o, "1");

            Assert.Matches("^A" + day + @"\d{3}$", first);
            // Substring(9) skips the A and the eight date digits. Today's number below 900 shows
            // that yesterday's slips do not feed today's count.
            Assert.True(int.Parse(first.Substring(9)) < 900);
            // Two saves in a row take consecutive numbers.
            Assert.Equal(int.Parse(first.Substring(9)) + 1, int.Parse(second.Substring(9)));

            // Four saves through Site.AtOnce must still get today's form and four different
            // numbers.
            string[] together = Site.AtOnce(4, s => Save(s, o, "1"));
            Assert.All(together, number => Assert.Matches("^A" + day + @"\d{3}$", number));
            Assert.Equal(4, together.Distinct().Count());
        }

        [Fact]
        public void UpdateRecReplacesTheSlipsLines()
        {
            Order o = new Order();
            o.Line("1", 10, Today);
            o.Line("2", 20, Today);
            // Saved by one account and edited by another, so the modifier check can tell them
            // apart.
            string nbr = Save(Site.SignedIn(out _), o, "1", "2");
            Site site = Site.SignedIn(out string editor);
            JsonArray kept = new JsonArray(Rows(Call(site, "getOrderDetailRV11", ("rec_nbr", nbr))).Where(r => r["pur_seq"].GetValue<string>() == "2").Select(r => r.DeepClone()).ToArray());
            kept[0]["rec_qty"] = 3;

            Assert.Equal("true", Call(site, "UpdateRec", ("RecJson", kept.ToJsonString()), ("VendorID", o.Vendor), ("VendorName", "x"), ("orderNo", nbr)));

            Assert.Equal(1L, Site.Scalar("eai", "SELECT count(*) FROM pur_rec_detail WHERE rec_nbr = @n", ("n", nbr)));
            Assert.Equal("2 3 002", Site.Scalar("eai", "SELECT pur_seq || ' ' || rec_qty || ' ' || rec_seq FROM pur_rec_detail WHERE rec_nbr = @n", ("n", nbr)));
            // The header records the editing account as modifier.
            Assert.Equal(editor, Site.Scalar("eai", "SELECT modifier FROM pur_rec_mst WHERE rec_nbr = @n", ("n", nbr)));
        }

        [Fact]
        public void GetRecSortListsTheLinesInTheOrderGiven()
        {
            Order o = new Order();
            // Twelve lines, so that two-digit sequences appear and a text sort would misplace
            // them.
            string[] seqs = Enumerable.Range(1, 12).Select(i => i.ToString()).ToArray();
            foreach (string seq in seqs)
                o.Line(seq, 10, Today);
            Site site = Site.SignedIn(out _);
            string[] given = seqs.Reverse().ToArray();
            // Sort is a JSON array of {Key} objects in the wanted order: the order number plus 12,
            // then 11, down to 1.
            string sort = JsonSerializer.Serialize(given.Select(s => new { Key = o.Pur + s }));

            string answer = Grid(site, "GetRecSort", string.Join(",", seqs.Select(s => "'" + o.Pur + s + "'")), "0", ("Sort", sort));

            // ranks are numbers: 10 and 11 come after 2
            Assert.Equal(given, Rows(answer).Select(r => r["pur_seq"].GetValue<string>()));
        }
    }
}
