/*
 * Creates and edits inspection-return receipt documents. SaveRec writes a new header row into
 * pur_rec_mst and one pur_rec_detail row for each input row, all in one transaction; UpdateRec
 * rewrites an existing document's detail rows by deleting and reinserting them. The lookup methods
 * read receipt lines that still hold uninspected quantity from pur_receive_detail through a
 * SybaseAccess object. Their output columns are mostly the ones the two save methods read back
 * from the DataTable they receive. GetMstSeq supplies the running number for a new document,
 * AddKeyParameters turns a quoted key list into bound parameters, and IsSortExpression must accept
 * caller sort text before it reaches SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;

namespace dorteRo.M.Pur.BO
{
    public class ReturnReceivePurPO
    {
        /// <summary>
        /// 執行驗退入庫的主檔
        /// </summary>
        /// <param name="dt"></param>
        public static string SaveRec(DataTable dt, string vendorId, string vendorName, string userId)
        { 
            // Returns the new document number on success, or the literal text "False" when
            // anything throws, so callers must compare against that string; the exception itself
            // is discarded after the rollback. The timestamp is taken once so that the header and
            // every detail row get the same modify_date.
            DateTime dateTime = DateTime.Now;
            dorteRo.BO.DBAccess db = new dorteRo.BO.DBAccess();
            int number = 0;
            string recNbr = "";
            try
            {
                // The lock, the number lookup, the header insert and every detail insert share
                // this transaction, so a failure on any detail row also removes the header.
                db.BeginTransaction();

                #region 寫入mst

                // The number is read under a lock that this transaction holds until Commit or
                // Rollback, so two saves running at the same moment take turns.
                db.ExecuteNonQuery("EXEC sp_getapplock 'pur_rec_mst', 'Exclusive'");
                // GetMstSeq returns 0 when no document exists yet for today, so the day's first
                // number ends in "001". If the stored suffix is not numeric, int.Parse inside
                // GetMstSeq throws, and the catch below turns that into "False".
                number = GetMstSeq();
                number++;
                // Example: if today's highest document ends in 007, number becomes 8 and the new
                // number ends in "008". PadLeft only sets a minimum width, so after 999 the suffix
                // becomes "1000". That four-digit suffix is why GetMstSeq sorts by length first.
                recNbr = String.Format("C{0}{1}", System.DateTime.Now.ToString("yyyyMMdd"), number.ToString().PadLeft(3, '0'));

                string sql = @"INSERT INTO pur_rec_mst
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

                // kind "RV13" is also written into every detail row, and UpdateRec deletes details
                // by this same value, so these constants must stay equal.
                db.AddParameter("@kind", "RV13");
                db.AddParameter("@rec_nbr", recNbr);
                // keyin_date keeps only the date part, while modify_date keeps the full time
                // captured at the start.
                db.AddParameter("@keyin_date", DateTime.Now.Date);
                db.AddParameter("@document_ctl", "Y");
                db.AddParameter("@vendor_id", vendorId);
                db.AddParameter("@vendor_name", vendorName);
                db.AddParameter("@modifier", userId);
                db.AddParameter("@modify_date", dateTime);

                db.ExecuteNonQuery(sql);

                #endregion 寫入mst

                #region 寫入明細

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

                // Each row must carry index, pur_nbr, pur_seq, rec_nbr, rec_seq, item_no,
                // item_name, item_spk, stockroom, loc_no, rec_unit, return_qty and check_qty. The
                // lookup queries below produce all of these except index. An empty table still
                // commits a header with no detail rows.
                foreach (DataRow dr in dt.Rows)
                {
                    // Clearing is required because the header's parameters, and then the previous
                    // row's, are still registered under the same names.
                    db.ClearParameter();

                    db.AddParameter("@kind", "RV13");
                    db.AddParameter("@rec_nbr", recNbr);
                    // rec_seq is "00" followed by the index text, not a fixed-width pad: index 3
                    // gives "003", but index 12 gives "0012".
                    db.AddParameter("@rec_seq", "00" + dr["index"].ToString()); 
                    db.AddParameter("@pur_nbr", dr["pur_nbr"]);
                    db.AddParameter("@pur_seq", dr["pur_seq"]);
                    // doc_nbr and doc_seq point back to the source receipt line. That line's own
                    // rec_nbr and rec_seq are renamed here because rec_nbr in this table holds the
                    // new document number.
                    db.AddParameter("@doc_nbr", dr["rec_nbr"]);
                    db.AddParameter("@doc_seq", dr["rec_seq"]);
                    db.AddParameter("@item_no", dr["item_no"]);
                    db.AddParameter("@item_name", dr["item_name"]);
                    db.AddParameter("@item_spk", dr["item_spk"]);
                    db.AddParameter("@stockroom", dr["stockroom"]);
                    db.AddParameter("@loc_no", dr["loc_no"]);
                    db.AddParameter("@rec_unit", dr["rec_unit"]);
                    // The returned quantity is stored as rec_qty and the pending inspection
                    // quantity as wait_qty, while pur_qty is always stored as "0".
                    db.AddParameter("@rec_qty", dr["return_qty"]);
                    db.AddParameter("@pur_qty", "0");
                    db.AddParameter("@wait_qty", dr["check_qty"]);
                    db.AddParameter("@modifier", userId);
                    db.AddParameter("@modify_date", dateTime);

                    db.ExecuteNonQuery(sql);
                }

                #endregion 寫入明細

                // The number is returned only after Commit, so a caller never receives a number
                // whose rows were rolled back.
                db.Commit();
                return recNbr;
            }
            catch (Exception ex)
            {
                db.Rollback();
                return "False";
            }
        }

        /// <summary>
        /// 執行驗退入庫-修改單頭
        /// </summary>
        /// <param name="dt"></param>
        public static bool UpdateRec(DataTable dt, string vendorId, string vendorName, string userId, string orderNo)
        { 
            // The method adds up the rows touched by every statement in re and returns true when
            // that total is positive. The inserted detail rows count too, so a non-empty table
            // gives true even if no header matched orderNo. Unlike SaveRec, any exception is
            // rethrown after the rollback instead of being turned into a return value.
            DateTime dateTime = DateTime.Now;
            int re = 0;
            dorteRo.BO.DBAccess db = new dorteRo.BO.DBAccess();
            try
            {
                // The header update, the delete and the reinserts commit or roll back together, so
                // a failed insert restores the old detail rows.
                db.BeginTransaction();

                #region 修改single

                // The header is matched on rec_nbr alone, while the detail delete below also
                // filters on kind "RV13".
                string sql = @"UPDATE pur_rec_mst
                                  SET modifier = @modifier
                                     ,modify_date = @modify_date
                                WHERE rec_nbr = @rec_nbr";

                db.AddParameter("@rec_nbr", orderNo);
                db.AddParameter("@modifier", userId);
                db.AddParameter("@modify_date", dateTime);

                re += db.ExecuteNonQuery(sql);

                #endregion 修改single

                #region 修改set

                #region 刪除set

                // Replacing every detail row instead of updating each one lets lines be added,
                // removed or renumbered in one pass; rec_seq is rebuilt from each row's index
                // exactly as in SaveRec.
                sql = "DELETE FROM pur_rec_detail WHERE kind = @kind and rec_nbr = @rec_nbr";

                // This drops the header's @modifier and @modify_date before the delete binds only
                // @kind and @rec_nbr.
                db.ClearParameter();
                db.AddParameter("@kind", "RV13");
                db.AddParameter("@rec_nbr", orderNo);

                re += db.ExecuteNonQuery(sql);

                #endregion 刪除set

                #region 新增set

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

                // Same column mapping as SaveRec's detail loop, with orderNo in place of a newly
                // drawn number. An empty table leaves the document with no detail rows at all.
                foreach (DataRow dr in dt.Rows)
                {
                    db.ClearParameter();

                    db.AddParameter("@kind", "RV13");
                    db.AddParameter("@rec_nbr", orderNo);
                    db.AddParameter("@rec_seq", "00" + dr["index"].ToString());
                    db.AddParameter("@pur_nbr", dr["pur_nbr"]);
                    db.AddParameter("@pur_seq", dr["pur_seq"]);
                    db.AddParameter("@doc_nbr", dr["rec_nbr"]);
                    db.AddParameter("@doc_seq", dr["rec_seq"]);
                    db.AddParameter("@item_no", dr["item_no"]);
                    db.AddParameter("@item_name", dr["item_name"]);
                    db.AddParameter("@item_spk", dr["item_spk"]);
                    db.AddParameter("@stockroom", dr["stockroom"]);
                    db.AddParameter("@loc_no", dr["loc_no"]);
                    db.AddParameter("@rec_unit", dr["rec_unit"]);
                    db.AddParameter("@rec_qty", dr["return_qty"]);
                    db.AddParameter("@pur_qty", "0");
                    db.AddParameter("@wait_qty", dr["check_qty"]);
                    db.AddParameter("@modifier", userId);
                    db.AddParameter("@modify_date", dateTime);

                    re += db.ExecuteNonQuery(sql);
                }

                #endregion

                #endregion 删除新增set
                db.Commit();
            }
            catch (Exception ex)
            {
                db.Rollback();
                throw ex;
            }

            if (re > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 自動取號
        /// </summary>
        /// <returns></returns>
        public static int GetMstSeq()
        {
            // The prefix is "C" followed by today's date as yyyyMMdd. Document numbers for the
            // same day share this prefix, so the highest one is the longest, then the last in order.
            string headStr = String.Format("C{0}",
                                         System.DateTime.Now.ToString("yyyyMMdd"));
            dorteRo.BO.DBAccess db = new dorteRo.BO.DBAccess();
            // "set rowcount 1" is Sybase's way of returning only the first row. With DESC
            // ordering by length, then by number, that row is today's highest document number.
            string sql = @"set rowcount 1 SELECT rec_nbr FROM pur_rec_mst
                           WHERE rec_nbr like @rec_nbr
                           ORDER BY len(rec_nbr) DESC, rec_nbr DESC";

            db.AddParameter("@rec_nbr", String.Format("{0}%", headStr));

            // No row means no document exists yet with today's prefix.
            DataTable dt = db.DBExecuteDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                // Removes the prefix and parses what remains: a top row of "C" plus the date plus
                // "012" yields 12. int.Parse throws a FormatException if anything other than
                // digits is left.
                return int.Parse(dt.Rows[0][0].ToString().Replace(headStr, ""));
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 獲取對應的單據
        /// </summary>
        /// <param name="vendorId"></param>
        /// <param name="keyList"></param>
        /// <returns></returns>
        public static DataTable GetPur(string vendorId, string keyList)
        {
            // Empty pur_nbr and item_no skip those two filters, so this lists every qualifying
            // line of the vendor except those in keyList.
            return GetPur(vendorId, keyList, "", "");
        }

        /// <summary>
        /// 獲取對應的單據
        /// </summary>
        /// <param name="vendorId"></param>
        /// <param name="keyList"></param>
        /// <param name="pur_nbr"></param>
        /// <param name="item_no"></param>
        /// <returns></returns>
        public static DataTable GetPur(string vendorId, string keyList, string pur_nbr, string item_no)
        {
            // check_qty and return_qty hold the same value, the uninspected remainder rounded to
            // one decimal: rec_qty 10, iqc_reject_qty 2 and iqc_acpt_qty 5.25 give 2.75, shown as
            // 2.8. loc_no is the item's default location in stockroom 'A', and is null when that
            // stockroom lacks loc_ctl 'Y' or the item has no default there.
            dorteRo.BO.SybaseAccess db = new dorteRo.BO.SybaseAccess();            
            // Picks the vendor's receipt lines with class and type '1', a status other than 'CA'
            // and transaction code 'IV04', whose received quantity still exceeds accepted plus
            // rejected quantity. The *= operator is the old outer-join form, so a line whose item
            // is missing from bas_item_master still appears, with null item_name and item_spk. The
            // outer parentheses close the base condition, so the clauses appended below join it
            // with AND.
            StringBuilder strSql = new StringBuilder(@"SELECT 
                                  pur_receive_detail.rec_nbr,   ---收料單號
                                  RTRIM( LTRIM (pur_receive_detail.rec_seq)) AS rec_seq,   ---序號
                                  pur_receive_detail.rs_type,   ----R/S
                                  pur_receive_detail.item_no,   --料品代號
                                  pur_receive_detail.rec_unit,   --單位
                                  pur_receive_detail.rec_qty,    ---數量
                                  pur_receive_detail.stockroom,   --廠庫代號(此欄位開窗不必帶出)
                                  pur_receive_detail.pur_nbr,   --採購單號(此欄位開窗不必帶出)
                                  pur_receive_detail.pur_seq,    ---採購序號(此欄位開窗不必帶出)
                                  bas_item_master.item_name,   ---料品名稱
                                  bas_item_master.item_spk,    ----料品規格
                                  convert(decimal(10,1),round(abs(pur_receive_detail.rec_qty - pur_receive_detail.iqc_reject_qty - pur_receive_detail.iqc_acpt_qty), 1)) as check_qty,  --待檢量
                                  convert(decimal(10,1),round(abs(pur_receive_detail.rec_qty - pur_receive_detail.iqc_reject_qty - pur_receive_detail.iqc_acpt_qty), 1)) as return_qty,  --驗退量                                                                             
                                  (select loc_no from bas_item_loc  where bas_item_loc.item_no=pur_receive_detail.item_no and bas_item_loc.loc_default ='Y' and  stockroom= (select stockroom from bas_stockroom where stockroom ='A' and loc_ctl = 'Y')) as loc_no --儲位
                             FROM pur_receive_detail,  pur_receive_master, bas_item_master  
                            WHERE ( pur_receive_detail.kind = pur_receive_master.kind ) and  
                                  ( pur_receive_detail.rec_nbr = pur_receive_master.rec_nbr ) and  
                                  ( pur_receive_detail.item_no *= bas_item_master.item_no ) and  
                                  ( (  pur_receive_master.rec_class = '1' ) AND 
                                  (  pur_receive_master.rec_type = '1' ) AND  
                                  ( pur_receive_detail.rec_detail_status <> 'CA' ) AND  
                                  ( pur_receive_detail.rec_qty > pur_receive_detail.iqc_acpt_qty+pur_receive_detail.iqc_reject_qty ) AND  
                                  ( pur_receive_master.vendor_id = @vendor_id ) AND  
                                  ( pur_receive_detail.transaction_code = 'IV04' ) ) ");
            // 查詢排除已選
            db.AddParameter("@vendor_id", vendorId);

            

            // Rows already chosen are excluded by comparing rec_nbr and rec_seq glued together
            // with no separator, so each key in keyList must be written in that same joined form.
            // The keys are bound as @key0, @key1 and so on.
            if (keyList != "")
                strSql.AppendFormat(" AND pur_receive_detail.rec_nbr + pur_receive_detail.rec_seq not in ({0})", AddKeyParameters(db, keyList, "@key"));
            //判斷查詢限制
            if (pur_nbr != "")
            {
                // The pur_nbr argument filters on the receipt master's rec_nbr, not on a purchase
                // number column, as a contains match: "123 " becomes "%123%". A null argument
                // passes the != "" test and then fails on Trim.
                strSql.Append(" AND pur_receive_master.rec_nbr LIKE @pur_nbr");
                db.AddParameter("@pur_nbr", "%" + pur_nbr.Trim() + "%");
            }
            if (item_no != "")
            {
                // Same contains match on the item code, trimmed before the wildcards are added.
                strSql.Append(" AND pur_receive_detail.item_no LIKE @item_no");
                db.AddParameter("@item_no", "%" + item_no.Trim() + "%");
            }            
            // The ordering is appended only after every optional filter, because ORDER BY must
            // come last in the statement.
            strSql.Append(" order by pur_receive_master.rec_nbr ASC ,pur_receive_detail.rec_seq ASC ");

            return db.DBExecuteDataTable(strSql.ToString());
        }

        /// <summary>
        /// 獲取對應的單據序
        /// </summary>
        /// <param name="vendorId"></param>
        /// <param name="rec_nbr"></param>
        /// <param name="keyList"></param>
        /// <returns></returns>
        public static DataTable GetPurseq(string vendorId, string rec_nbr, string keyList)
        {
            // Applies the same selection as GetPur, narrowed to one receipt number, with no ORDER
            // BY, so row order is left to the database.
            dorteRo.BO.SybaseAccess db = new dorteRo.BO.SybaseAccess();
            StringBuilder strSql = new StringBuilder(@"SELECT 
                                  pur_receive_detail.rec_nbr,   ---收料單號
                                  RTRIM( LTRIM (pur_receive_detail.rec_seq)) AS rec_seq,   ---序號
                                  pur_receive_detail.rs_type,   ----R/S
                                  pur_receive_detail.item_no,   --料品代號
                                  pur_receive_detail.rec_unit,   --單位
                                  pur_receive_detail.rec_qty,    ---數量
                                  pur_receive_detail.stockroom,   --廠庫代號(此欄位開窗不必帶出)
                                  pur_receive_detail.pur_nbr,   --採購單號(此欄位開窗不必帶出)
                                  pur_receive_detail.pur_seq,    ---採購序號(此欄位開窗不必帶出)
                                  bas_item_master.item_name,   ---料品名稱
                                  bas_item_master.item_spk,    ----料品規格
                                  convert(decimal(10,1),round(abs(pur_receive_detail.rec_qty - pur_receive_detail.iqc_reject_qty - pur_receive_detail.iqc_acpt_qty), 1) ) as check_qty,  --待檢量
                                  convert(decimal(10,1),round(abs(pur_receive_detail.rec_qty - pur_receive_detail.iqc_reject_qty - pur_receive_detail.iqc_acpt_qty), 1)) as return_qty,  --驗退量                                        
                                  (select loc_no from bas_item_loc  where bas_item_loc.item_no=pur_receive_detail.item_no and bas_item_loc.loc_default ='Y' and  stockroom= (select stockroom from bas_stockroom where stockroom ='A' and loc_ctl = 'Y')) as loc_no --儲位
                             FROM pur_receive_detail,  pur_receive_master, bas_item_master  
                            WHERE ( pur_receive_detail.kind = pur_receive_master.kind ) and  
                                  ( pur_receive_detail.rec_nbr = pur_receive_master.rec_nbr ) and  
                                  ( pur_receive_detail.item_no *= bas_item_master.item_no ) and  
                                  ( (  pur_receive_master.rec_class = '1' ) AND 
                                  ( pur_receive_master.rec_type = '1' ) AND  
                                  ( pur_receive_detail.rec_detail_status <> 'CA' ) AND  
                                  ( pur_receive_detail.rec_qty > pur_receive_detail.iqc_acpt_qty+pur_receive_detail.iqc_reject_qty ) AND  
                                  ( pur_receive_master.vendor_id = @vendorId ) AND  
                                  ( pur_receive_detail.rec_nbr = @rec_nbr ) AND 
                                  ( pur_receive_detail.transaction_code = 'IV04' ) ) ");
            db.ClearParameter();
            // 查詢排除已選
            db.AddParameter("@vendorId", vendorId);
            // The same vendor and receipt number are bound here, and IsExistrec_nbr checks exactly
            // this pairing.
            db.AddParameter("@rec_nbr", rec_nbr);
           
            if (keyList != "")
                strSql.AppendFormat(" AND pur_receive_detail.rec_nbr + pur_receive_detail.rec_seq not in ({0})", AddKeyParameters(db, keyList, "@key"));
            
            return db.DBExecuteDataTable(strSql.ToString());
        }
        /// <summary>
        /// 獲取原驗退單登錄單相關資料(根據id)
        /// </summary>
        /// <param name="id"></param>
        /// <param name="sort"></param>
        /// <returns></returns>
        public static DataTable GetRec(string id, string sort)
        {
            // This overload has no vendor condition, so an empty id returns every qualifying line
            // of every vendor.
            dorteRo.BO.SybaseAccess db = new dorteRo.BO.SybaseAccess();
            StringBuilder strSql = new StringBuilder();
            strSql.Append(@"SELECT pur_receive_detail.rec_nbr,   ---收料單號
                                  RTRIM( LTRIM (pur_receive_detail.rec_seq)) AS rec_seq,   ---序號
                                  pur_receive_detail.rs_type,   ----R/S
                                  pur_receive_detail.item_no,   --料品代號
                                  pur_receive_detail.rec_unit,   --單位
                                  pur_receive_detail.rec_qty,    ---數量
                                  pur_receive_detail.stockroom,   --廠庫代號(此欄位開窗不必帶出)
                                  pur_receive_detail.pur_nbr,   --採購單號(此欄位開窗不必帶出)
                                  pur_receive_detail.pur_seq,    ---採購序號(此欄位開窗不必帶出)
                                  bas_item_master.item_name,   ---料品名稱
                                  bas_item_master.item_spk,    ----料品規格
                                  convert(decimal(10,1), round(abs(pur_receive_detail.rec_qty - pur_receive_detail.iqc_reject_qty - pur_receive_detail.iqc_acpt_qty), 1)) as check_qty,  --待檢量
                                  convert(decimal(10,1), round(abs(pur_receive_detail.rec_qty - pur_receive_detail.iqc_reject_qty - pur_receive_detail.iqc_acpt_qty), 1)) as return_qty, --驗退量                                        
                                  (select loc_no from bas_item_loc  where bas_item_loc.item_no=pur_receive_detail.item_no and bas_item_loc.loc_default ='Y' and  stockroom= (select stockroom from bas_stockroom where stockroom ='A' and loc_ctl = 'Y')) as loc_no --儲位
                             FROM pur_receive_detail,  pur_receive_master, bas_item_master  
                            WHERE ( pur_receive_detail.kind = pur_receive_master.kind ) and  
                                  ( pur_receive_detail.rec_nbr = pur_receive_master.rec_nbr ) and  
                                  ( pur_receive_detail.item_no *= bas_item_master.item_no ) and  
                                  ( (  pur_receive_master.rec_class = '1' ) AND 
                                  (  pur_receive_master.rec_type = '1' ) AND  
                                  ( pur_receive_detail.rec_detail_status <> 'CA' ) AND  
                                  ( pur_receive_detail.rec_qty > pur_receive_detail.iqc_acpt_qty+pur_receive_detail.iqc_reject_qty )) AND                                   
                                  ( pur_receive_detail.transaction_code = 'IV04' )  ");
            if (id != "")
            {
                // id uses the same quoted, comma-separated format as keyList and is matched
                // against the same glued rec_nbr plus rec_seq; its parameters are named @id0, @id1
                // and so on.
                strSql.AppendFormat(" AND  (pur_receive_detail.rec_nbr + pur_receive_detail.rec_seq) in ({0}) ", AddKeyParameters(db, id, "@id"));
            }
            // Sort text is inserted into the SQL as written, so it is used only when
            // IsSortExpression accepts it. Any other value, including empty text, falls back to
            // ordering by the glued key.
            if (sort != "" && IsSortExpression(sort))
                strSql.AppendFormat(" order by {0} ", sort);
            else
                strSql.AppendFormat(" order by pur_receive_detail.rec_nbr + pur_receive_detail.rec_seq ");
            return db.DBExecuteDataTable(strSql.ToString());
        }

        /// <summary>
        /// 條碼驗證
        /// </summary>
        /// <param name="vendor_id"></param>
        /// <param name="rec_nbr"></param>
        /// <returns></returns>
        public static bool IsExistrec_nbr(string vendor_id, string rec_nbr)
        {
            // Returns true when the vendor has at least one line under rec_nbr that still awaits
            // inspection, using the same conditions as GetPurseq.
            dorteRo.BO.SybaseAccess db = new dorteRo.BO.SybaseAccess();
            string sql = @"SELECT count(*) 
                            FROM pur_receive_detail, pur_receive_master, bas_item_master  
                           WHERE ( pur_receive_detail.kind = pur_receive_master.kind ) and  
                                 ( pur_receive_detail.rec_nbr = pur_receive_master.rec_nbr ) and  
                                 ( pur_receive_detail.item_no *= bas_item_master.item_no ) and  
                               (
                                 (  pur_receive_master.rec_class = '1' ) AND  
                                 (  pur_receive_master.rec_type = '1' ) AND  
                                 ( pur_receive_detail.rec_detail_status <> 'CA' ) AND  
                                 ( pur_receive_detail.rec_qty > pur_receive_detail.iqc_acpt_qty+pur_receive_detail.iqc_reject_qty ) AND  
                                 ( pur_receive_master.vendor_id = @vendor_id ) AND  
                                 ( pur_receive_detail.rec_nbr = @rec_nbr ) AND 
                                 ( pur_receive_detail.transaction_code = 'IV04' )
                                )";
            db.AddParameter("@vendor_id", vendor_id);
            db.AddParameter("@rec_nbr", rec_nbr);
            DataTable dt = db.DBExecuteDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                // A null count comes back as DBNull, whose ToString is empty, so the empty-text
                // check keeps int.Parse from seeing it.
                if (dt.Rows[0][0].ToString() != "" && int.Parse(dt.Rows[0][0].ToString()) > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 獲取原驗退單登錄單相關資料(根據帳號和收料單號)
        /// </summary>
        /// <param name="vendorId"></param>
        /// <param name="rec_nbr"></param>
        /// <param name="rec_seq"></param>
        /// <returns></returns>
        public static DataTable GetRec(string vendorId, string rec_nbr, string rec_seq)
        {
            // Looks up one specific receipt line by vendor, receipt number and line number, with
            // the same conditions and columns as the list queries.
            dorteRo.BO.SybaseAccess db = new dorteRo.BO.SybaseAccess();
            string sql = @"SELECT pur_receive_detail.rec_nbr,--收料單號
                                  RTRIM( LTRIM (pur_receive_detail.rec_seq)) AS rec_seq,   ---序號
                                  pur_receive_detail.rs_type,        --R/S
                                  pur_receive_detail.item_no,        --料品代號
                                  pur_receive_detail.rec_unit,       --單位
                                  pur_receive_detail.rec_qty,        --數量
                                  pur_receive_detail.stockroom,      --廠庫代號(此欄位開窗不必帶出)
                                  pur_receive_detail.pur_nbr,        --採購單號(此欄位開窗不必帶出)
                                  pur_receive_detail.pur_seq,        --採購序號(此欄位開窗不必帶出)
                                  bas_item_master.item_name,         --料品名稱
                                  bas_item_master.item_spk,          --料品規格
                                  convert(decimal(10,1),round(abs(pur_receive_detail.rec_qty - pur_receive_detail.iqc_reject_qty - pur_receive_detail.iqc_acpt_qty), 1)) as check_qty,  --待檢量
                                  convert(decimal(10,1),round(abs(pur_receive_detail.rec_qty - pur_receive_detail.iqc_reject_qty - pur_receive_detail.iqc_acpt_qty), 1)) as return_qty,  --驗退量                                                                           
                                  (select loc_no from bas_item_loc  where bas_item_loc.item_no=pur_receive_detail.item_no and bas_item_loc.loc_default ='Y' and  stockroom= (select stockroom from bas_stockroom where stockroom ='A' and loc_ctl = 'Y')) as loc_no --儲位
                            FROM pur_receive_detail, pur_receive_master, bas_item_master  
                           WHERE ( pur_receive_detail.kind = pur_receive_master.kind ) and  
                                 ( pur_receive_detail.rec_nbr = pur_receive_master.rec_nbr ) and  
                                 ( pur_receive_detail.item_no *= bas_item_master.item_no ) and  
                               (
                                 (  pur_receive_master.rec_class = '1' ) AND  
                                 (  pur_receive_master.rec_type = '1' ) AND  
                                 ( pur_receive_detail.rec_detail_status <> 'CA' ) AND  
                                 ( pur_receive_detail.rec_qty > pur_receive_detail.iqc_acpt_qty+pur_receive_detail.iqc_reject_qty ) AND  
                                 ( pur_receive_master.vendor_id = @vendor_id ) AND  
                                 ( pur_receive_detail.rec_nbr = @rec_nbr ) AND 
                                 ( pur_receive_detail.rec_seq = @rec_seq ) AND 
                                 ( pur_receive_detail.transaction_code = 'IV04' )
                                )";
            // ?? "" binds a null argument as empty text rather than as a database null.
            db.AddParameter("@vendor_id", vendorId ?? "");
            db.AddParameter("@rec_nbr", rec_nbr ?? "");
            db.AddParameter("@rec_seq", rec_seq ?? "");
            return db.DBExecuteDataTable(sql);
        }

        /// <summary>
        /// Splits keyList on commas that are outside single quotes and registers each piece as a
        /// parameter named prefix plus its position. It returns those names joined by commas for
        /// use inside an IN list, and must share the db object that runs the query.
        /// </summary>
        private static string AddKeyParameters(dorteRo.BO.SybaseAccess db, string keyList, string prefix)
        {
            List<string> keys = new List<string>();
            StringBuilder current = new StringBuilder();
            // An unclosed quote leaves quoted true to the end, so every later comma stays inside
            // the last key.
            bool quoted = false;
            for (int i = 0; i < keyList.Length; i++)
            {
                // Whitespace outside quotes is dropped, so "A1, B2" and "A1,B2" give the same
                // keys, while spaces inside quotes are kept.
                char c = keyList[i];
                if (c == '\'')
                {
                    // Inside quotes a doubled quote stands for one quote character; i++ skips the
                    // second quote so it does not end the quoted text.
                    if (quoted && i + 1 < keyList.Length && keyList[i + 1] == '\'')
                    {
                        current.Append(c);
                        i++;
                    }
                    else
                        quoted = !quoted;
                }
                else if (!quoted && c == ',')
                {
                    // A comma outside quotes ends the current key, so a trailing comma produces an
                    // empty last key.
                    keys.Add(current.ToString());
                    current.Length = 0;
                }
                else if (quoted || !char.IsWhiteSpace(c))
                    current.Append(c);
            }
            // The final key has no comma after it and is added here, so the result always has at
            // least one name, even for empty input.
            keys.Add(current.ToString());

            StringBuilder names = new StringBuilder();
            // Example: "'A001', 'B''2'" yields the keys A001 and B'2, which are registered as
            // @key0 and @key1, and the method returns "@key0,@key1".
            for (int i = 0; i < keys.Count; i++)
            {
                string name = prefix + i.ToString();
                db.AddParameter(name, keys[i]);
                if (i > 0)
                    names.Append(",");
                names.Append(name);
            }
            return names.ToString();
        }

        /// <summary>
        /// Accepts either a single CASE expression or a comma-separated list of terms. Each term is
        /// one or more identifiers joined by +, with an optional ASC or DESC.
        /// </summary>
        private static bool IsSortExpression(string sort)
        {
            // An identifier starts with a letter or underscore and may carry one dotted prefix, so
            // "pur_receive_detail.item_no" matches but a three-part name does not. The CASE form
            // is tested on the whole text before any split, because commas inside WHEN literals
            // would otherwise break it apart. A CASE cannot be combined with other terms or
            // followed by ASC or DESC.
            const string ident = @"[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)?";
            // or the handler's CASE of such names WHEN 'quoted key' THEN whole number
            if (Regex.IsMatch(sort, @"^\s*CASE\s+" + ident + @"(\s*\+\s*" + ident + @")*(\s+WHEN\s+'([^']|'')*'\s+THEN\s+\d+)+\s+ELSE\s+\d+\s+END\s*$", RegexOptions.IgnoreCase))
                return true;
            Regex term = new Regex(@"^\s*" + ident + @"(\s*\+\s*" + ident + @")*(\s+(ASC|DESC))?\s*$", RegexOptions.IgnoreCase);
            // Each comma-separated part must match on its own: "rec_nbr DESC, item_no" passes,
            // while "rec_qty * 2" or the empty middle part of "a,,b" makes the whole text fail.
            foreach (string part in sort.Split(','))
            {
                if (!term.IsMatch(part))
                    return false;
            }
            // Reached only when every part matched.
            return true;
        }
    }
}
