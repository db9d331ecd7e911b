/*
 * Data access for receiving purchase orders. It has lookups that check vendors, stockrooms,
 * locations, units and open order numbers, queries that list open purchase lines still waiting to
 * be received, and writes that create, replace or delete receipt documents in pur_rec_mst and
 * pur_rec_detail. Each method builds its own SybaseAccess or DBAccess object, binds named
 * parameters on it, and runs one statement or, for the writes, one transaction, so calls share no
 * state. SaveRec takes each new receipt number from GetMstSeq under an application lock, and the
 * getOrderDetail queries read receipts back, with their Index column undoing the rec_seq prefix
 * that SaveRec writes.
 */
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using dorteRo.BO;
using System;

namespace dorteRo.M.Pur.BO
{
    public class ReceivePurPO
    {

        /// <summary>
        /// 確定採購單是否有存在
        /// </summary>
        /// <param name="purNbr">採購單號</param>
        /// <returns></returns>
        public static bool IsExistPurNbr(string purNbr)
        {
            SybaseAccess db = new SybaseAccess();
            // Only headers in status OP or IN are counted, so an order that exists in any other
            // status gives false.
            string s = @"SELECT count(*) 
                           FROM pur_purchase_master
                           WHERE pur_head_status in ('OP','IN')
                             AND pur_nbr = @pur_nbr";

            db.AddParameter("@pur_nbr", purNbr);
            DataTable dt = db.DBExecuteDataTable(s);

            // The blank-cell test keeps int.Parse from running on an empty result, and any count
            // above zero gives true.
            if (dt != null && dt.Rows.Count > 0 && (dt.Rows[0][0].ToString() != "") && (int.Parse(dt.Rows[0][0].ToString()) > 0))
            {

                return true;
            }

            return false;
        }

        public static string IsExistVendor(string vendorId)
        {
            SybaseAccess db = new SybaseAccess();
            // Returns the brief name from the first matching row, or an empty string when no
            // vendor has this id, so callers test the result against empty instead of a bool.
            string s = @"select vendor_name_brief from bas_vendor_master
                           where vendor_id = @vendor_id";

            db.AddParameter("@vendor_id", vendorId);
            DataTable dt = db.DBExecuteDataTable(s);

            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString();
            }

            return "";
        }

        public static DataTable IsExistStockroom(string stockroom)
        {
            SybaseAccess db = new SybaseAccess();
            // Returns the raw table: no rows means the stockroom is unknown, and a row carries the
            // same loc_ctl flag that GetRec reports as stockroom_loc_ctl.
            string s = @"select loc_ctl from bas_stockroom
                           where stockroom = @stockroom";

            db.AddParameter("@stockroom", stockroom);
            return db.DBExecuteDataTable(s);
        }

        /// <summary>
        /// 確認儲位對應料號與廠庫中是否存在該儲位
        /// </summary>
        /// <param name="stockroom">廠庫</param>
        /// <param name="itemNo">料號</param>
        /// <param name="locNo">儲位</param>
        /// <returns>true,有,false,沒有</returns>
        public static bool IsExistLocNo(string stockroom, string itemNo, string locNo)
        {
            SybaseAccess db = new SybaseAccess();
            // A location counts only when bas_item_loc ties it to this item in this stockroom; the
            // same location under another item or stockroom gives false.
            string s = @"SELECT count(*) 
                           FROM bas_item_loc
                           WHERE stockroom = @stockroom 
                             AND item_no = @item_no
                             AND loc_no = @loc_no";

            db.AddParameter("@stockroom", stockroom);
            db.AddParameter("@item_no", itemNo);
            db.AddParameter("@loc_no", locNo);
            DataTable dt = db.DBExecuteDataTable(s);

            if (dt != null && dt.Rows.Count > 0 && (dt.Rows[0][0].ToString() != "") && (int.Parse(dt.Rows[0][0].ToString()) > 0))
            {

                return true;
            }

            return false;
        }

        /// <summary>
        /// 確認儲位是否存在
        /// </summary>
        /// <param name="locNo">儲位</param>
        /// <returns>true,有,false,沒有</returns>
        public static bool IsExistLocNo2(string locNo)
        {
            SybaseAccess db = new SybaseAccess();
            // Unlike IsExistLocNo, this matches the location under any item or stockroom in
            // bas_item_loc.
            string s = @"SELECT count(*) 
                           FROM bas_item_loc
                           WHERE loc_no = @loc_no";

            db.AddParameter("@loc_no", locNo);
            DataTable dt = db.DBExecuteDataTable(s);

            if (dt != null && dt.Rows.Count > 0 && (dt.Rows[0][0].ToString() != "") && (int.Parse(dt.Rows[0][0].ToString()) > 0))
            {

                return true;
            }

            return false;
        }


        public static string GetUnit(string purNbr, string purSeq)
        {
            SybaseAccess db = new SybaseAccess();
            // Reads the ordering unit of one purchase line and returns an empty string when the
            // order and line pair has no detail row.
            string s = @"select pur_unit from pur_purchase_detail
                           where pur_nbr = @pur_nbr
                             and pur_seq = @pur_seq";


            db.AddParameter("@pur_nbr", purNbr);
            db.AddParameter("@pur_seq", purSeq);


            DataTable dt = db.DBExecuteDataTable(s);


            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString();
            }


            return "";
        }


        public static DataTable GetUnitRate(string itemNo, string unit)
        {
            SybaseAccess db = new SybaseAccess();
            // An empty table means the item has no rate row for that purchase unit.
            string s = @"select pur_unit_rate from bas_item_pur
                           where item_no = @item_no
                             and pur_unit = @pur_unit";

            db.AddParameter("@item_no", itemNo);
            db.AddParameter("@pur_unit", unit);
            return db.DBExecuteDataTable(s);
        }

        public static DataTable GetVendor(string filter)
        {
            SybaseAccess db = new SybaseAccess();
            // The same pattern, with the filter wrapped in % on both sides, is bound to all three
            // columns and joined with OR. A vendor matches when its id, brief name or full name
            // contains the text. An empty filter becomes %%, which matches every row whose columns
            // are not null.
            string s = @"select vendor_id,vendor_name_brief,vendor_name from bas_vendor_master
                           where vendor_id like @vendor_id
                              or vendor_name_brief like @vendor_name_brief
                              or vendor_name like @vendor_name";

            db.AddParameter("@vendor_id", string.Format("%{0}%", ConvertToISO(filter)));
            db.AddParameter("@vendor_name_brief", string.Format("%{0}%", ConvertToISO(filter)));
            db.AddParameter("@vendor_name", string.Format("%{0}%", ConvertToISO(filter)));

            return db.DBExecuteDataTable(s);
        }

        public static string ConvertToISO(string srcText)
        {
            // Encodes the text with the system default code page and reads those bytes back as
            // ISO-8859-1, where each byte becomes one character with the same code from 0 to 255.
            // A character that takes two bytes in the default code page therefore becomes two
            // characters in the LIKE pattern.
            byte[] bytes = System.Text.Encoding.Default.GetBytes(srcText);
            return System.Text.Encoding.GetEncoding("ISO-8859-1").GetString(bytes);
        }

        public static DataTable GetStockroom()
        {
            SybaseAccess db = new SybaseAccess();
            // Lists every stockroom with its loc_ctl flag, ordered by stockroom code.
            string s = "select stockroom,stockroom_name,loc_ctl from bas_stockroom order by stockroom";
            return db.DBExecuteDataTable(s);
        }

        public static DataTable GetLocNo(string StockRoom, string item_no)
        {
            SybaseAccess db = new SybaseAccess();
            // Returns every location the item has in that stockroom; the row with loc_default 'Y'
            // is the one GetRec fills in as the default loc_no.
            string s = @"select item_no
                                 ,stockroom
                                 ,loc_no
                                 ,loc_default
                                 ,loc_desc  
                       from bas_item_loc
                    where item_no = @item_no
                        and stockroom = @stockroom";

            db.AddParameter("@item_no", item_no);
            db.AddParameter("@stockroom", StockRoom);

            return db.DBExecuteDataTable(s);
        }

        public static DataTable checkLocNo(string StockRoom, string loc_no)
        {
            SybaseAccess db = new SybaseAccess();
            // Checks bas_stockroom_loc, the stockroom's own location list, rather than
            // bas_item_loc, so a location can pass here even when the item has no row for it. An
            // empty table means the stockroom and location pair is not defined.
            string strSqlLocNo = "select stockroom,loc_no,loc_desc  from bas_stockroom_loc  where stockroom = @StockRoom and loc_no = @loc_no";
            db.AddParameter("@StockRoom", StockRoom);
            db.AddParameter("@loc_no", loc_no);

            return db.DBExecuteDataTable(strSqlLocNo);
        }

        public static DataTable GetUnit()
        {
            SybaseAccess db = new SybaseAccess();
            // Lists all item units with their names, with no filter or order.
            string s = "select item_unit,item_unit_name from bas_item_unit";
            return db.DBExecuteDataTable(s);
        }



        /// <summary>
        /// 取得可收料採購單未收料之採購明細
        /// </summary>
        /// <param name="vendorId">供應商</param>
        /// <param name="planRecvDate">預交收料日期</param>
        /// <returns></returns>
        public static DataTable GetPur(string vendorId, DateTime planRecvDate, string keyList)
        {
            // Passes empty order-number and item filters and an empty sort, which picks the
            // order-number-then-line ordering.
            return GetPur(vendorId, planRecvDate, keyList, "", "", "");
        }

        /// <summary>
        /// 取得可收料採購單未收料之採購明細
        /// </summary>
        /// <param name="vendorId">供應商</param>
        /// <param name="planRecvDate">預交收料日期</param>
        /// <returns></returns>
        public static DataTable GetPur(string vendorId, DateTime planRecvDate, string keyList, string pur_nbr, string item_no, string data_sort)
        {
            SybaseAccess db = new SybaseAccess();
            // wait_qty is what remains to receive: ordered minus received plus both reject
            // quantities, rounded to one decimal. With pur_qty 100, rec_qty 60, iqc_reject_qty 5
            // and rec_reject_qty 0 it is 100 - 60 + 5 = 45, and the last WHERE test 100 > 60 - 5
            // keeps the line. checkRec is the constant 'true' on every row, and the plain join to
            // bas_item_planned drops lines whose item has no planned row.
            StringBuilder sql = new StringBuilder(@" SELECT 
                                    pur_purchase_master.pur_nbr,    --採購單號
                                    pur_purchase_detail.pur_seq,   --採購序號
                                    pur_purchase_detail.item_no,   --料品代號
                                    bas_item_master.item_name,   --料品名稱
                                    bas_item_master.item_spk,   --料品規格
                                    convert(decimal(10,1), round(pur_purchase_detail.pur_qty, 1)) pur_qty,   --採購量
                                    pur_purchase_detail.pur_unit,   --單位
                                    pur_purchase_detail.stockroom,   --廠庫
                                    convert(decimal(10,1), round(abs(pur_purchase_detail.pur_qty - pur_purchase_detail.rec_qty + pur_purchase_detail.iqc_reject_qty + pur_purchase_detail.rec_reject_qty), 1)) wait_qty,  --待入量同時帶入「收料量」欄位
		                            bas_item_planned.required_operater, --料品類型
                                    pur_purchase_detail.plan_recv_date, --預計到廠日
                                    'true' checkRec                          --是否可以收料
                                FROM pur_purchase_detail,   
                                     pur_purchase_master,   
                                     bas_item_master  ,
		                             bas_item_planned
                               WHERE pur_purchase_detail.item_no = bas_item_master.item_no 
		                         AND pur_purchase_detail.pur_nbr = pur_purchase_master.pur_nbr 
                                 AND pur_purchase_master.pur_head_status in ('OP','IN') 
   	                             AND pur_purchase_detail.pur_detail_status in ('OP','IN') 
		                         AND pur_purchase_detail.item_no = bas_item_planned.item_no
                                 AND pur_purchase_master.vendor_id = @vendor_id  
                                 AND pur_purchase_detail.plan_recv_date <= @recv_date    
                                 AND pur_purchase_detail.rs_type = 'R' 
                                 AND pur_purchase_detail.pur_qty > pur_purchase_detail.rec_qty - pur_purchase_detail.iqc_reject_qty - pur_purchase_detail.rec_reject_qty");

            db.AddParameter("@vendor_id", vendorId);
            // Lines due on or before planRecvDate are returned, and later ones are left out.
            db.AddParameter("@recv_date", planRecvDate);

            if (keyList != "")
            {
                // keyList holds keys made of order number and line number. AddListParameters binds
                // each one as @key_0, @key_1 and so on, and NOT IN removes those lines. The keys
                // are compared with pur_nbr and pur_seq joined together, so they must be written
                // the same way.
                sql.AppendFormat(" AND pur_purchase_master.pur_nbr + pur_purchase_detail.pur_seq not in ({0}) ", AddListParameters(db, "key_", keyList));
            }

            if (pur_nbr != "")
            {
                // The order-number and item filters are substring matches, not exact ones.
                sql.Append(" AND pur_purchase_master.pur_nbr LIKE @pur_nbr");
                db.AddParameter("@pur_nbr", string.Format("%{0}%", pur_nbr));
            }

            if (item_no != "")
            {
                sql.Append(" AND pur_purchase_detail.item_no LIKE @item_no");
                db.AddParameter("@item_no", string.Format("%{0}%", item_no));
            }

            // Only the exact upper-case text PLAN_RECV_DATE sorts by due date first; any other
            // value, including an empty one, sorts by order number and line.
            if (data_sort == "PLAN_RECV_DATE")
            {
                sql.Append(" order by pur_purchase_detail.plan_recv_date ASC,pur_purchase_master.pur_nbr ASC ,pur_purchase_detail.pur_seq ASC ");
            }
            else
            {
                sql.Append(" order by pur_purchase_master.pur_nbr ASC ,pur_purchase_detail.pur_seq ASC ");
            }

            return db.DBExecuteDataTable(sql.ToString());
        }



        /// <summary>
        /// 取得收料明細
        /// </summary>
        /// <returns></returns>
        public static DataTable GetRec(string id)
        {
            // Fetches the lines listed in id, a comma list of order-plus-line keys, with no
            // vendor, date or sort filter, so the default sort applies.
            return GetRec("", "", "", "", id, "", "");
        }

        public static DataTable GetRec(string id, string sort)
        {
            // Same as the one-argument form, but the sort text is used when it passes the check in
            // the private overload.
            return GetRec("", "", "", "", id, "", sort);
        }
        public static DataTable GetRec(string vendorId, string purNbr, DateTime planRecvDate, string keyList)
        {
            // The date is turned into text here and parsed back with DateTime.Parse in the private
            // overload, where an empty string means no date filter.
            return GetRec(vendorId, purNbr, planRecvDate.ToString("yyyy/MM/dd HH:mm:ss"), keyList, "", "", "");
        }

        public static DataTable GetRec(string vendorId, DateTime planRecvDate, string keyList)
        {
            return GetRec(vendorId, "", planRecvDate.ToString("yyyy/MM/dd HH:mm:ss"), keyList, "", "", "");
        }

        public static DataTable GetRec(string vendorId, string purNbr, string purSeq)
        {
            // Fetches one line by vendor, order and line number, with no date, key list or sort;
            // an empty vendorId or purNbr drops that filter.
            return GetRec(vendorId, purNbr, "", "", "", purSeq, "");
        }

        /// <summary>
        /// 取得收料明細
        /// </summary>
        /// <param name="vendorId">供應商</param>
        /// <param name="planRecvDate">預交收料日期</param>
        /// <returns></returns>
        private static DataTable GetRec(string vendorId, string purNbr, string planRecvDate, string keyList, string id, string purSeq, string sort)
        {
            SybaseAccess db = new SybaseAccess();
            db.ClearParameter();

            // In the inner query, allow_qty is the most a line may reach. It is pur_qty times (1 +
            // overage_allow / 100) when allow_qty_ctl is 'Y', plain pur_qty when 'N', and null for
            // any other flag, since the CASE has no ELSE. allow_qty_add is the net amount already
            // received: rec_qty minus both rejects.
            StringBuilder sql = new StringBuilder();
            // The outer query copies wait_qty into rec_qty and O_rec_qty, so the amount to receive
            // starts at the full outstanding quantity, and it adds an empty lot_nbr. loc_no is the
            // item's default location only when its stockroom has loc_ctl 'Y' and the item has a
            // loc_default 'Y' row there; otherwise it is null.
            sql.Append(@"SELECT AAA.*
                              , AAA.wait_qty as rec_qty
                              , AAA.wait_qty as O_rec_qty
                              , '' as lot_nbr  
                              ,( SELECT bas_item_loc.loc_no 
                                   FROM bas_item_loc ,bas_stockroom
                                  WHERE bas_item_loc.item_no = AAA.item_no
                                    AND bas_item_loc.stockroom = bas_stockroom.stockroom 
                                    AND AAA.stockroom = bas_stockroom.stockroom
                                    AND bas_item_loc.loc_default ='Y' 
                                    AND bas_stockroom.loc_ctl = 'Y') loc_no
                          FROM (
                                    SELECT 
                                    pur_purchase_master.pur_nbr,    --採購單號
                                    pur_purchase_detail.pur_seq,   --採購序號
                                    pur_purchase_detail.item_no,   --料品代號
                                    bas_item_master.item_name,   --料品名稱
                                    bas_item_master.item_spk,   --料品規格
                                    convert(decimal(10,1), round(pur_purchase_detail.pur_qty, 1)) pur_qty,   --採購量
                                    pur_purchase_detail.pur_unit,   --單位
                                    pur_purchase_detail.stockroom,   --廠庫
                                    pur_purchase_detail.plan_recv_date,   --預交日期 
                                    convert(decimal(10,1), round(abs(pur_purchase_detail.pur_qty - pur_purchase_detail.rec_qty + pur_purchase_detail.iqc_reject_qty + pur_purchase_detail.rec_reject_qty), 1)) wait_qty  --待入量同時帶入「收料量」欄位
                                    ,bas_item_master.lot_ctl   --判斷是否要輸入批號								
									,(select loc_ctl from bas_stockroom where bas_stockroom.stockroom =  pur_purchase_detail.stockroom) as stockroom_loc_ctl  --判斷是否要輸入儲位
									,pur_purchase_detail.overage_allow --顯示允收overage
									,(case pur_purchase_detail.allow_qty_ctl when 'Y' then pur_purchase_detail.pur_qty * (1+ pur_purchase_detail.overage_allow / 100) when 'N' then pur_purchase_detail.pur_qty end) as allow_qty -- 可以允收的數量
									,(pur_purchase_detail.rec_qty - pur_purchase_detail.iqc_reject_qty - pur_purchase_detail.rec_reject_qty) as allow_qty_add --允收數量計算
                                FROM pur_purchase_detail,   
                                     pur_purchase_master,   
                                     bas_item_master  
                               WHERE pur_purchase_detail.item_no = bas_item_master.item_no 
                                 AND pur_purchase_detail.pur_nbr = pur_purchase_master.pur_nbr
                                 AND pur_purchase_master.pur_head_status in ('OP','IN') 
                                 AND pur_purchase_detail.pur_detail_status in ('OP','IN')
                                 AND pur_purchase_detail.pur_qty > pur_purchase_detail.rec_qty - pur_purchase_detail.iqc_reject_qty - pur_purchase_detail.rec_reject_qty 
                                 AND pur_purchase_detail.rs_type = 'R' ");

            // vendorId, purNbr and keyList are trimmed before the emptiness test, so a string of
            // spaces counts as empty. Trim needs a non-null string, and the public overloads pass
            // empty strings instead of null.
            if (!string.IsNullOrEmpty(vendorId.Trim()))
            {
                sql.Append(" AND pur_purchase_master.vendor_id in (@vendor_id) ");
                db.AddParameter("@vendor_id", vendorId.Trim());
            }

            if (!string.IsNullOrEmpty(purNbr.Trim()))
            {
                sql.Append(" AND pur_purchase_detail.pur_nbr = @pur_nbr");
                db.AddParameter("@pur_nbr", purNbr.Trim());
            }

            // planRecvDate comes in as text from the public overloads and is parsed back to a
            // DateTime for the parameter.
            if (!string.IsNullOrEmpty(planRecvDate))
            {
                sql.Append("  AND pur_purchase_detail.plan_recv_date <= @recv_date");
                db.AddParameter("@recv_date", DateTime.Parse(planRecvDate));
            }

            if (!string.IsNullOrEmpty(keyList.Trim()))
            {
                // The key_ and id_ prefixes keep the NOT IN and IN lists apart, so both can be
                // bound on the same command without a parameter name clash.
                sql.AppendFormat(" AND pur_purchase_detail.pur_nbr + pur_purchase_detail.pur_seq not in ({0})", AddListParameters(db, "key_", keyList.Trim()));
            }

            if (!string.IsNullOrEmpty(id))
            {
                // Only lines whose order-plus-line key is in id remain. Unlike keyList, id is
                // tested untrimmed and trimmed only when it is split.
                sql.AppendFormat(" AND pur_purchase_detail.pur_nbr + pur_purchase_detail.pur_seq in ({0}) ", AddListParameters(db, "id_", id.Trim()));
            }

            if (!string.IsNullOrEmpty(purSeq))
            {
                sql.Append(" AND pur_purchase_detail.pur_seq = @pur_seq ");
                db.AddParameter("@pur_seq", purSeq);
            }

            // The sort text is placed directly into the SQL. So it is used only when it is a comma
            // list of column names, each with an optional asc or desc, or the handlers' CASE of
            // column names WHEN 'quoted key' THEN whole number. Anything else falls back to
            // order number descending, then line.
            if (string.IsNullOrEmpty(sort) || !Regex.IsMatch(sort, @"^\s*([A-Za-z_][A-Za-z0-9_.]*(\s+(asc|desc))?(\s*,\s*[A-Za-z_][A-Za-z0-9_.]*(\s+(asc|desc))?)*|CASE\s+[A-Za-z_][A-Za-z0-9_.]*(\s*\+\s*[A-Za-z_][A-Za-z0-9_.]*)*(\s+WHEN\s+'([^']|'')*'\s+THEN\s+\d+)+\s+ELSE\s+\d+\s+END)\s*$", RegexOptions.IgnoreCase))
            {
                sql.Append("   ) AAA order by pur_nbr desc,pur_seq ");
            }
            else
            {
                sql.AppendFormat("   ) AAA order by {0} ", sort);
            }

            return db.DBExecuteDataTable(sql.ToString());
        }

        internal static string AddListParameters(SybaseAccess db, string prefix, string list)
        {
            // Splits list on commas and trims each piece. A piece wrapped in single quotes loses
            // them, and doubled quotes inside become one. Each piece is bound as @ plus prefix
            // plus its position. For prefix key_ and list 'P01001', 'P01002' it binds @key_0 =
            // P01001 and @key_1 = P01002 and returns @key_0,@key_1 for the caller's IN clause. An
            // empty list yields one parameter holding an empty string, and the callers test for
            // empty before calling.
            StringBuilder names = new StringBuilder();
            string[] items = list.Split(',');
            for (int i = 0; i < items.Length; i++)
            {
                string item = items[i].Trim();
                if (item.Length >= 2 && item.StartsWith("'") && item.EndsWith("'"))
                {
                    item = item.Substring(1, item.Length - 2).Replace("''", "'");
                }
                string name = string.Format("@{0}{1}", prefix, i);
                db.AddParameter(name, item);
                if (i > 0)
                {
                    names.Append(",");
                }
                names.Append(name);
            }
            return names.ToString();
        }

        //採購收料
        public static string SaveRec(DataTable dt, string vendorId, string vendorName, string userId)
        {
            // Inserts one header and one detail line per DataRow in one transaction and returns
            // the new receipt number. On any failure the transaction is rolled back and the
            // exception rethrown, so no partial receipt is kept. The rows must have index,
            // pur_nbr, pur_seq, item_no, item_name, item_spk, stockroom, loc_no, pur_unit, rec_qty
            // and pur_qty columns. now is taken once, so the header and every line share the same
            // modify_date.
            DateTime now = DateTime.Now;
            string recNo = string.Empty;
            DBAccess db = new DBAccess();
            try
            {
                db.BeginTransaction();

                //取得採購收料單號 
                db.ExecuteNonQuery("EXEC sp_getapplock 'pur_rec_mst', 'Exclusive'");
                // The exclusive application lock taken just above is owned by the transaction by
                // default in SQL Server. It is held until Commit or Rollback, so concurrent saves
                // read the last number from GetMstSeq and build their receipt numbers one at a
                // time.
                int code = GetMstSeq();

                code++;
                //pur_rec_mst
                string sql = "";

                // The number is A, the current date as yyyyMMdd, and the sequence padded to at
                // least three digits: a last suffix of 7 gives 008. After 999 the suffix becomes
                // 1000, which the length-first sort in GetMstSeq still ranks as the latest.
                recNo = string.Format("A{0}{1}", System.DateTime.Now.ToString("yyyyMMdd"), code.ToString().PadLeft(3, '0'));

                sql = @"INSERT INTO pur_rec_mst
                           (
                                [kind]
                               ,[rec_nbr]
                               ,[keyin_date]
                               ,[document_ctl]
                               ,[vendor_id]
                               ,[vendor_name]
                               ,[modifier]
                               ,[modify_date]
                           )
                           VALUES
                           (
                                @kind
                               ,@rec_nbr
                               ,@keyin_date
                               ,@document_ctl
                               ,@vendor_id
                               ,@vendor_name
                               ,@modifier
                               ,@modify_date
                           )";

                // kind RV11 is the value that OrderRV11 and getOrderDetailOrderRV11 filter on.
                // keyin_date keeps only the date, while modify_date keeps the full time.
                db.AddParameter("@kind", "RV11");
                db.AddParameter("@rec_nbr", recNo);
                db.AddParameter("@keyin_date", System.DateTime.Now.Date);
                db.AddParameter("@document_ctl", "Y");
                db.AddParameter("@vendor_id", vendorId);
                db.AddParameter("@vendor_name", vendorName);
                db.AddParameter("@modifier", userId);
                db.AddParameter("@modify_date", now);

                db.ExecuteNonQuery(sql);


                //pur_rec_detail
                sql = @"INSERT INTO pur_rec_detail
                           (
                                [kind]
                               ,[rec_nbr]
                               ,[rec_seq]
                               ,[pur_nbr]
                               ,[pur_seq]
                               ,[doc_nbr]
                               ,[doc_seq]
                               ,[item_no]
                               ,[item_name]
                               ,[item_spk]
                               ,[stockroom]
                               ,[loc_no]
                               ,[rec_unit]
                               ,[rec_qty]
                               ,[pur_qty]
                               ,[wait_qty]
                               ,[modifier]
                               ,[modify_date]
                           )
                           VALUES
                           (
                                @kind
                               ,@rec_nbr
                               ,@rec_seq
                               ,@pur_nbr
                               ,@pur_seq
                               ,@doc_nbr
                               ,@doc_seq
                               ,@item_no
                               ,@item_name
                               ,@item_spk
                               ,@stockroom
                               ,@loc_no
                               ,@rec_unit
                               ,@rec_qty
                               ,@pur_qty
                               ,@wait_qty
                               ,@modifier
                               ,@modify_date
                           )";


                foreach (DataRow dr in dt.Rows)
                {
                    // Clearing first drops the header parameters and the previous row's values, so
                    // each insert binds only its own set.
                    db.ClearParameter();

                    db.AddParameter("@kind", "RV11");
                    db.AddParameter("@rec_nbr", recNo);
                    // rec_seq is "00" plus the row's index column. The getOrderDetail queries read
                    // it back with SUBSTRING(rec_seq,3,8), so index 5 is stored as "005" and read
                    // back as "5", and index 12 is stored as "0012" and read back as "12".
                    db.AddParameter("@rec_seq", "00" + dr["index"]);
                    db.AddParameter("@pur_nbr", dr["pur_nbr"]);
                    db.AddParameter("@pur_seq", dr["pur_seq"]);
                    // doc_nbr and doc_seq repeat the purchase order and line;
                    // getOrderDetailOrderRV13 reads these two columns back as rec_nbr and rec_seq.
                    db.AddParameter("@doc_nbr", dr["pur_nbr"]);
                    db.AddParameter("@doc_seq", dr["pur_seq"]);
                    db.AddParameter("@item_no", dr["item_no"]);
                    db.AddParameter("@item_name", dr["item_name"]);
                    db.AddParameter("@item_spk", dr["item_spk"]);
                    db.AddParameter("@stockroom", dr["stockroom"]);
                    db.AddParameter("@loc_no", dr["loc_no"]);
                    db.AddParameter("@rec_unit", dr["pur_unit"]);
                    db.AddParameter("@rec_qty", dr["rec_qty"]);
                    db.AddParameter("@pur_qty", dr["pur_qty"]);
                    // wait_qty is stored as 0 for these lines; getOrderDetailOrderRV14 reads the
                    // same column back as O_rec_qty.
                    db.AddParameter("@wait_qty", "0");
                    db.AddParameter("@modifier", userId);
                    db.AddParameter("@modify_date", now);

                    db.ExecuteNonQuery(sql);
                }


                db.Commit();
            }
            catch (Exception e)
            {
                db.Rollback();
                throw e;
            }
            return recNo;
        }


        //採購收料維護
        public static bool UpdateRec(DataTable dt, string vendorId, string vendorName, string userId, string orderNo)
        {
            // Replaces the receipt's lines rather than editing them. It stamps the header with the
            // new modifier and time, deletes every RV11 detail line of orderNo, then inserts one
            // line per DataRow with the same column rules as SaveRec, all in one transaction. It
            // returns true when the affected-row counts of all steps add up to more than zero, so
            // a missing header with an empty table gives false. vendorId and vendorName are not
            // written.
            DateTime now = DateTime.Now;
            DBAccess db = new DBAccess();
            int intresult = 0;
            try
            {
                db.BeginTransaction();
                //pur_rec_mst
                string sql = "";

                sql = @"UPDATE pur_rec_mst
                                  SET modifier = @modifier
                                     ,modify_date = @modify_date
                                WHERE rec_nbr = @rec_nbr";

                db.AddParameter("@rec_nbr", orderNo);
                db.AddParameter("@modifier", userId);
                db.AddParameter("@modify_date", now);

                intresult = intresult + db.ExecuteNonQuery(sql);


                //pur_rec_detail
                sql = @"DELETE FROM pur_rec_detail WHERE kind = @kind and rec_nbr = @rec_nbr";
                // The header parameters must be cleared before the delete binds its own, or the
                // command would carry unused names.
                db.ClearParameter();
                db.AddParameter("@kind", "RV11");
                db.AddParameter("@rec_nbr", orderNo);
                intresult = intresult + db.ExecuteNonQuery(sql);
               
                //修改

                sql = @"INSERT INTO pur_rec_detail
                           (
                                [kind]
                               ,[rec_nbr]
                               ,[rec_seq]
                               ,[pur_nbr]
                               ,[pur_seq]
                               ,[doc_nbr]
                               ,[doc_seq]
                               ,[item_no]
                               ,[item_name]
                               ,[item_spk]
                               ,[stockroom]
                               ,[loc_no]
                               ,[rec_unit]
                               ,[rec_qty]
                               ,[pur_qty]
                               ,[wait_qty]
                               ,[modifier]
                               ,[modify_date]
                           )
                           VALUES
                           (
                                @kind
                               ,@rec_nbr
                               ,@rec_seq
                               ,@pur_nbr
                               ,@pur_seq
                               ,@doc_nbr
                               ,@doc_seq
                               ,@item_no
                               ,@item_name
                               ,@item_spk
                               ,@stockroom
                               ,@loc_no
                               ,@rec_unit
                               ,@rec_qty
                               ,@pur_qty
                               ,@wait_qty
                               ,@modifier
                               ,@modify_date
                           )";


                // Since the old lines are gone, the new rows may differ in number and order from
                // the ones first saved, and each takes rec_seq from its own index value.
                foreach (DataRow dr in dt.Rows)
                {
                    db.ClearParameter();

                    db.AddParameter("@kind", "RV11");
                    db.AddParameter("@rec_nbr", orderNo);
                    db.AddParameter("@rec_seq", "00" + dr["index"]);
                    db.AddParameter("@pur_nbr", dr["pur_nbr"]);
                    db.AddParameter("@pur_seq", dr["pur_seq"]);
                    db.AddParameter("@doc_nbr", dr["pur_nbr"]);
                    db.AddParameter("@doc_seq", dr["pur_seq"]);
                    db.AddParameter("@item_no", dr["item_no"]);
                    db.AddParameter("@item_name", dr["item_name"]);
                    db.AddParameter("@item_spk", dr["item_spk"]);
                    db.AddParameter("@stockroom", dr["stockroom"]);
                    db.AddParameter("@loc_no", dr["loc_no"]);
                    db.AddParameter("@rec_unit", dr["pur_unit"]);
                    db.AddParameter("@rec_qty", dr["rec_qty"]);
                    db.AddParameter("@pur_qty", dr["pur_qty"]);
                    db.AddParameter("@wait_qty", "0");
                    db.AddParameter("@modifier", userId);
                    db.AddParameter("@modify_date", now);

                    intresult = intresult + db.ExecuteNonQuery(sql);
                }

                db.Commit();
            }
            catch (Exception e)
            {
                db.Rollback();
                throw e;
            }

            if (intresult > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        //採購收料維刪除
        public static bool DeleteRec(string orderNo)
        {
            // Removes the header and then every detail line with that receipt number, of any kind,
            // in one transaction. It returns true when either delete touched a row.
            DBAccess db = new DBAccess();
            int intresult = 0;
            string strsql = string.Empty;
            try
            {
                db.BeginTransaction();

                //pur_rec_mst
                //pur_rec_detail
                strsql = "DELETE FROM pur_rec_mst WHERE rec_nbr = @rec_nbr";
                db.ClearParameter();
                db.AddParameter("@rec_nbr", orderNo);
                intresult = intresult + db.ExecuteNonQuery(strsql);

                strsql = "DELETE FROM pur_rec_detail WHERE rec_nbr = @rec_nbr";
                db.ClearParameter();
                db.AddParameter("@rec_nbr", orderNo);
                intresult = intresult + db.ExecuteNonQuery(strsql);

                db.Commit();
            }
            catch (Exception e)
            {
                db.Rollback();
                throw e;
            }

            if (intresult > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        //取得採購收料單號最後一筆序號
        public static int GetMstSeq()
        {
            // Finds today's highest receipt number and returns its numeric suffix, or 0 when there
            // is none yet, so the first receipt of a day gets 001.
            String recNbrPrefix = String.Format("A{0}", System.DateTime.Now.ToString("yyyyMMdd"));
            DBAccess db = new DBAccess();
            //僅查詢 1 筆資料
            string s = @"set rowcount 1 SELECT rec_nbr FROM pur_rec_mst
                           WHERE rec_nbr like @rec_nbr
                           ORDER BY len(rec_nbr) DESC, rec_nbr DESC";

            // set rowcount 1 limits the result to one row. Sorting by length before text puts
            // longer suffixes first, so 1000 outranks 999, which a plain descending text sort
            // would place first because '9' sorts after '1'.
            db.AddParameter("@rec_nbr", String.Format("{0}%", recNbrPrefix));

            DataTable dt = db.DBExecuteDataTable(s);
            if (dt != null && dt.Rows.Count > 0)
            {
                // Removing the prefix leaves only the suffix; a suffix that is not a whole number
                // makes int.Parse throw.
                return int.Parse(dt.Rows[0][0].ToString().Replace(recNbrPrefix, ""));
            }

            return 0;
        }

        public static DataTable checkRecQtyPO(string PurNbr, string PurSeq)
        {
            SybaseAccess db = new SybaseAccess();

            // Returns one purchase line's raw quantities under short aliases: type is
            // allow_qty_ctl, A rec_qty, B iqc_reject_qty, C rec_reject_qty and X pur_qty. These
            // are the same terms GetRec combines into allow_qty and allow_qty_add, and any
            // arithmetic on them is left to the caller.
            string s = @"select allow_qty_ctl as type,
                                           rec_qty as A,
                                    iqc_reject_qty as B,
                                    rec_reject_qty as C,
                                           pur_qty as X,
                                          overage_allow
                             from pur_purchase_detail
                            where pur_nbr = @pur_nbr
                              and pur_seq = @pur_seq";
            db.AddParameter("@pur_nbr", PurNbr);
            db.AddParameter("@pur_seq", PurSeq);

            return db.DBExecuteDataTable(s);
        }

        #region  取得採購收料單1,2,3

        public static DataTable OrderRV11()
        {
            DBAccess db = new DBAccess();
            // Lists receipt headers of kind RV11 that are not posted, oldest key-in date first.
            // The IS NULL test is needed because a null posted_flag makes <> 'P' unknown in SQL,
            // which would drop headers that were never flagged.
            string s = @"select rec_nbr,keyin_date,vendor_id,vendor_name,modifier,modify_date from pur_rec_mst
                           where (posted_flag <> 'P' or  posted_flag is null) and kind = 'RV11' order by keyin_date";

            return db.DBExecuteDataTable(s);
        }

        public static DataTable OrderRV14()
        {
            DBAccess db = new DBAccess();
            // Same filter and order as OrderRV11, for kind RV14.
            string s = @"select rec_nbr,keyin_date,vendor_id,vendor_name,modifier,modify_date from pur_rec_mst
                           where (posted_flag <> 'P' or  posted_flag is null) and kind = 'RV14' order by keyin_date";

            return db.DBExecuteDataTable(s);
        }

        public static DataTable OrderRV13()
        {
            DBAccess db = new DBAccess();
            // Same filter and order as OrderRV11, for kind RV13.
            string s = @"select rec_nbr,keyin_date,vendor_id,vendor_name,modifier,modify_date from pur_rec_mst
                           where (posted_flag <> 'P' or  posted_flag is null) and kind = 'RV13' order by keyin_date";

            return db.DBExecuteDataTable(s);
        }

        #endregion

        public static DataTable getOrderDetailOrderRV11(string rec_nbr)
        {
            DBAccess db = new DBAccess();
           
            // Reads a saved receipt's lines under the column names GetRec uses for open lines,
            // with null or 0 where the detail table keeps nothing, plus Index and the header's
            // vendor_id. rec_unit comes back as pur_unit, the column SaveRec took it from, and
            // O_rec_qty repeats the saved rec_qty. Index drops the first two characters of
            // rec_seq, the 00 that SaveRec put in front.
            string s = @"select pur_nbr,
                                  pur_seq,
                                  item_no,
                                  item_name,
                                  item_spk,
                                  pur_qty,
                                  rec_unit as pur_unit,
                                  stockroom,
                                  0 as wait_qty,
                                  null as lot_ctl,
                                  null as stockroom_loc_ctl,
                                  null as overage_allow,
                                  null as allow_qty,
                                  null as allow_qty_add,
                                  rec_qty,
                                  rec_qty as O_rec_qty,
                                  loc_no,
                                  lot_nbr as lot_nbr,
                                  SUBSTRING(rec_seq,3,8) as 'Index'
                                  ,(select vendor_id from pur_rec_mst where pur_rec_mst.rec_nbr = pur_rec_detail.rec_nbr) as vendor_id
                            from pur_rec_detail 
                           where rec_nbr = @rec_nbr";
            db.ClearParameter();
            db.AddParameter("@rec_nbr", rec_nbr);

            return db.DBExecuteDataTable(s);
        }

        public static DataTable getOrderDetailOrderRV14(string rec_nbr)
        {
            DBAccess db = new DBAccess();
          
            // Differs from the RV11 read in two columns. lot_ctl is 'Y' when the line has a
            // non-empty lot_nbr and 'N' when lot_nbr is null or empty, and O_rec_qty comes from
            // the wait_qty column instead of rec_qty.
            string s = @"select pur_nbr,
                                  pur_seq,
                                  item_no,
                                  item_name,
                                  item_spk,
                                  pur_qty,
                                  rec_unit as pur_unit,
                                  stockroom,
                                  0 as wait_qty ,
                                  case isnull(lot_nbr,'') when '' then 'N' else 'Y' end as  lot_ctl,
                                  null as stockroom_loc_ctl,
                                  null as overage_allow,
                                  null as allow_qty,
                                  null as allow_qty_add,
                                  rec_qty,
                                  wait_qty as O_rec_qty,
                                  loc_no,
                                  lot_nbr,
                                  SUBSTRING(rec_seq,3,8) as 'Index'
                                  ,(select vendor_id from pur_rec_mst where pur_rec_mst.rec_nbr = pur_rec_detail.rec_nbr) as vendor_id
                            from pur_rec_detail 
                           where rec_nbr = @rec_nbr";
             db.ClearParameter();
            db.AddParameter("@rec_nbr", rec_nbr);

            return db.DBExecuteDataTable(s);
        }

        public static DataTable getOrderDetailOrderRV13(string rec_nbr)
        {
            DBAccess db = new DBAccess();
           

            // Uses a different layout from the other two reads: doc_nbr and doc_seq come back as
            // rec_nbr and rec_seq, wait_qty as check_qty and rec_qty as return_qty, while rec_qty
            // and rs_type are null.
            string s = @"select doc_nbr as rec_nbr,
                                  doc_seq as rec_seq, 
                                  null as rs_type,
                                  item_no,
                                  rec_unit,
                                  null as rec_qty,
                                  stockroom,
                                  pur_nbr,
                                  pur_seq,
                                  item_name,
                                  item_spk,
                                  wait_qty as check_qty,
	                              rec_qty as return_qty ,
	                              loc_no, 
	                              SUBSTRING(rec_seq,3,8) as 'Index'
                                  ,(select vendor_id from pur_rec_mst where pur_rec_mst.rec_nbr = pur_rec_detail.rec_nbr) as vendor_id
                            from pur_rec_detail 
                           where rec_nbr = @rec_nbr";

            db.ClearParameter();
            db.AddParameter("@rec_nbr", rec_nbr);

            return db.DBExecuteDataTable(s);

        }

        public static DateTime GetBeforeDay(int beforedays, DateTime checkDate)
        {
            // Counts forward from checkDate. The query takes the first beforedays working days on
            // or after checkDate, those with non-zero work_hours, in the standard calendar named
            // in pps_ctl, and the last of them is returned. With beforedays 3 and checkDate a
            // working Friday followed by a weekend with zero hours, the rows are Friday, Monday
            // and Tuesday, so Tuesday comes back.
            StringBuilder strSql = new StringBuilder();
            // beforedays and the date are written into the SQL text, as a number and as
            // yyyy-MM-dd, rather than bound as parameters.
            strSql.AppendFormat(@" SELECT TOP {0}  calendar_id,work_hours,day_desc,convert(char,work_date,111) work_date
                             FROM bas_calendar_detail
                            WHERE calendar_id = (select  pps_ctl.std_calendar_id from pps_ctl) 
                              AND work_date >= '{1}'
                              AND work_hours <> 0
                            ORDER BY work_date ASC ", beforedays, checkDate.ToString("yyyy-MM-dd"));
            SybaseAccess db = new SybaseAccess();
            DataTable dtHours = db.DBExecuteDataTable(strSql.ToString());
            DateTime beforeDate = checkDate;
            // When the calendar holds fewer working days than asked, the result falls back to
            // plain calendar days: checkDate plus beforedays minus 1, so 3 gives checkDate plus 2.
            // beforedays is expected to be at least 1, since beforedays - 1 is also used as the
            // row index.
            if (dtHours.Rows.Count == beforedays)
            {
                beforeDate = Convert.ToDateTime(dtHours.Rows[beforedays - 1]["work_date"].ToString());
            }
            else //表示在營業日沒有足夠的天數
            {
                beforeDate = beforeDate.AddDays(beforedays - 1);
            }
            return beforeDate;
        }
    }
}
