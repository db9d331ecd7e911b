/*
 * Loads, searches and saves subcontract receipts: one header row in sub_recm and detail rows in
 * sub_recd, built from open subcontract order lines in sub_sof. GetSub and GetRec return candidate
 * order lines with their pending quantity and control flags. getOrderDetailOrder reloads a stored
 * receipt under largely the same column names. SaveRec and UpdateRec write a table of such rows
 * back inside one transaction, and SaveRec numbers a new receipt from GetMstSeq. Every list filter
 * goes through AddInParameters, which turns a comma-separated list into one bound parameter per
 * value.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using dorteRo.BO;

namespace LanveNo.M.Pur.BO
{
    public class ReceiveSubPO
    {

        /// <summary>
        /// Reloads the detail rows of one stored receipt. Stored columns are renamed to the names
        /// the search queries use (so_seq as so_nbr_step, stockroom as fin_ware, rec_qty as
        /// cde_wait_qty), so a saved receipt and a fresh search result share one shape. vendor_id
        /// and naj_offcut_weight come from the header by correlated subqueries, so every detail row
        /// repeats them. An unknown rec_nbr matches no rows.
        /// </summary>
        public static DataTable getOrderDetailOrder(string rec_nbr)
        {

            DBAccess db = new DBAccess();

            // lot_ctl and stockroom_loc_ctl are inferred here rather than read from settings: 'Y'
            // when the stored lot_nbr or loc_no is non-null and non-empty, else 'N'. Index is
            // characters 3 to 10 of rec_seq, which undoes the "00" prefix that SaveRec and
            // UpdateRec add.
            string sql = @"select so_nbr   --委外單號
                                 ,so_seq as so_nbr_step  --委外項次
                                 ,item_no   --料品代號
                                 ,item_name   --料品名稱
                                 ,item_spk   --料品規格
                                 ,so_qty   --委外量
                                 ,rec_unit   --單位
                                 ,stockroom as fin_ware   --廠庫
                                 ,wait_qty --待入量
                                 ,rec_qty as cde_wait_qty --驗收量
                                 ,case isnull(lot_nbr,'') when '' then 'N' else 'Y' end as  lot_ctl-- 判斷是否需要輸入批號
		                         ,lot_nbr --批號
                                 ,case isnull(loc_no,'') when '' then 'N' else 'Y' end as  stockroom_loc_ctl--判斷是否要輸入儲位
	                             ,loc_no   --儲位
                                 ,naj_steel_no--鋼捲號
                                 ,naj_bar_qty --條數                                 
                                 ,naj_offcut_share --邊料分攤
                                 ,SUBSTRING(rec_seq,3,8) as 'Index'   --序號
                                 ,(select vendor_id from sub_recm where sub_recm.rec_nbr = sub_recd.rec_nbr) as vendor_id
                                 ,(select naj_offcut_weight from sub_recm where sub_recm.rec_nbr = sub_recd.rec_nbr) as naj_offcut_weight
                          from sub_recd 
                          where rec_nbr = @rec_nbr";
            db.ClearParameter();
            db.AddParameter("@rec_nbr", rec_nbr);

            return db.DBExecuteDataTable(sql);      
          
        }


        /// <summary>
        /// Overload with no order-number filter. It passes an empty so_nbr, which the five-argument
        /// GetSub treats as no filter.
        /// </summary>
        public static DataTable GetSub(string vendorId, DateTime planRecvDate, string keyList, string naj_steel_no)
        {

            return GetSub(vendorId, planRecvDate, keyList,"",naj_steel_no);
        }


        /// <summary>
        /// Finds one vendor's subcontract order lines that are open (status OP or IN), due on or
        /// before planRecvDate, and not yet fully received. vendorId and planRecvDate always
        /// filter. keyList, so_nbr and naj_steel_no add conditions only when they are not empty.
        /// </summary>
        public static System.Data.DataTable GetSub(string vendorId, DateTime planRecvDate, string keyList, string so_nbr, string naj_steel_no)
        {
            SybaseAccess db = new SybaseAccess();


            StringBuilder sql = new StringBuilder();
            // cde_wait_qty is the quantity still to receive, with rejected quantities added back
            // to the pending amount. For example, so_qty 100, rec_qty 40, iqc_reject_qty 5 and
            // rec_reject_qty 0 give abs(100 - 40 + 5 + 0) = 65, and the last WHERE line keeps the
            // row because 100 > 40 - 5 - 0. Bar count and offcut share start at zero.
            sql.Append(@" SELECT sub_sof.so_nbr,   --委外單號
                                       sub_sof.so_nbr_step,  --委外項次
                                       sub_sof.item_no,   --料品代號
                                       bas_item_master.item_name,   --料品名稱
                                       bas_item_master.item_spk,   --料品規格
                                       sub_sof.so_qty,   --委外量
                                       sub_sof.so_um as rec_unit,   --『搜尋委外單』畫面的「委外單位」欄位,帶入明細「單位」欄位
                                       sub_sof.fin_ware,   --廠庫
                                       abs(sub_sof.so_qty - sub_sof.rec_qty + sub_sof.iqc_reject_qty + sub_sof.rec_reject_qty) as cde_wait_qty --搜尋委外單』畫面的「待入量」欄位,帶入明細「驗收量」欄位
                                       ,sub_sof.naj_steel_no --鋼捲號
                                       ,0 as naj_bar_qty --條數
                                       ,0.000 as naj_offcut_share --邊料分攤
                                  FROM sub_sof,bas_item_master  
                                 WHERE (sub_sof.item_no = bas_item_master.item_no)
                                   AND (sub_sof.so_status in ( 'OP','IN' )) 
                                   AND  sub_sof.vendor_id = @vendor_id
                                   AND  sub_sof.so_required_date <= @so_required_date
                                   AND  sub_sof.so_qty > (sub_sof.rec_qty - sub_sof.iqc_reject_qty - sub_sof.rec_reject_qty)");

            db.AddParameter("@vendor_id", vendorId);
            db.AddParameter("@so_required_date", planRecvDate);

            // keyList holds order-line keys that are already picked. A line is left out when its
            // so_nbr joined with so_nbr_step matches one of them. AddInParameters binds each key
            // separately and returns the parameter names for the IN list.
            if (keyList != "")
            {
                sql.AppendFormat(" AND sub_sof.so_nbr + sub_sof.so_nbr_step not in ({0})", AddInParameters(db, keyList, "@key_list"));
            }
            
            // so_nbr is compared only with the empty string, so the "" passed by the four-argument
            // overload turns this filter off.
            if (so_nbr != "")
            {
                sql.Append(" AND sub_sof.so_nbr = @so_nbr ");
                db.AddParameter("@so_nbr", so_nbr);
            }

            //鋼捲號20191016若有輸入則條件篩選
            if (!string.IsNullOrEmpty(naj_steel_no))
            {
                // Unlike the so_nbr check, a null steel number is also treated as no filter.
                sql.Append(" AND sub_sof.naj_steel_no = @naj_steel_no ");
                db.AddParameter("@naj_steel_no", naj_steel_no);
            }

            // Highest order numbers come first, then lines in step order within each order.
            sql.Append(" order by sub_sof.so_nbr desc, sub_sof.so_nbr_step ");

            return db.DBExecuteDataTable(sql.ToString());
        }

        /// <summary>
        /// Looks up specific order lines by key, with no vendor, date or exclusion filter. id is a
        /// comma-separated list of so_nbr+so_nbr_step keys, in the syntax AddInParameters parses.
        /// </summary>
        public static DataTable GetRec(string id)
        {
            return GetRec("","","","",id,"");
        }

        /// <summary>
        /// Same key lookup, limited to one vendor.
        /// </summary>
        public static DataTable GetRec(string id, string vendorId)
        {
            return GetRec(vendorId, "", "", "", id, "");
        }

        /// <summary>
        /// Shared query behind both public overloads. It keeps open, not fully received lines under
        /// the same pending-quantity rule as GetSub, and adds lot and location control flags. Each
        /// filter is appended only when its argument is non-empty, so a call with every argument
        /// empty returns every open line. wait_qty and cde_wait_qty start equal.
        /// </summary>
        private static DataTable GetRec(string vendorId, string purNbr, string planRecvDate, string keyList, string id, string purSeq)
        {
            SybaseAccess db = new SybaseAccess();

            StringBuilder sql = new StringBuilder();
            // loc_no is the item's default location in the line's fin_ware stockroom. It is found
            // only when that stockroom has loc_ctl 'Y'; otherwise it is null. Because the subquery
            // is used as a single value, it must yield at most one row.
            sql.Append(@"  SELECT sub_sof.so_nbr   --委外單號
                                       ,sub_sof.so_nbr_step  --委外項次
                                       ,sub_sof.item_no   --料品代號
                                       ,bas_item_master.item_name   --料品名稱
                                       ,bas_item_master.item_spk   --料品規格
                                       ,sub_sof.so_qty   --委外量
                                       ,sub_sof.so_um as rec_unit   --『搜尋委外單』畫面的「委外單位」欄位,帶入明細「單位」欄位
                                       ,sub_sof.fin_ware   --廠庫
                                       ,abs(sub_sof.so_qty - sub_sof.rec_qty + sub_sof.iqc_reject_qty + sub_sof.rec_reject_qty) as wait_qty --待入量
                                       ,abs(sub_sof.so_qty - sub_sof.rec_qty + sub_sof.iqc_reject_qty + sub_sof.rec_reject_qty) as cde_wait_qty --驗收量
                                       ,bas_item_master.lot_ctl -- 判斷是否需要輸入批號
		                               ,sub_sof.lot_nbr --批號
    		                           ,(select loc_ctl from bas_stockroom where bas_stockroom.stockroom = sub_sof.fin_ware) as stockroom_loc_ctl  --判斷是否要輸入儲位
	                                   ,( SELECT bas_item_loc.loc_no FROM bas_item_loc ,bas_stockroom
                                           WHERE bas_item_loc.item_no = sub_sof.item_no AND bas_item_loc.stockroom = bas_stockroom.stockroom 
                                             AND sub_sof.fin_ware = bas_item_loc.stockroom
                                             AND bas_item_loc.loc_default ='Y' AND bas_stockroom.loc_ctl = 'Y' ) as loc_no   --儲位
                                       ,sub_sof.naj_steel_no --鋼捲號
                                       ,0 as naj_bar_qty --條數
                                       ,0.000 as naj_offcut_share --邊料分攤
                            FROM sub_sof,bas_item_master  
                           WHERE (sub_sof.item_no = bas_item_master.item_no)
                             AND (sub_sof.so_status in ( 'OP','IN' )) 
                             AND sub_sof.so_qty > (sub_sof.rec_qty - sub_sof.iqc_reject_qty - sub_sof.rec_reject_qty) ");

            db.ClearParameter();
            if (!string.IsNullOrEmpty(vendorId))
            {
                sql.Append(" AND  sub_sof.vendor_id = @vendor_id ");
                db.AddParameter("@vendor_id", vendorId);
            }

            if (!string.IsNullOrEmpty(planRecvDate))
            {
                sql.AppendFormat(" AND  sub_sof.so_required_date <= @so_required_date ");
                db.AddParameter("@so_required_date", planRecvDate);
            }

            if (!string.IsNullOrEmpty(keyList))
            {
                sql.AppendFormat(" AND sub_sof.so_nbr + sub_sof.so_nbr_step not in ({0})", AddInParameters(db, keyList, "@key_list"));
            }

            if (!string.IsNullOrEmpty(id))
            {
                // id is trimmed before parsing, and only lines whose joined key is in the list are
                // kept. keyList above removes keys, so a key that appears in both lists is
                // excluded.
                sql.AppendFormat(" AND sub_sof.so_nbr + sub_sof.so_nbr_step in ({0}) ", AddInParameters(db, id.Trim(), "@id_list"));
            }


            sql.Append(" order by sub_sof.so_nbr desc, sub_sof.so_nbr_step ");

            return db.DBExecuteDataTable(sql.ToString());
        }

        /// <summary>
        /// Reads the offcut-share switch from the first sub_ctl row. It returns true only when the
        /// trimmed value is "Y". "N", any other text, or no value at all give false.
        /// </summary>
        public static bool naj_offcut_share_yn() 
        {
            bool result = false;
            SybaseAccess db = new SybaseAccess();
            db.ClearParameter();
            object value = db.DBExecuteScalar(@"SELECT TOP 1 naj_offcut_share_yn FROM sub_ctl");
            
            if (value != null)
            {
                if (value.ToString().Trim() == "Y")
                {
                    result = true;
                }
                if (value.ToString().Trim() == "N")
                {
                    result = false;
                }
            }
            return result;
        }


        /// <summary>
        /// Creates a new receipt: one sub_recm header plus one sub_recd row per row of dt, all in
        /// one transaction, and returns the new receipt number. dt must have the columns index,
        /// so_nbr, so_nbr_step, item_no, item_name, item_spk, fin_ware, loc_no, lot_nbr, rec_unit,
        /// cde_wait_qty, so_qty, wait_qty, naj_bar_qty, naj_steel_no and naj_offcut_share. If one
        /// is missing, the DataRow indexer throws and everything rolls back. An empty dt still
        /// creates a header with no details.
        /// </summary>
        public static string SaveRec(System.Data.DataTable dt, string vendorId, string vendorName, string userId, string naj_offcut_weight)
        {
            DateTime now = DateTime.Now;
            DBAccess db = new DBAccess();
            string orderNo = string.Empty;

            try
            {
                // The last sequence is read inside the transaction, under a lock that it holds
                // until Commit or Rollback, and the new number is built from it plus one.
                db.BeginTransaction();
                db.ExecuteNonQuery("EXEC sp_getapplock 'sub_recm', 'Exclusive'");
                int seq = GetMstSeq();
                seq++;
                // A receipt number is "B", then the eight-digit date, then the sequence padded to
                // at least three digits, so a last sequence of 7 gives a number ending in 008.
                // PadLeft never truncates, so sequence 1000 stays four digits, and GetMstSeq's
                // length-first ordering still ranks it highest.
                orderNo = string.Format("B{0}{1}", DateTime.Now.ToString("yyyyMMdd"), seq.ToString().PadLeft(3, '0'));

                string INSERT_STR = @"INSERT INTO sub_recm
                               (
                                 kind
                                ,rec_nbr
                                ,keyin_date
                                ,document_ctl
                                ,vendor_id
                                ,vendor_name
                                ,modifier
                                ,modify_date
                                ,naj_offcut_weight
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
                                ,@naj_offcut_weight
                               )";
                // kind is fixed at SV11 and keyin_date is today with no time part. modify_date
                // uses the single now captured at the start, so the header and all details share
                // one timestamp.
                db.AddParameter("@kind", "SV11" );
                db.AddParameter("@rec_nbr", orderNo );
                db.AddParameter("@keyin_date", DateTime.Now.Date );
                db.AddParameter("@document_ctl", "Y");
                db.AddParameter("@vendor_id", vendorId);
                db.AddParameter("@vendor_name", vendorName);
                db.AddParameter("@modifier", userId);
                db.AddParameter("@modify_date", now);
                db.AddParameter("@naj_offcut_weight", naj_offcut_weight);
                db.ExecuteNonQuery(INSERT_STR);

                INSERT_STR = @"INSERT INTO sub_recd
                            (
                             kind
                            ,rec_nbr
                            ,rec_seq
                            ,so_nbr
                            ,so_seq
                            ,doc_nbr
                            ,doc_seq
                            ,item_no
                            ,item_name
                            ,item_spk
                            ,stockroom
                            ,loc_no
                            ,lot_nbr
                            ,rec_unit
                            ,rec_qty
                            ,so_qty
                            ,wait_qty
                            ,modifier
                            ,modify_date
                            ,naj_bar_qty
                            ,naj_steel_no
                            ,naj_offcut_share
                            )
                            VALUES
                            (
                             @kind
                            ,@rec_nbr
                            ,@rec_seq
                            ,@so_nbr
                            ,@so_seq
                            ,@doc_nbr
                            ,@doc_seq
                            ,@item_no
                            ,@item_name
                            ,@item_spk
                            ,@stockroom
                            ,@loc_no
                            ,@lot_nbr
                            ,@rec_unit
                            ,@rec_qty
                            ,@so_qty
                            ,@wait_qty
                            ,@modifier
                            ,@modify_date
                            ,@naj_bar_qty
                            ,@naj_steel_no
                            ,@naj_offcut_share
                           )";
                // One insert per row. Each pass clears and rebinds every parameter, because every
                // row reuses the same parameter names.
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    db.ClearParameter();
                    db.AddParameter("@kind", "SV11");
                    db.AddParameter("@rec_nbr", orderNo.Trim() );
                    // rec_seq is "00" plus the row index, so index "01" is stored as "0001".
                    // getOrderDetailOrder reads back SUBSTRING(rec_seq,3,8), which returns "01",
                    // so the round trip holds for indexes of up to eight characters.
                    db.AddParameter("@rec_seq", "00" + dr["index"].ToString().Trim());
                    db.AddParameter("@so_nbr", dr["so_nbr"].ToString().Trim());
                    db.AddParameter("@so_seq", dr["so_nbr_step"].ToString().Trim());
                    db.AddParameter("@doc_nbr", "");
                    db.AddParameter("@doc_seq", "");
                    db.AddParameter("@item_no", dr["item_no"].ToString().Trim());
                    db.AddParameter("@item_name", dr["item_name"].ToString().Trim());
                    db.AddParameter("@item_spk", dr["item_spk"].ToString().Trim());
                    db.AddParameter("@stockroom", dr["fin_ware"].ToString().Trim());
                    db.AddParameter("@loc_no", dr["loc_no"].ToString().Trim());
                    db.AddParameter("@lot_nbr", dr["lot_nbr"].ToString().Trim());
                    db.AddParameter("@rec_unit", dr["rec_unit"].ToString().Trim());
                    // The accepted quantity, carried in cde_wait_qty, is stored as rec_qty, and
                    // getOrderDetailOrder maps it back to cde_wait_qty.
                    db.AddParameter("@rec_qty", dr["cde_wait_qty"].ToString().Trim());
                    db.AddParameter("@so_qty", dr["so_qty"].ToString().Trim());
                    db.AddParameter("@wait_qty", dr["wait_qty"].ToString().Trim());
                    db.AddParameter("@modifier", userId.Trim());
                    db.AddParameter("@modify_date", now);
                    db.AddParameter("@naj_bar_qty", dr["naj_bar_qty"].ToString().Trim());
                    db.AddParameter("@naj_steel_no", dr["naj_steel_no"].ToString().Trim());
                    db.AddParameter("@naj_offcut_share", dr["naj_offcut_share"].ToString().Trim());
                    db.ExecuteNonQuery(INSERT_STR);
                }

                db.Commit();
            }
            catch (Exception ex)
            {
                // Rollback discards the header and any detail rows already inserted. The exception
                // is rethrown so the caller sees the failure, and no receipt number is returned.
                db.Rollback();
                throw ex;
            }

            // orderNo is returned only after Commit succeeds.
            return orderNo;
        }

        /// <summary>
        /// Rewrites an existing receipt in one transaction. It updates the header's modifier,
        /// modify_date and naj_offcut_weight, deletes all its SV11 detail rows, then inserts dt's
        /// rows afresh. It needs the same dt columns as SaveRec and returns true when the summed
        /// count of affected rows is above zero.
        /// </summary>
        public static bool UpdateRec(System.Data.DataTable dt, string vendorId, string vendorName, string userId, string orderNo, string naj_offcut_weight)
        {

            DateTime now = DateTime.Now;
            DBAccess db = new DBAccess();
            int cnt = 0;

            try
            {
                db.BeginTransaction();

                //更新單頭                        
                string sql = @"UPDATE sub_recm
                                  SET modifier = @modifier
                                     ,modify_date = @modify_date
                                     ,naj_offcut_weight = @naj_offcut_weight
                                WHERE rec_nbr = @rec_nbr";
                db.AddParameter("@rec_nbr", orderNo);
                db.AddParameter("@modifier", userId);
                db.AddParameter("@modify_date", now);
                db.AddParameter("@naj_offcut_weight", naj_offcut_weight);
                // cnt sums the rows touched by the update, the delete and each insert. A matching
                // header alone makes it at least 1, so the result is true even when dt is empty
                // and every detail is removed.
                cnt += db.ExecuteNonQuery(sql);

                // Deleting and reinserting replaces the whole detail set. Rows dropped from dt
                // disappear, and rec_seq values are rebuilt from the current index column.
                // ClearParameter drops the header parameters before the delete binds its own.
                string Del_Str = "DELETE FROM sub_recd WHERE kind = @kind and rec_nbr = @rec_nbr";
                db.ClearParameter();
                db.AddParameter("@kind", "SV11");
                db.AddParameter("@rec_nbr", orderNo);
                cnt += db.ExecuteNonQuery(Del_Str);
                           

                //新增更新明細     
                sql = @"INSERT INTO sub_recd
                            (
                             kind
                            ,rec_nbr
                            ,rec_seq
                            ,so_nbr
                            ,so_seq
                            ,doc_nbr
                            ,doc_seq
                            ,item_no
                            ,item_name
                            ,item_spk
                            ,stockroom
                            ,loc_no
                            ,lot_nbr
                            ,rec_unit
                            ,rec_qty
                            ,so_qty
                            ,wait_qty
                            ,modifier
                            ,modify_date
                            ,naj_bar_qty
                            ,naj_steel_no
                            ,naj_offcut_share
                            )
                            VALUES
                            (
                             @kind
                            ,@rec_nbr
                            ,@rec_seq
                            ,@so_nbr
                            ,@so_seq
                            ,@doc_nbr
                            ,@doc_seq
                            ,@item_no
                            ,@item_name
                            ,@item_spk
                            ,@stockroom
                            ,@loc_no
                            ,@lot_nbr
                            ,@rec_unit
                            ,@rec_qty
                            ,@so_qty
                            ,@wait_qty
                            ,@modifier
                            ,@modify_date
                            ,@naj_bar_qty
                            ,@naj_steel_no
                            ,@naj_offcut_share
                           )";
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    db.ClearParameter();
                    db.AddParameter("@kind", "SV11");
                    db.AddParameter("@rec_nbr", orderNo);
                    // Same "00" + index rule as SaveRec, so getOrderDetailOrder can recover the
                    // index.
                    db.AddParameter("@rec_seq", "00" + dr["index"]);
                    // Unlike SaveRec, most values here are bound as the raw cell objects rather
                    // than trimmed strings. Only wait_qty and the naj columns are converted and
                    // trimmed.
                    db.AddParameter("@so_nbr", dr["so_nbr"]);
                    db.AddParameter("@so_seq", dr["so_nbr_step"]);
                    db.AddParameter("@doc_nbr", "");
                    db.AddParameter("@doc_seq", "");
                    db.AddParameter("@item_no", dr["item_no"] );
                    db.AddParameter("@item_name", dr["item_name"]);
                    db.AddParameter("@item_spk", dr["item_spk"]);
                    db.AddParameter("@stockroom", dr["fin_ware"]);
                    db.AddParameter("@loc_no", dr["loc_no"]);
                    db.AddParameter("@lot_nbr", dr["lot_nbr"]);
                    db.AddParameter("@rec_unit", dr["rec_unit"]);
                    db.AddParameter("@rec_qty", dr["cde_wait_qty"]);
                    db.AddParameter("@so_qty", dr["so_qty"]);
                    db.AddParameter("@wait_qty", dr["wait_qty"].ToString().Trim());
                    db.AddParameter("@modifier", userId);
                    db.AddParameter("@modify_date", now);
                    db.AddParameter("@naj_bar_qty", dr["naj_bar_qty"].ToString().Trim());
                    db.AddParameter("@naj_steel_no", dr["naj_steel_no"].ToString().Trim());
                    db.AddParameter("@naj_offcut_share", dr["naj_offcut_share"].ToString().Trim());
                    cnt += db.ExecuteNonQuery(sql);
                }

                db.Commit();
            }
            catch (Exception ex)
            {
                db.Rollback();
                throw ex;
            }

            if (cnt > 0)
            {
                return true;
            }

            return false;
        }
        


        /// <summary>
        /// Returns the highest sequence used so far today, or 0 if there is none. It takes the
        /// numeric suffix of the largest rec_nbr that starts with "B" and today's date.
        /// </summary>
        public static int GetMstSeq()
        {
            string prefix = string.Format("B{0}", DateTime.Now.ToString("yyyyMMdd"));
            DBAccess db = new DBAccess();

            // set rowcount 1 limits the result to one row. Ordering by length first makes a
            // four-digit suffix such as 1000 rank above 999, which a plain text sort would not do.
            string strSQL = @"set rowcount 1 SELECT rec_nbr FROM sub_recm
                           WHERE rec_nbr like @rec_nbr
                           ORDER BY len(rec_nbr) DESC, rec_nbr DESC";

            db.AddParameter("@rec_nbr", string.Format("{0}%", prefix));
            DataTable dt = db.DBExecuteDataTable(strSQL);

            if (dt != null && dt.Rows.Count > 0)
            {
                // Removing the prefix leaves only the digits, so a top row ending in 012 parses to
                // 12. A suffix that is not a number makes int.Parse throw.
                return int.Parse(dt.Rows[0][0].ToString().Replace(prefix, ""));
            }
            // With no receipt yet today, SaveRec's increment makes the first number end in 001.
            return 0;
        }

        //取得條數要檢查輸入值
        public static DataTable checknaj_bar_qty(string id)
        {
            // Returns naj_bar_qty for the open, not fully received order lines whose
            // so_nbr+so_nbr_step key is in the comma-separated id list. It uses the same open-line
            // rules as GetRec.
            SybaseAccess db = new SybaseAccess();
            
            db.ClearParameter();

            string sql = string.Format(@" SELECT naj_bar_qty 
                                  FROM sub_sof 
                                 WHERE (sub_sof.so_status in ( 'OP','IN' )) 
                                   AND sub_sof.so_qty > (sub_sof.rec_qty - sub_sof.iqc_reject_qty - sub_sof.rec_reject_qty)
	                               AND sub_sof.so_nbr +  sub_sof.so_nbr_step in ({0}) ", AddInParameters(db, id.Trim(), "@id_list"));
            return db.DBExecuteDataTable(sql);
        }

        //將以逗號分隔的值清單(可含單引號字串)逐一加入參數,回傳參數名稱清單
        private static string AddInParameters(SybaseAccess db, string list, string prefix)
        {
            // Binds each value as a parameter named prefix plus a running count, and returns the
            // names joined with commas. For example, "'A1', 'B''2',C3" with prefix @key_list binds
            // @key_list0 = A1, @key_list1 = B'2 and @key_list2 = C3, and returns
            // "@key_list0,@key_list1,@key_list2".
            StringBuilder names = new StringBuilder();
            int count = 0;
            int i = 0;
            // Each pass reads one item and moves i past the comma that ends it. A trailing comma
            // adds no empty item, because i then reaches the end. Two commas in a row, a leading
            // comma, or a list of only spaces each bind an empty-string value.
            while (i < list.Length)
            {
                while (i < list.Length && char.IsWhiteSpace(list[i])) i++;
                StringBuilder value = new StringBuilder();
                // For a quoted item, characters are copied up to the closing quote, and a doubled
                // quote ('') is read as one literal quote. An unclosed quote takes the rest of the
                // list. Any text between the closing quote and the next comma is skipped.
                if (i < list.Length && list[i] == '\'')
                {
                    i++;
                    while (i < list.Length)
                    {
                        if (list[i] == '\'')
                        {
                            if (i + 1 < list.Length && list[i + 1] == '\'')
                            {
                                value.Append('\'');
                                i += 2;
                                continue;
                            }
                            i++;
                            break;
                        }
                        value.Append(list[i]);
                        i++;
                    }
                    while (i < list.Length && list[i] != ',') i++;
                }
                else
                {
                    // An unquoted item is everything up to the next comma, with surrounding spaces
                    // trimmed.
                    int start = i;
                    while (i < list.Length && list[i] != ',') i++;
                    value.Append(list.Substring(start, i - start).Trim());
                }
                // Steps over the ending comma, or past the end of the list for the last item.
                i++;
                string name = prefix + count++;
                if (names.Length > 0) names.Append(",");
                names.Append(name);
                db.AddParameter(name, value.ToString());
            }
            return names.ToString();
        }
    }
}
