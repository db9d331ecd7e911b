/*
 * Drives the RV14 direct storage and RV13 inspection return handlers through a signed-in Site.
 * Purchase and Receipt seed open purchases and receipts in the erp database, the handlers are
 * called by FunType, and answers are read either as HTML fragments or as a {json, html} pair.
 * Listing calls share the form fields built by Table and number their rows with three-digit Index
 * values after EndIndex. Saves are checked in the eai database through pur_rec_mst and the
 * flattened lines that Details returns, with the line JSON made by Rv14Lines and Rv13Lines.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Web.Tests
{
    /// <summary> Direct storage with lots RV14 (DirectstoragePur) and inspection return RV13 (ReturnReceivePur) </summary>
    public class DirectstorageReturnPurTests
    {
        private const string Rv14 = "/M/Pur/ashx/DirectstoragePur.ashx", Rv13 = "/M/Pur/ashx/ReturnReceiverPur.ashx";
        /// <summary>
        /// Read once when the class loads and used as the date part of the expected slip numbers.
        /// </summary>
        private static readonly string Today = DateTime.Now.ToString("yyyyMMdd");

        /// <summary> An open purchase of a new item in a new stockroom with bins: each line 10 ordered, 2 received </summary>
        private static string Purchase(out string item, params string[] seqs)
        {
            // Handlers key a purchase line by pur_nbr followed by pur_seq with nothing between,
            // which is how the tests build PurIDs and Sort keys from the returned number.
            string pur = Site.Unique("P"), room = Site.Unique("S");
            item = Site.Unique("I");
            Site.Sql("erp", "INSERT INTO bas_item_master (item_no, item_name, item_spk, lot_ctl) VALUES (@i, 'Bolt', 'M6x20', 'Y')", ("i", item));
            Site.Sql("erp", "INSERT INTO bas_stockroom (stockroom, loc_ctl) VALUES (@s, 'Y')", ("s", room));
            Site.Sql("erp", "INSERT INTO bas_item_loc (item_no, stockroom, loc_no, loc_default) VALUES (@i, @s, 'L01', 'Y')", ("i", item), ("s", room));
            Site.Sql("erp", "INSERT INTO pur_purchase_master (pur_nbr, vendor_id, pur_head_status) VALUES (@p, 'V1', 'OP')", ("p", pur));
            foreach (string seq in seqs)
                Site.Sql("erp", @"INSERT INTO pur_purchase_detail (pur_nbr, pur_seq, item_no, pur_qty, pur_unit, stockroom, plan_recv_date, rec_qty,
                                  iqc_reject_qty, rec_reject_qty, overage_allow, allow_qty_ctl, pur_detail_status, rs_type)
                                  VALUES (@p, @q, @i, 10, 'PCS', @s, '2024-01-01', 2, 0, 0, 0, 'N', 'OP', 'R')", ("p", pur), ("q", seq), ("i", item), ("s", room));
            return pur;
        }

        /// <summary> A receipt (class 1, type 1, IV04) of the vendor: line 1 of 10 has 3 accepted and 2.25 rejected, so 4.8
        /// (rounded) awaits inspection; line 2 is fully inspected, line 3 cancelled, line 4 of another transaction </summary>
        private static string Receipt(string vendor, out string item)
        {
            string rec = Site.Unique("R");
            item = Site.Unique("I");
            // Stockroom A is shared by every receipt and inserted only when missing, so repeated
            // calls add no duplicate row.
            Site.Sql("erp", "INSERT INTO bas_stockroom (stockroom, loc_ctl) SELECT 'A', 'Y' WHERE NOT EXISTS (SELECT 1 FROM bas_stockroom WHERE stockroom = 'A')");
            Site.Sql("erp", "INSERT INTO bas_item_master (item_no, item_name, item_spk) VALUES (@i, 'Wire', '2mm')", ("i", item));
            Site.Sql("erp", "INSERT INTO bas_item_loc (item_no, stockroom, loc_no, loc_default) VALUES (@i, 'A', 'L02', 'Y')", ("i", item));
            Site.Sql("erp", "INSERT INTO pur_receive_master (kind, rec_nbr, rec_class, rec_type, vendor_id) VALUES ('RV11', @r, '1', '1', @v)", ("r", rec), ("v", vendor));
            Site.Sql("erp", @"INSERT INTO pur_receive_detail (kind, rec_nbr, rec_seq, rs_type, item_no, rec_unit, rec_qty, stockroom, pur_nbr, pur_seq,
                              iqc_acpt_qty, iqc_reject_qty, rec_detail_status, transaction_code)
                              VALUES ('RV11', @r, '1', 'R', @i, 'KG', 10, 'A', 'P1', '1', 3, 2.25, 'OP', 'IV04'),
                                     ('RV11', @r, '2', 'R', @i, 'KG', 5, 'A', 'P1', '2', 5, 0, 'OP', 'IV04'),
                                     ('RV11', @r, '3', 'R', @i, 'KG', 5, 'A', 'P1', '3', 0, 0, 'CA', 'IV04'),
                                     ('RV11', @r, '4', 'R', @i, 'KG', 5, 'A', 'P1', '4', 0, 0, 'OP', 'IV01')", ("r", rec), ("i", item));
            return rec;
        }

        /// <summary>
        /// TableID t makes the answer's row ids start with t_, and EndIndex is the last Index
        /// already on the page, so 000 numbers the first row 001 and 002 numbers it 003; the extra
        /// fields follow the fixed ones.
        /// </summary>
        private static (string, string)[] Table(string funType, string endIndex, params (string, string)[] form) =>
            new[] { ("FunType", funType), ("TableID", "t"), ("CheckBoxFun", "cb"), ("ButtonFun", "bt"), ("EndIndex", endIndex) }.Concat(form).ToArray();

        /// <summary> The rows of a {json, html} answer </summary>
        private static JsonElement[] Rows(string answer) =>
            JsonDocument.Parse(JsonDocument.Parse(answer).RootElement.GetProperty("json").GetString()).RootElement.EnumerateArray().ToArray();

        /// <summary>
        /// The json property holds JSON as a string, so the rows above need a second parse, while
        /// html is the fragment itself.
        /// </summary>
        private static string Html(string answer) => JsonDocument.Parse(answer).RootElement.GetProperty("html").GetString();

        /// <summary>
        /// Index counts the lines from 1 in the order given, and O_rec_qty 8 is the 10 ordered less
        /// the 2 received that Purchase sets up; item and stockroom are fixed values, not those of
        /// any seeded purchase.
        /// </summary>
        private static string Rv14Lines(string pur, params (string seq, string lot, decimal qty)[] lines) =>
            JsonSerializer.Serialize(lines.Select((l, i) => new { pur_nbr = pur, pur_seq = l.seq, item_no = "I1", item_name = "Bolt", item_spk = "M6x20", pur_qty = 10m,
                pur_unit = "PCS", stockroom = "A", rec_qty = l.qty, O_rec_qty = 8m, lot_nbr = l.lot, loc_no = "L01", Index = (i + 1).ToString() }));

        /// <summary>
        /// check_qty 4.8 matches what Receipt leaves awaiting inspection on its first line, and
        /// pur_seq repeats the receipt line number.
        /// </summary>
        private static string Rv13Lines(params (string rec, string seq, decimal qty)[] lines) =>
            JsonSerializer.Serialize(lines.Select((l, i) => new { rec_nbr = l.rec, rec_seq = l.seq, item_no = "I1", item_name = "Wire", item_spk = "2mm", rec_unit = "KG",
                stockroom = "A", loc_no = "L02", pur_nbr = "P1", pur_seq = l.seq, return_qty = l.qty, check_qty = 4.8m, Index = (i + 1).ToString() }));

        /// <summary>
        /// Each stored line becomes its fields joined by spaces, and the lines are joined by | in
        /// rec_seq order; concat_ws drops NULL fields but keeps empty strings, so a blank lot
        /// leaves two spaces while a NULL lot leaves no gap.
        /// </summary>
        private static string Details(string kind, string number) =>
            (string)Site.Scalar("eai", @"SELECT string_agg(concat_ws(' ', rec_seq, doc_nbr, doc_seq, lot_nbr, rec_qty, pur_qty, wait_qty), '|' ORDER BY rec_seq)
                                         FROM pur_rec_detail WHERE kind = @k AND rec_nbr = @n", ("k", kind), ("n", number));

        [Theory]
        [InlineData("/M/Pur/DirectstoragePur.aspx")]
        [InlineData("/M/Pur/ReturnReceivePur.aspx")]
        public void PagesShowTheSignedInUserAndSendAVisitorWithoutASessionToTheSignIn(string page)
        {
            // A fresh Site has no session, so the page answers a redirect whose Location is the
            // sign-in page.
            Assert.Equal("/M/index.html", new Site().Get(page).Headers.Location.OriginalString);

            Site site = Site.SignedIn(out string account);
            string html = site.Text(page);

            // The label shows the account after Name, and the printer list is rendered on the
            // page.
            Assert.Contains("<span id=\"ctl00_MainContent_lbluser\">Name " + account + "</span>", html);
            Assert.Contains("id=\"ctl00_MainContent_ddlprint\"", html);
        }

        // Direct storage RV14

        [Fact]
        public void GetRecOffersThePickedPurchaseLinesWithWhatIsStillAwaited()
        {
            Site site = Site.SignedIn(out _);
            string pur = Purchase(out _, "1", "2", "3");

            string answer = site.Text(Rv14, Table("GetRec", "000", ("PurIDs", $"'{pur}1','{pur}3'")));

            JsonElement[] rows = Rows(answer);
            Assert.Equal(new[] { "1", "3" }, rows.Select(r => r.GetProperty("pur_seq").GetString()));
            Assert.Equal(new[] { "001", "002" }, rows.Select(r => r.GetProperty("Index").GetString()));
            // rec_qty offers what is still awaited, 10 ordered less 2 received giving 8, and the
            // bin is the item's default L01.
            Assert.Equal(8m, rows[0].GetProperty("rec_qty").GetDecimal());
            Assert.Equal("L01", rows[0].GetProperty("loc_no").GetString());
            Assert.Contains("t_tr_" + pur + "3", Html(answer));
        }

        [Fact]
        public void GetRecSortListsTheLinesInTheOrderGiven()
        {
            Site site = Site.SignedIn(out _);
            // Eleven lines reach two-digit sequences, so the reversed order asked for differs from
            // both a text sort and a numeric sort of the sequences.
            string[] seqs = Enumerable.Range(1, 11).Select(n => n.ToString()).ToArray();
            string pur = Purchase(out _, seqs);
            string[] given = seqs.Reverse().ToArray();

            // Sort is a JSON array of objects whose Key is the same purchase-and-line key used in
            // PurIDs.
            string answer = site.Text(Rv14, Table("GetRecSort", "000", ("PurIDs", string.Join(",", seqs.Select(s => $"'{pur}{s}'"))),
                ("Sort", JsonSerializer.Serialize(given.Select(s => new { Key = pur + s })))));

            Assert.Equal(given, Rows(answer).Select(r => r.GetProperty("pur_seq").GetString()));
        }

        [Fact]
        public void AddConfirmNumbersTheConfirmedLineAfterTheListedOnes()
        {
            Site site = Site.SignedIn(out _);
            string line = JsonSerializer.Serialize(new { pur_nbr = "P9", pur_seq = "1", item_no = "I9", item_name = "Bolt", item_spk = "M6", stockroom = "A",
                loc_no = "L01", pur_unit = "PCS", pur_qty = 10, rec_qty = 3, lot_nbr = "LOT9" });

            string answer = site.Text(Rv14, Table("AddConfirm", "002", ("Item", line)));

            Assert.Equal("003", Assert.Single(Rows(answer)).GetProperty("Index").GetString());
            // The cell id joins t_lot_nbr_ with pur_nbr and pur_seq, P9 and 1, giving
            // t_lot_nbr_P91.
            Assert.Contains("<td id='t_lot_nbr_P91' style='width:20%; text-align: left'>LOT9</td>", Html(answer));
        }

        [Fact]
        public void QuerylotnbrListsTheItemsLots()
        {
            Site site = Site.SignedIn(out _);
            string item = Site.Unique("I"), lot = Site.Unique("L");
            Site.Sql("erp", "INSERT INTO inv_lot_master (item_no, lot_nbr, lot_spk_1, io_date, expire_date) VALUES (@i, @l, 'red', '2024-01-02', '2025-03-04')", ("i", item), ("l", lot));

            string list = site.Text(Rv14, ("FunType", "Querylotnbr"), ("ItemNo", item));

            Assert.Contains("<a onclick='$(\"#txtlot_nbr\").val(\"" + lot + "\");'", list);
            Assert.Contains("<td style='width:20%'>red</td>", list);
            Assert.Contains("<td style='width:15%'>2025-03-04</td>", list);
        }

        [Fact]
        public void ChecklotNbrRefusesALotTheItemDoesNotHave()
        {
            Site site = Site.SignedIn(out _);
            string item = Site.Unique("I"), lot = Site.Unique("L");
            Site.Sql("erp", "INSERT INTO inv_lot_master (item_no, lot_nbr) VALUES (@i, @l)", ("i", item), ("l", lot));

            Assert.Equal("True", site.Text(Rv14, ("FunType", "checklot_nbr"), ("lot_nbr", lot), ("ItemNo", item)));
            // The same lot under an unseen item number answers False, so the check looks at the
            // item and the lot together.
            Assert.Equal("False", site.Text(Rv14, ("FunType", "checklot_nbr"), ("lot_nbr", lot), ("ItemNo", Site.Unique("I"))));
        }

        [Fact]
        public void SaveRecStoresTheDirectStorageSlipWithItsLots()
        {
            Site site = Site.SignedIn(out string account);
            string pur = Site.Unique("P"), vendor = Site.Unique("V");

            // The second line has an empty lot, which Details shows as a doubled space.
            string number = site.Text(Rv14, ("FunType", "SaveRec"), ("RecJson", Rv14Lines(pur, ("1", "LOT1", 3m), ("2", "", 5m))), ("VendorID", vendor), ("VendorName", "Vendor One"));

            Assert.Matches("^B" + Today + @"\d{3}$", number);
            Assert.Equal(vendor + " Vendor One " + account, Site.Scalar("eai",
                "SELECT concat_ws(' ', vendor_id, vendor_name, modifier) FROM pur_rec_mst WHERE kind = 'RV14' AND rec_nbr = @n AND document_ctl = 'Y'", ("n", number)));
            // Reading the first line: rec_seq 001, doc_nbr and doc_seq from the purchase line, lot
            // LOT1, rec_qty 3, pur_qty 10 and wait_qty 8, the same as O_rec_qty.
            Assert.Equal($"001 {pur} 1 LOT1 3 10 8|002 {pur} 2  5 10 8", Details("RV14", number));
        }

        [Theory]
        [InlineData(Rv14, "B")]
        [InlineData(Rv13, "C")]
        public void SlipNumbersRunOnWithinTheDay(string handler, string letter)
        {
            Site site = Site.SignedIn(out _);
            // An empty line list still saves a slip and answers its number.
            string Save() => site.Text(handler, ("FunType", "SaveRec"), ("RecJson", "[]"), ("VendorID", "V"), ("VendorName", "V"));

            string first = Save(), second = Save();

            Assert.Matches("^" + letter + Today + @"\d{3}$", first);
            // Substring(9) skips the letter and the eight date digits to reach the three-digit
            // counter, so a first number ending in 007 makes the second end in 008.
            Assert.Equal(letter + Today + (int.Parse(first.Substring(9)) + 1).ToString("000"), second);

            // Four saves started together through Site.AtOnce must each still get a well-formed
            // number, and no two may get the same one.
            string[] together = Site.AtOnce(4, s => s.Text(handler, ("FunType", "SaveRec"), ("RecJson", "[]"), ("VendorID", "V"), ("VendorName", "V")));
            Assert.All(together, number => Assert.Matches("^" + letter + Today + @"\d{3}$", number));
            Assert.Equal(4, together.Distinct().Count());
        }

        [Fact]
        public void UpdateRecReplacesTheDirectStorageLines()
        {
            Site site = Site.SignedIn(out _);
            string pur = Site.Unique("P");
            string number = site.Text(Rv14, ("FunType", "SaveRec"), ("RecJson", Rv14Lines(pur, ("1", "LOT1", 3m), ("2", "", 5m))), ("VendorID", "V"), ("VendorName", "V"));

            string answer = site.Text(Rv14, ("FunType", "UpdateRec"), ("RecJson", Rv14Lines(pur, ("3", "LOT3", 4m))), ("VendorID", "V"), ("VendorName", "V"), ("orderNo", number));

            // Success answers lowercase true, and the two saved lines are gone: only the one new
            // line is stored, numbered 001 again.
            Assert.Equal("true", answer);
            Assert.Equal($"001 {pur} 3 LOT3 4 10 8", Details("RV14", number));
            // An order number that was never saved answers false.
            Assert.Equal("false", site.Text(Rv14, ("FunType", "UpdateRec"), ("RecJson", "[]"), ("VendorID", "V"), ("VendorName", "V"), ("orderNo", Site.Unique("B"))));
        }

        // Inspection return RV13

        [Fact]
        public void OnlyReceivingLinesStillAwaitingInspectionAreOfferedForReturn()
        {
            Site site = Site.SignedIn(out _);
            string vendor = Site.Unique("V"), rec = Receipt(vendor, out _), otherClass = Receipt(vendor, out _);
            Receipt(Site.Unique("V"), out _);
            Site.Sql("erp", "UPDATE pur_receive_master SET rec_class = '2' WHERE rec_nbr = @r", ("r", otherClass));

            string list = site.Text(Rv13, ("FunType", "Queryrec_nbr"), ("VendorID", vendor), ("KeyList", ""));

            // The regex takes the receipt number and line from the onclick script that fills
            // txtrec_nbr and txtrec_seq.
            Assert.Equal(new[] { rec + " 1" }, Regex.Matches(list, "txtrec_nbr\"\\)\\.val\\(\"(\\w+)\"\\); \\$\\(\"#txtrec_seq\"\\)\\.val\\(\"(\\w+)\"\\)")
                .Select(m => m.Groups[1].Value + " " + m.Groups[2].Value));
            // KeyList holds lines already picked, as quoted receipt-and-line keys; with the only
            // eligible line listed there, the answer is empty.
            Assert.Equal("", site.Text(Rv13, ("FunType", "Queryrec_nbr"), ("VendorID", vendor), ("KeyList", $"'{rec}1'")));
        }

        [Fact]
        public void QueryrecSeqFillsTheFormFromTheSlipsLineAwaitingInspection()
        {
            Site site = Site.SignedIn(out _);
            string vendor = Site.Unique("V"), rec = Receipt(vendor, out string item);

            string list = site.Text(Rv13, ("FunType", "Queryrec_seq"), ("VendorID", vendor), ("rec_nbr", rec), ("KeyList", ""));

            Assert.Contains($"$(\"#txtItemNo\").val(\"{item}\");", list);
            Assert.Contains("$(\"#txtLocNo\").val(\"L02\");", list);
            // 10 received less 3 accepted and 2.25 rejected leaves 4.75, which the answer shows as
            // 4.8.
            Assert.Contains("$(\"#txtreturn_qty\").val(\"4.8\");", list);
            Assert.DoesNotContain("$(\"#txtrec_seq\").val(\"2\");", list);
        }

        [Fact]
        public void GetOneRecAndCheckreturnQtyAnswerTheLineAwaitingInspection()
        {
            Site site = Site.SignedIn(out _);
            string vendor = Site.Unique("V"), rec = Receipt(vendor, out _);

            foreach (string funType in new[] { "GetOneRec", "checkreturn_qty" })
            {
                JsonElement line = Assert.Single(JsonDocument.Parse(site.Text(Rv13, ("FunType", funType), ("VendorID", vendor), ("rec_nbr", rec), ("rec_seq", "1"))).RootElement.EnumerateArray());
                Assert.Equal(4.8m, line.GetProperty("check_qty").GetDecimal());
                Assert.Equal(4.8m, line.GetProperty("return_qty").GetDecimal());
                Assert.Equal("[]", site.Text(Rv13, ("FunType", funType), ("VendorID", vendor), ("rec_nbr", rec), ("rec_seq", "2")));
            }
        }

        [Fact]
        public void IsExistrecNbrAcceptsOnlyTheVendorsSlip()
        {
            Site site = Site.SignedIn(out _);
            string vendor = Site.Unique("V"), rec = Receipt(vendor, out _);

            Assert.Equal("True", site.Text(Rv13, ("FunType", "IsExistrec_nbr"), ("vendor_id", vendor), ("rec_nbr", rec)));
            // The same slip under another vendor answers False.
            Assert.Equal("False", site.Text(Rv13, ("FunType", "IsExistrec_nbr"), ("vendor_id", Site.Unique("V")), ("rec_nbr", rec)));
        }

        [Fact]
        public void QueryPurListsTheVendorsLinesFilteredBySlipAndItem()
        {
            Site site = Site.SignedIn(out _);
            string vendor = Site.Unique("V"), first = Receipt(vendor, out string item), second = Receipt(vendor, out _);
            string Query(string slip, string itemNo) => string.Join(" ", Regex.Matches(
                site.Text(Rv13, ("FunType", "QueryPur"), ("VendorID", vendor), ("TableID", "q"), ("KeyList", ""), ("checkAll", "ca"), ("checkeach", "ce"), ("pur_nbr", slip), ("item_no", itemNo)),
                "<tr id='q_tr_(\\w+)'").Select(m => m.Groups[1].Value));

            Assert.Equal(string.Join(" ", new[] { first, second }.OrderBy(r => r, StringComparer.Ordinal).Select(r => r + "1")), Query("", ""));
            // Only the tail of the second slip number is given, and just that slip comes back, so
            // the pur_nbr filter matches part of a number.
            Assert.Equal($"{second}1", Query(second.Substring(2), ""));
            // The item filter keeps only the first receipt, whose item Receipt returned.
            Assert.Equal($"{first}1", Query("", item));
        }

        [Fact]
        public void GetRecListsThePickedReturnLines()
        {
            Site site = Site.SignedIn(out _);
            string vendor = Site.Unique("V"), first = Receipt(vendor, out _), second = Receipt(vendor, out _);

            // The keys come second slip first, yet the rows come back in slip order, with Sort
            // given as null.
            string answer = site.Text(Rv13, Table("GetRec", "000", ("PurIDs", $"'{second}1','{first}1'"), ("Sort", "null")));

            JsonElement[] rows = Rows(answer);
            Assert.Equal(new[] { first, second }.OrderBy(r => r, StringComparer.Ordinal), rows.Select(r => r.GetProperty("rec_nbr").GetString()));
            Assert.Equal("001", rows[0].GetProperty("Index").GetString());
            Assert.Equal(4.8m, rows[0].GetProperty("return_qty").GetDecimal());
            Assert.Contains("t_tr_" + second + "1", Html(answer));
        }

        [Fact]
        public void AddConfirmNumbersTheConfirmedReturnLine()
        {
            Site site = Site.SignedIn(out _);
            string line = JsonSerializer.Serialize(new { rec_nbr = "R9", rec_seq = "1", item_no = "I9", item_name = "Wire", item_spk = "2mm", rec_unit = "KG",
                stockroom = "A", loc_no = "L02", return_qty = 2, check_qty = 4.8 });

            string answer = site.Text(Rv13, Table("AddConfirm", "000", ("Item", line)));

            Assert.Equal("001", Assert.Single(Rows(answer)).GetProperty("Index").GetString());
            Assert.Contains("<td id='t_return_qty_R91' style='width:15%; text-align: left'>2</td>", Html(answer));
        }

        [Fact]
        public void SaveRecStoresTheReturnSlipWithItsSourceLines()
        {
            Site site = Site.SignedIn(out string account);
            string vendor = Site.Unique("V"), rec = Site.Unique("R");

            string number = site.Text(Rv13, ("FunType", "SaveRec"), ("RecJson", Rv13Lines((rec, "1", 2.5m), (rec, "2", 4.8m))), ("VendorID", vendor), ("VendorName", "Vendor One"));

            Assert.Matches("^C" + Today + @"\d{3}$", number);
            Assert.Equal(vendor + " Vendor One " + account, Site.Scalar("eai",
                "SELECT concat_ws(' ', vendor_id, vendor_name, modifier) FROM pur_rec_mst WHERE kind = 'RV13' AND rec_nbr = @n AND document_ctl = 'Y'", ("n", number)));
            // Each line reads rec_seq, the source receipt and line, the return quantity as
            // rec_qty, pur_qty 0 and wait_qty 4.8 from check_qty; the NULL lot leaves no field.
            Assert.Equal($"001 {rec} 1 2.5 0 4.8|002 {rec} 2 4.8 0 4.8", Details("RV13", number));
            // A line with nothing but an Index is refused, and the answer is False instead of a
            // slip number.
            Assert.Equal("False", site.Text(Rv13, ("FunType", "SaveRec"), ("RecJson", "[{\"Index\":\"1\"}]"), ("VendorID", vendor), ("VendorName", "V")));
        }

        [Fact]
        public void UpdateRecReplacesTheReturnLines()
        {
            Site site = Site.SignedIn(out _);
            string rec = Site.Unique("R");
            string number = site.Text(Rv13, ("FunType", "SaveRec"), ("RecJson", Rv13Lines((rec, "1", 2m), (rec, "2", 3m))), ("VendorID", "V"), ("VendorName", "V"));

            string answer = site.Text(Rv13, ("FunType", "UpdateRec"), ("RecJson", Rv13Lines((rec, "2", 1.5m))), ("VendorID", "V"), ("VendorName", "V"), ("orderNo", number));

            Assert.Equal("true", answer);
            Assert.Equal($"001 {rec} 2 1.5 0 4.8", Details("RV13", number));
        }
    }
}
