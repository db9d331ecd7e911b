/*
 * Collects open inventory-transaction lines and receipt lines through SybaseAccess and saves a
 * user's selection as a numbered local document through DBAccess. The local document is a master
 * row, detail rows and per-detail receipt rows. GetOrderList and GetRec supply candidate lines,
 * GetJITRec supplies receipt rows for one line, and SaveRec numbers the document through GetMstSeq
 * and inserts all three tables in one transaction. GetRecWeb, GetWebOrder and GetJITRecQuery read
 * a saved document back in the same column shapes, and UpdateRec rewrites it. The class keeps no
 * fields; each method creates its own access object, so the only link between calls is the data
 * the caller passes along.
 */
namespace LanveNo.M.Pur.BO
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Data;
    using dorteRo.BO;
    using System.Data.SqlClient; 

    /// <summary>
    /// 採購不良品退貨
    /// </summary>
    public class Site_Part_rec_ret_invPO
    {

        /// <summary>
        /// 依入庫類型取出單號
        /// </summary>
        /// <param name="kind">入庫類型</param>
        /// <param name="Sdate">單號開始日期</param>
        /// <param name="Edate">單號結束日期</param>
        /// <returns>傳回入入庫單號</returns>
        public static DataTable GetOrderList(string kind, string Sdate, string Edate, 
        string SOrderNo, string EOrderNo)
        {
            // Lists open master orders of one kind, optionally bounded by date and order number.
            // Unlike GetRec, the kind filter is always applied, so an empty kind filters on kind =
            // '' instead of dropping the condition.
            SybaseAccess db = new SybaseAccess();
            StringBuilder sqlComm = new StringBuilder();
            sqlComm.Append(@"select inv_nbr, inv_date 
  from inv_transaction_master
                                                      where inv_head_status = 'OP'
                                                        and kind = @kind");
            db.AddParameter("@kind", kind);
            // Each bound is added only when its argument is non-empty, and all bounds are
            // inclusive. Passing both dates empty, for example, returns every open order of the
            // kind.
            if (!string.IsNullOrEmpty(Sdate))
            {
                sqlComm.Append(" and inv_date >= @Sdate ");
                db.AddParameter("@Sdate", Sdate);
            }
            if (!string.IsNullOrEmpty(Edate))
            {
                sqlComm.Append(" and inv_date <= @Edate ");
                db.AddParameter("@Edate", Edate);
            }

            if (!string.IsNullOrEmpty(EOrderNo))
            {
                sqlComm.Append(" and inv_nbr <= @EOrderNo ");
                db.AddParameter("@EOrderNo", EOrderNo);
            }
            if (!string.IsNullOrEmpty(SOrderNo))
            {
                sqlComm.Append(" and inv_nbr >= @SOrderNo ");
                db.AddParameter("@SOrderNo", SOrderNo);
            }

            // Sorting by inv_nbr first gives callers order numbers in ascending sequence; inv_date
            // only breaks ties.
            sqlComm.Append(" order by inv_nbr, inv_date ");
            return db.DBExecuteDataTable(sqlComm.ToString());

        }

        /// <summary>
        /// 依單號明細編號清單撈取盤庫明細
        /// </summary>
        /// <param name="ids">盤庫單號明細清單</param>
        /// <returns>庫存庫存資料表</returns>
        public static DataTable GetRec(string ids)
        {
            // Fetches specific lines by key list. Every other filter is passed empty, so only the
            // open-status condition and the ids inclusion list constrain the result.
            return GetRec("", "", "", "", "", "", ids,"","");
        }

        /// <summary>
        ///  依單號明細編號清單撈取盤庫明細
        /// </summary>
        public static DataTable GetRec(string kind, string SDate, string EDate,
                                      string SDept, string EDept, string KeyList)
        {

            // Filters by kind, date and department range and excludes the lines in KeyList. The
            // ids list and the order-number range are left empty.
            return GetRec(kind, SDate, EDate, SDept, EDept, KeyList, "","","");
        }

        /// <summary>
        /// 依單號明細編號清單撈取盤庫明細
        /// </summary>
        public static DataTable GetRec(string kind, string SDate, string EDate,
                                      string SOrder, string EOrder)
        {

            // Filters by kind, date range and order-number range, with no department, exclusion or
            // inclusion list.
            return GetRec(kind, SDate, EDate, "", "", "", "", SOrder, EOrder);
        }

        /// <summary>
        /// 撈取盤點需盤點的庫存資料
        /// </summary>
        /// <param name="kind">單據類別</param>
        /// <param name="SDate">開始日期</param>
        /// <param name="EDate">結束日期</param>
        /// <param name="SDept">開始申購部門</param>
        /// <param name="EDept">截至申購部門</param>
        /// <param name="KeyList">盤點明細清單</param>
        /// <param name="ids">單號明細編號清單</param>
        /// <returns>庫存資料表</returns>
        public static DataTable GetRec(string kind, string SDate, string EDate,
                                      string SDept, string EDept, string KeyList, 
            string ids, string SOrder, string EOrder)
        {
            // Builds the candidate-line query from whichever filters are non-empty, runs it, then
            // adjusts quantities on the returned table before handing it back. The other GetRec
            // overloads all end up here.
            SybaseAccess db = new SybaseAccess();
            StringBuilder sqlComm = new StringBuilder();

            // The *= operator is the old outer-join syntax, so a detail line with no matching item
            // master or planned row is still returned, with nulls in those columns. trans_qty
            // starts as a copy of naj_pre_qty so the caller gets a default actual quantity to
            // edit.
            sqlComm.Append(@"SELECT D.inv_nbr              --單據號碼
                              , D.inv_seq        --序號
                              , D.item_no        --料品代碼
                              , D.item_unit      --單位
                              , I.item_name      --單品名稱
                              , I.item_spk       --料單規格
                              , D.stockroom      --廠庫
                              , D.loc_no         --儲位
                              , D.lot_nbr        --批號
                              , D.naj_pre_qty --預計數量
                              , D.naj_pre_qty  as trans_qty --實核數量
                              , P.naj_jit_yn   --JIT料單
                         FROM inv_transaction_master AS M 
                              , inv_transaction_detail AS D                                    
                              , bas_item_master        AS I
                              , bas_item_planned       AS P
                          WHERE M.kind    =  D.kind 
                            AND M.inv_nbr =  D.inv_nbr 
                            AND D.item_no *= I.item_no
                            AND D.item_no *= P.item_no 
                            AND M.inv_head_status = 'OP'");

            // Here kind is optional. Leaving it empty returns open lines of every kind.
            if (!string.IsNullOrEmpty(kind))
            {
                sqlComm.Append(" AND M.kind  =  @kind ");
                db.AddParameter("@kind", kind);
            }

            if (!string.IsNullOrEmpty(SDept))
            {
                sqlComm.Append(" AND M.dept_no  >= @SDept");
                db.AddParameter("@SDept", SDept);
            }

            if (!string.IsNullOrEmpty(EDept))
            {
                sqlComm.Append(" AND M.dept_no  <= @EDept");
                db.AddParameter("@EDept", EDept);
            }

            if (!string.IsNullOrEmpty(SDate))
            {
                sqlComm.Append(" AND M.inv_date >= @SDate");
                db.AddParameter("@SDate", SDate);
            }

            if (!string.IsNullOrEmpty(EDate))
            {
                sqlComm.Append(" AND M.inv_date <= @EDate");
                db.AddParameter("@EDate", EDate);
            }

            // Order bounds are trimmed before binding, while the date and department bounds are
            // bound as given.
            if (!string.IsNullOrEmpty(EOrder))
            {
                sqlComm.Append(" and M.inv_nbr <= @EOrder ");
                db.AddParameter("@EOrder", EOrder.Trim());
            }

            if (!string.IsNullOrEmpty(SOrder))
            {
                sqlComm.Append(" and M.inv_nbr >= @SOrder ");
                db.AddParameter("@SOrder", SOrder.Trim());
            }

            // Lines are identified by the string concatenation of inv_nbr and inv_seq, so KeyList
            // entries must use that same combined form. The helper binds one parameter per entry
            // under the key_ prefix and returns the text placed inside NOT IN.
            if (!string.IsNullOrEmpty(KeyList))
            {
                sqlComm.AppendFormat(" and D.inv_nbr + D.inv_seq not in ({0}) "
                              , dorteRo.M.Pur.BO.ReceivePurPO.AddListParameters(db, "key_", KeyList));
            }

            // This is the inclusion counterpart of KeyList and uses the same combined key form,
            // with id_ as the parameter prefix. When both lists are given, a line must be in ids
            // and not in KeyList.
            if (!string.IsNullOrEmpty(ids))
            {
                sqlComm.AppendFormat(" and D.inv_nbr + D.inv_seq in ({0}) "
                              , dorteRo.M.Pur.BO.ReceivePurPO.AddListParameters(db, "id_", ids));
            }

            sqlComm.AppendFormat(" order by inv_nbr,inv_seq ");

            DataTable dtRec = db.DBExecuteDataTable(sqlComm.ToString());

            // A line whose planned flag is Y and whose stockroom is JIT gets its default actual
            // quantity reset to 0, so its quantity comes from receipt rows instead. A null flag
            // from the outer join converts to an empty string and does not match. Example: flag "Y
            // ", stockroom "JIT " trims to Y and JIT, so trans_qty becomes 0.
            foreach (DataRow Row in dtRec.Rows)
            { 
                if (Row["naj_jit_yn"].ToString().Trim() == "Y" 
                     && Row["stockroom"].ToString().Trim() == "JIT")
                {
                    Row["trans_qty"] = 0;
                }
            }

            return dtRec;
        }

        /// <summary>
        /// 庫存小於零檢驗
        /// </summary>
        /// <param name="item_no">料號</param>
        /// <param name="stockroom">廠庫</param>
        /// <param name="loc_no">儲位</param>
        /// <param name="lot_nbr">批號</param>
        /// <returns>庫存小於零匯總</returns>
        public static decimal checktrans_qty(string item_no, string stockroom, string loc_no,
                                                string lot_nbr)
        {

            // Returns the largest positive on-hand quantity found for the item and location, or 0
            // when no row exists or no quantity is positive.
            decimal maxOnHand = 0;

            // The balance table depends on which of loc_no and lot_nbr are given. With neither,
            // the stockroom balance is read. With only loc_no, the location balance. With only
            // lot_nbr, the lot balance.
            string sqlComm = @" SELECT oh_qty
                                            FROM inv_stockroom_balance
                                           WHERE item_no = @item_no
                                             AND stockroom = @stockroom ";

            if (!string.IsNullOrEmpty(loc_no) && string.IsNullOrEmpty(lot_nbr))
            {
                sqlComm = @" SELECT oh_qty
                                         FROM inv_loc_balance
                                        WHERE item_no = @item_no
                                          AND stockroom = @stockroom
                                          AND loc_no = @loc_no ";
            }
            if (string.IsNullOrEmpty(loc_no) && !string.IsNullOrEmpty(lot_nbr))
            {
                sqlComm = @" SELECT oh_qty 
                                         FROM inv_lot_balance
                                        WHERE item_no = @item_no
                                          AND stockroom = @stockroom
                                          AND lot_nbr = @lot_nbr  ";

            }
            // With both given, rows from the location and lot balances are combined with UNION
            // ALL, so the result is the maximum across both tables rather than a value matched on
            // location and lot together.
            if (!string.IsNullOrEmpty(loc_no) && !string.IsNullOrEmpty(lot_nbr))
            {
                sqlComm = @" SELECT oh_qty
                                         FROM inv_loc_balance
                                        WHERE item_no = @item_no
                                          AND stockroom = @stockroom
                                          AND loc_no = @loc_no 
                                        UNION ALL
                                       SELECT oh_qty 
                                         FROM inv_lot_balance
                                        WHERE item_no = @item_no
                                          AND stockroom = @stockroom
                                          AND lot_nbr = @lot_nbr
                                            ";
            }
            // All four parameters are bound whatever query was chosen. The queries simply ignore
            // the ones they do not reference.
            SybaseAccess db = new SybaseAccess();
            db.ClearParameter();
            db.AddParameter("@item_no", item_no);
            db.AddParameter("@stockroom", stockroom);
            db.AddParameter("@loc_no", loc_no);
            db.AddParameter("@lot_nbr", lot_nbr);
            DataTable dtBalance = db.DBExecuteDataTable(sqlComm);

            // Keeps a running maximum of positive rows only. Example: oh_qty rows 5, -2, 8 give 5,
            // then skip -2, then 8, returning 8. Rows -3 and 0 return 0. A value that
            // decimal.Parse cannot read throws.
            foreach (DataRow Row in dtBalance.Rows)
            {
                if (decimal.Parse(Row["oh_qty"].ToString()) > 0)
                {
                    if (maxOnHand == 0)
                    {
                        maxOnHand = decimal.Parse(Row["oh_qty"].ToString());
                    }
                    else if (maxOnHand < decimal.Parse(Row["oh_qty"].ToString()))
                    {
                        maxOnHand = decimal.Parse(Row["oh_qty"].ToString());
                    }
                }
            }
           return maxOnHand;
        }

        /// <summary>
        /// 存盤
        /// </summary>
        /// <param name="dt">盤點資料表</param>
        /// <param name="trandate">盤點日期</param>
        /// <param name="kind">盤點種類</param>
        /// <param name="userId">盤點人</param>
        public static string SaveRec(DataTable dt, string trandate, string kind, string userId,DataTable JITdt)
        {
            // Saves the selected detail rows and their receipt rows as a new document and returns
            // its generated web_nbr. The whole save runs in one transaction, so on any failure
            // nothing is kept and the exception is rethrown.
            DateTime tnow = System.DateTime.Now;
            DateTime ttran = System.DateTime.Now;
            bool isDateValid = true;
            // The literal 0000-00-00 marks "no posting date". It is checked before parsing so it
            // maps to a database null rather than to a failed parse.
            if (trandate.Trim() == "0000-00-00")
            {
                isDateValid = false;
            }

            if(isDateValid)
            { 
                // Any string that DateTime.TryParse cannot read also becomes a null posting date.
                // When it parses, the original trandate string is what gets written, not ttran.
                isDateValid = DateTime.TryParse(trandate,out ttran);
            }

            string ret_nbr = string.Empty;

            DBAccess db = new DBAccess();

            try
            {

                // The exclusive application lock is requested inside the transaction, so it holds
                // until commit or rollback. Other callers taking the same lock therefore cannot
                // read the same last sequence and produce a duplicate web_nbr.
                db.BeginTransaction();
                db.ExecuteNonQuery("EXEC sp_getapplock 'inv_trans_mst', 'Exclusive'");
                // GetMstSeq returns the highest sequence already used today for this kind, or 0,
                // and the next number is one more.
                int intMstSeq = GetMstSeq(kind);
                intMstSeq = intMstSeq + 1;

                string web_nbr = "";

                // TR03 numbers start with A and TR04 numbers with B, followed by today's yyyyMMdd
                // and the sequence padded to three digits. Example: sequence 7 gives the prefix
                // plus 007. Past 999 the sequence simply grows to four digits. Any other kind
                // leaves web_nbr empty.
                if (kind == "TR03")
                {
                    web_nbr = string.Format("A{0}{1}", System.DateTime.Now.ToString("yyyyMMdd"), intMstSeq.ToString().PadLeft(3, '0'));
                }

                if (kind == "TR04")
                {
                    web_nbr = string.Format("B{0}{1}", System.DateTime.Now.ToString("yyyyMMdd"), intMstSeq.ToString().PadLeft(3, '0'));
                }

                string StrComm = @"INSERT INTO inv_trans_mst
                                      (kind
                                      ,web_nbr
                                      ,erp_posted_date
                                      ,modifier
                                      ,modify_date)
                                VALUES
                                      (@kind
                                      ,@web_nbr
                                      ,@erp_posted_date
                                      ,@modifier
                                      ,@modify_date)";

                db.AddParameter("@kind", kind);
                db.AddParameter("@web_nbr", web_nbr);
                // A null posting date is bound as DBNull.Value.
                if (isDateValid)
                {
                    db.AddParameter("@erp_posted_date", trandate);
                }
                else 
                {
                    db.AddParameter("@erp_posted_date", DBNull.Value);
                }
                db.AddParameter("@modifier", userId);
                db.AddParameter("@modify_date", tnow);

                db.ExecuteNonQuery(StrComm);

                StrComm = @"INSERT INTO inv_trans_detail
                                  (
                                    kind
                                  ,web_nbr
                                  ,web_seq
                                  ,inv_nbr
                                  ,inv_seq
                                  ,item_no
                                  ,item_name
                                  ,item_spk
                                  ,stockroom
                                  ,lot_nbr
                                  ,loc_no
                                  ,item_unit
                                  ,trans_qty
                                  ,pre_qty
                                  ,naj_jit_yn
                                  )
                            VALUES
                                  (
                                   @kind
                                  ,@web_nbr
                                  ,@web_seq
                                  ,@inv_nbr
                                  ,@inv_seq
                                  ,@item_no
                                  ,@item_name
                                  ,@item_spk
                                  ,@stockroom
                                  ,@lot_nbr
                                  ,@loc_no
                                  ,@item_unit
                                  ,@trans_qty
                                  ,@pre_qty
                                  ,@naj_jit_yn
                                    )";

                // Each row of dt must carry an index column as well as the GetRec columns. web_seq
                // is stored as "00" followed by that index, for example index 5 becomes 005, and
                // GetWebOrder strips the two characters back off.
                foreach (DataRow row in dt.Rows)
                {
                    db.ClearParameter();
                    db.AddParameter("@kind", kind);
                    db.AddParameter("@web_nbr", web_nbr);
                    db.AddParameter("@web_seq", "00" + row["index"]);
                    db.AddParameter("@inv_nbr", row["inv_nbr"]);
                    db.AddParameter("@inv_seq", row["inv_seq"]);
                    db.AddParameter("@item_no", row["item_no"]);
                    db.AddParameter("@item_name", row["item_name"]);
                    db.AddParameter("@item_spk", row["item_spk"]);
                    db.AddParameter("@stockroom", row["stockroom"]);
                    db.AddParameter("@lot_nbr", row["lot_nbr"]);
                    db.AddParameter("@loc_no", row["loc_no"]);
                    db.AddParameter("@item_unit", row["item_unit"]);
                    db.AddParameter("@trans_qty", row["trans_qty"]);
                    // The detail table's pre_qty is filled from the GetRec column naj_pre_qty, and
                    // GetWebOrder renames it back, so a saved document reloads in the same shape.
                    db.AddParameter("@pre_qty", row["naj_pre_qty"]);
                    db.AddParameter("@naj_jit_yn", row["naj_jit_yn"]);
                    db.ExecuteNonQuery(StrComm);
                }

                StrComm = @"INSERT INTO inv_trans_rec
                                   (kind
                                   ,web_nbr
                                   ,web_seq
                                   ,rec_nbr
                                   ,rec_seq
                                   ,Rec_date
                                   ,item_no
                                   ,item_name
                                   ,item_spk
                                   ,stockroom
                                   ,lot_nbr
                                   ,loc_no
                                   ,item_unit
                                   ,trans_qty
                                   ,pre_qty
                                   ,vendor_id
                                   ,iqc_qty)
                             VALUES
                                   (@kind
                                   ,@web_nbr
                                   ,@web_seq
                                   ,@rec_nbr
                                   ,@rec_seq
                                   ,@Rec_date
                                   ,@item_no
                                   ,@item_name
                                   ,@item_spk
                                   ,@stockroom
                                   ,@lot_nbr
                                   ,@loc_no
                                   ,@item_unit
                                   ,@trans_qty
                                   ,@pre_qty
                                   ,@vendor_id
                                   ,@iqc_qty)
                        ";
                // JITdt rows come in the shape returned by GetJITRec, whose web_seq holds the
                // index of the detail line they belong to. The same "00" prefix is applied so each
                // receipt row carries the web_seq of its detail row.
                foreach (DataRow row in JITdt.Rows)
                {
                    db.ClearParameter();
                    db.AddParameter("@kind", kind);
                    db.AddParameter("@web_nbr", web_nbr);
                    db.AddParameter("@web_seq", "00" + row["web_seq"]);
                    db.AddParameter("@rec_nbr", row["rec_nbr"]);
                    db.AddParameter("@rec_seq", row["rec_seq"]);
                    db.AddParameter("@Rec_date", row["Rec_date"]);
                    db.AddParameter("@item_no", row["item_no"]);
                    db.AddParameter("@item_name", row["item_name"]);
                    db.AddParameter("@item_spk", row["item_spk"]);
                    db.AddParameter("@stockroom", row["stockroom"]);
                    db.AddParameter("@lot_nbr", row["lot_nbr"]);
                    db.AddParameter("@loc_no", row["loc_no"]);
                    db.AddParameter("@item_unit", row["item_unit"]);
                    db.AddParameter("@trans_qty", row["trans_qty"]);
                    db.AddParameter("@pre_qty", row["pre_qty"]);
                    db.AddParameter("@vendor_id", row["vendor_id"]);
                    db.AddParameter("@iqc_qty", row["iqc_qty"]);
                    db.ExecuteNonQuery(StrComm);

                }

                // ret_nbr is set only after a successful commit. On failure the rollback runs and
                // the exception propagates, so callers never receive a number for an unsaved
                // document.
                db.Commit();
                ret_nbr = web_nbr;
            }
            catch (Exception e)
            {
                db.Rollback();
                throw e;
            }
            return ret_nbr;
        }

        /// <summary>
        /// 修改盤點記錄
        /// </summary>
        /// <param name="dt">庫存盤點明細資料表</param>
        /// <param name="userId">修改人</param>
        /// <param name="orderNo">盤點單號</param>
        public static bool UpdateRec(DataTable dt, string trandate,
                                     string kind, string userId, string orderNo,DataTable JITdt)
        {
            // Rewrites an existing document in one transaction. It updates the master, replaces
            // the detail rows, then replaces the receipt rows, and returns whether any row was
            // affected. Like SaveRec, it rolls back and rethrows on failure.
            DateTime tnow = System.DateTime.Now;
            DateTime ttran = System.DateTime.Now;
            bool isDateValid = true;
            if (trandate.Trim() == "0000-00-00")
            {
                isDateValid = false;
            }

            if (isDateValid)
            {
                isDateValid = DateTime.TryParse(trandate, out ttran);
            }

            DBAccess db = new DBAccess();

            int intAffRows = 0;

            try
            {
                db.BeginTransaction();
                
                // The master row is matched by web_nbr alone, while the deletes below also match
                // on kind.
                string StrComm = @"UPDATE inv_trans_mst
                                  SET modifier = @modifier
                                     ,modify_date = @modify_date
                                     ,erp_posted_date = @erp_posted_date
                                WHERE web_nbr = @web_nbr";

                db.AddParameter("@web_nbr", orderNo);

                db.AddParameter("@modifier", userId);
                db.AddParameter("@modify_date", System.DateTime.Now);

                if (isDateValid)
                {
                    db.AddParameter("@erp_posted_date", trandate);
                }
                else
                {
                    db.AddParameter("@erp_posted_date", DBNull.Value);
                }
                intAffRows = intAffRows + db.ExecuteNonQuery(StrComm);

                // Detail rows are deleted and reinserted rather than updated in place, so rows
                // removed from dt disappear from the document, and web_seq is rebuilt from each
                // row's index.
                StrComm = @"DELETE FROM inv_trans_detail WHERE kind = @kind and web_nbr = @web_nbr";
                db.ClearParameter();
                db.AddParameter("@kind", kind);
                db.AddParameter("@web_nbr", orderNo);
                intAffRows = intAffRows + db.ExecuteNonQuery(StrComm);

                StrComm = @"INSERT INTO inv_trans_detail
                                  (kind
                                  ,web_nbr
                                  ,web_seq
                                  ,inv_nbr
                                  ,inv_seq
                                  ,item_no
                                  ,item_name
                                  ,item_spk
                                  ,stockroom
                                  ,lot_nbr
                                  ,loc_no
                                  ,item_unit
                                  ,trans_qty
                                  ,pre_qty
                                  ,naj_jit_yn)
                            VALUES
                                  (@kind
                                  ,@web_nbr
                                  ,@web_seq
                                  ,@inv_nbr
                                  ,@inv_seq
                                  ,@item_no
                                  ,@item_name
                                  ,@item_spk
                                  ,@stockroom
                                  ,@lot_nbr
                                  ,@loc_no
                                  ,@item_unit
                                  ,@trans_qty
                                  ,@pre_qty
                                  ,@naj_jit_yn)";
                // Uses the same column mapping as SaveRec: web_seq is "00" plus index, and pre_qty
                // comes from naj_pre_qty.
                foreach (DataRow row in dt.Rows)
                {
                    db.ClearParameter();
                    db.AddParameter("@kind", kind);
                    db.AddParameter("@web_nbr", orderNo);
                    db.AddParameter("@web_seq", "00" + row["index"]);
                    db.AddParameter("@inv_nbr", row["inv_nbr"]);
                    db.AddParameter("@inv_seq", row["inv_seq"]);
                    db.AddParameter("@item_no", row["item_no"]);
                    db.AddParameter("@item_name", row["item_name"]);
                    db.AddParameter("@item_spk", row["item_spk"]);
                    db.AddParameter("@stockroom", row["stockroom"]);
                    db.AddParameter("@lot_nbr", row["lot_nbr"]);
                    db.AddParameter("@loc_no", row["loc_no"]);
                    db.AddParameter("@item_unit", row["item_unit"]);
                    db.AddParameter("@trans_qty", row["trans_qty"]);
                    db.AddParameter("@pre_qty", row["naj_pre_qty"]);
                    db.AddParameter("@naj_jit_yn", row["naj_jit_yn"]);
                    intAffRows = intAffRows + db.ExecuteNonQuery(StrComm);
                }

                // Receipt rows are also replaced wholesale before the rows in JITdt are inserted.
                StrComm = @"DELETE FROM inv_trans_rec WHERE kind = @kind and web_nbr = @web_nbr";
                db.ClearParameter();
                db.AddParameter("@kind", kind);
                db.AddParameter("@web_nbr", orderNo);
                intAffRows = intAffRows + db.ExecuteNonQuery(StrComm);

                StrComm = @"INSERT INTO inv_trans_rec
                                   (kind
                                   ,web_nbr
                                   ,web_seq
                                   ,rec_nbr
                                   ,rec_seq
                                   ,Rec_date
                                   ,item_no
                                   ,item_name
                                   ,item_spk
                                   ,stockroom
                                   ,lot_nbr
                                   ,loc_no
                                   ,item_unit
                                   ,trans_qty
                                   ,pre_qty
                                   ,vendor_id
                                   ,iqc_qty)
                             VALUES
                                   (@kind
                                   ,@web_nbr
                                   ,@web_seq
                                   ,@rec_nbr
                                   ,@rec_seq
                                   ,@Rec_date
                                   ,@item_no
                                   ,@item_name
                                   ,@item_spk
                                   ,@stockroom
                                   ,@lot_nbr
                                   ,@loc_no
                                   ,@item_unit
                                   ,@trans_qty
                                   ,@pre_qty
                                   ,@vendor_id
                                   ,@iqc_qty) ";
                // These inserts are not added to intAffRows, so the return value reflects only the
                // master update, the two deletes and the detail inserts.
                foreach (DataRow row in JITdt.Rows)
                {
                    db.ClearParameter();
                    db.AddParameter("@kind", kind);
                    db.AddParameter("@web_nbr", orderNo);
                    db.AddParameter("@web_seq", "00" + row["web_seq"]);
                    db.AddParameter("@rec_nbr", row["rec_nbr"]);
                    db.AddParameter("@rec_seq", row["rec_seq"]);
                    db.AddParameter("@Rec_date", row["Rec_date"]);
                    db.AddParameter("@item_no", row["item_no"]);
                    db.AddParameter("@item_name", row["item_name"]);
                    db.AddParameter("@item_spk", row["item_spk"]);
                    db.AddParameter("@stockroom", row["stockroom"]);
                    db.AddParameter("@lot_nbr", row["lot_nbr"]);
                    db.AddParameter("@loc_no", row["loc_no"]);
                    db.AddParameter("@item_unit", row["item_unit"]);
                    db.AddParameter("@trans_qty", row["trans_qty"]);
                    db.AddParameter("@pre_qty", row["pre_qty"]);
                    db.AddParameter("@vendor_id", row["vendor_id"]);
                    db.AddParameter("@iqc_qty", row["iqc_qty"]);
                    db.ExecuteNonQuery(StrComm);

                }

                db.Commit();
            }

            catch (Exception e)
            {
                db.Rollback();
                throw e;
            }

            // False means no master row matched, nothing was deleted and dt had no rows. For
            // example, an unknown orderNo with an empty dt returns false.
            if (intAffRows > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 依單號類別及盤點日期取得單號
        /// </summary>
        public static int GetMstSeq(string kind)
        {


            // The prefix matches the one SaveRec builds: A or B plus today's yyyyMMdd, chosen by
            // kind.
            string webNbrPrefix = "";

            if (kind == "TR03")
            {
                webNbrPrefix = string.Format("A{0}", System.DateTime.Now.ToString("yyyyMMdd"));
            }

            if (kind == "TR04")
            {
                webNbrPrefix = string.Format("B{0}", System.DateTime.Now.ToString("yyyyMMdd"));
            }

            DBAccess db = new DBAccess();
            // set rowcount 1 limits the result to one row. Sorting by length first keeps a
            // four-digit sequence above a three-digit one, because plain string order would place
            // 1000 below 999.
            string strComm = @"set rowcount 1 SELECT web_nbr FROM inv_trans_mst
                           WHERE web_nbr like @web_nbr
                           ORDER BY len(web_nbr) DESC, web_nbr DESC";

            db.AddParameter("@web_nbr", string.Format("{0}%", webNbrPrefix));
            DataTable dt = db.DBExecuteDataTable(strComm);

            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    // The prefix is removed and the remainder parsed as the sequence. Example:
                    // prefix A plus today's date followed by 012 leaves "012", which parses to 12.
                    // No rows gives 0, so the first document of the day is numbered 001.
                    return int.Parse(dt.Rows[0][0].ToString().Replace(webNbrPrefix, ""));
                }
            }
            return 0;

        }

        /// <summary>
        /// 撈取JIT/VMI可盤點及庫存可退料資料
        /// </summary>
        /// <param name="kind">入庫</param>
        /// <param name="item_no">料號</param>
        public static DataTable GetJITRec(string kind, string item_no,string web_seq)
        {
            // Returns the receipt rows that can back a JIT detail line for one item. The caller's
            // web_seq is echoed as a constant column on every row so that SaveRec and UpdateRec
            // can link each row to its detail line. Only TR03 and TR04 build a query.
            string sqlComm = "";
            SybaseAccess db = new SybaseAccess();
            db.ClearParameter();
            db.AddParameter("@item_no", item_no.Trim());
            db.AddParameter("@web_seq", web_seq.Trim());
            if (kind == "TR03")
            {
                 // For TR03, receipt rows must belong to kind RV01 with code IV05 and status CL in
                 // stockroom JIT, with a positive remaining quantity. iqc_qty is rec_qty minus
                 // accepted and rejected quantities, so for example 10, 6 and 1 give 3. trans_qty
                 // starts at 0 for the user to fill in, and the oldest receipts come first.
                 sqlComm = @"select @web_seq web_seq
                                ,M.rec_date 
                            	,D.rec_nbr                
                            	,D.rec_seq                
                            	,D.item_no                
                            	,I.item_name
                            	,I.item_spk
                            	,D.stockroom
                            	,D.lot_nbr
                            	,D.loc_no
                            	,D.rec_unit as item_unit
                            	,D.rec_qty as pre_qty
                            	,0 as trans_qty
                                ,M.vendor_id
                                ,(D.rec_qty- D.iqc_acpt_qty- D.iqc_reject_qty) as iqc_qty
                            from pur_receive_master M
                                 , pur_receive_detail D
                                 , bas_item_master   I
                            where M.rec_nbr = D.rec_nbr
                            and D.item_no *= I.item_no
                            and M.kind = 'RV01'
                            and D.transaction_code = 'IV05'
                            and D.item_no = @item_no
                            and D.stockroom = 'JIT'
                            and D.rec_detail_status = 'CL'
                            and (D.rec_qty- D.iqc_acpt_qty- D.iqc_reject_qty) > 0
                            order by M.rec_date , D.rec_nbr , D.rec_seq ";
            }

            if (kind == "TR04")
            {
                 // For TR04, the receipt must fall in a year and period whose inv_current row has
                 // closed = 'N', be of kind RV02 with code IV11 and a positive rec_qty, have an
                 // empty posted_renew, and be in status CL. iqc_qty is fixed at 0 here, and the
                 // result uses the same column shape as the TR03 query.
                 sqlComm = @"select @web_seq web_seq
                                ,M.rec_date 
                            	,D.rec_nbr                
                            	,D.rec_seq                
                            	,D.item_no                
                            	,I.item_name
                            	,I.item_spk
                            	,D.stockroom
                            	,D.lot_nbr
                            	,D.loc_no
                            	,D.rec_unit as item_unit
                            	,D.rec_qty as pre_qty
                            	,0 as trans_qty
                                ,M.vendor_id
                                ,0 as iqc_qty
                            from pur_receive_master M
                                 , pur_receive_detail D
                                 , bas_item_master   I
		                         , inv_current   Y
                            where M.rec_nbr = D.rec_nbr
                            and D.item_no *= I.item_no
             	            and M.rec_year = Y.inv_year
	                        and M.rec_period = Y.period
            	            and Y.closed = 'N'
                            and D.rec_qty > 0
                            and M.kind = 'RV02'
                            and D.transaction_code = 'IV11'
                            and D.item_no = @item_no
                            and D.stockroom = 'JIT'
	                        and D.posted_renew = ''
                            and D.rec_detail_status = 'CL'		
                            order by M.rec_date , D.rec_nbr , D.rec_seq ";
            }
            
            return db.DBExecuteDataTable(sqlComm);
        }

        /// <summary>
        /// 撈取修改單的JIT/VMI可盤點及庫存可退料資料
        /// </summary>
        /// <param name="kind">退料</param>
        public static DataTable GetJITRecQuery(string kind, string web_nbr, string web_seq)
        {
            // Reads back the saved receipt rows of one detail line of a local document. The
            // selected columns match GetJITRec's output, so an edited document can be resubmitted
            // through UpdateRec.
            DBAccess db = new DBAccess();
            string sqlComm = @"select * from inv_trans_rec
                            where kind = @kind
                              and web_nbr = @web_nbr
                              and web_seq = @web_seq"; 

            db.ClearParameter();
            db.AddParameter("@kind", kind.Trim());
            db.AddParameter("@web_nbr", web_nbr.Trim());
            // The caller passes the bare index, so the same "00" prefix used when saving is
            // applied here to match the stored web_seq.
            db.AddParameter("@web_seq", string.Format("00{0}", web_seq.Trim()));

            return db.DBExecuteDataTable(sqlComm);
        }

        /// <summary>
        /// 取得本地端盤點單
        /// </summary>
        /// <param name="SDate">開始日期</param>
        /// <param name="EDate">結束日期</param>
        /// <returns>本地端盤點單</returns>
        public static DataTable GetRecWeb(string SDate, string EDate)
        {
            // Lists local document headers whose modify_date falls within the day range, newest
            // first.
            DBAccess db = new DBAccess();
            db.ClearParameter();
            // DATEDIFF in days from modify_date to @SDate is at most 0 when modify_date is on or
            // after the start day, and the EDate test is at least 0 when it is on or before the
            // end day. Both ends are inclusive by calendar day whatever the time of day. Example:
            // a row modified late on the end day still qualifies.
            string strComm = @"SELECT kind
                                 ,web_nbr
                                 ,erp_posted_date
                                 ,modifier
                                 ,modify_date
                                 ,posted_flag
                                 ,posted_user
                                 ,posted_date
                                 ,erp_rec_nbr
                            FROM inv_trans_mst
                           WHERE DATEDIFF(d, modify_date,@SDate) <=0 
                             AND DATEDIFF(d, modify_date,@EDate) >=0
                             order by modify_date desc";
            db.AddParameter("@SDate", SDate.Trim());
            db.AddParameter("@EDate", EDate.Trim());
            return db.DBExecuteDataTable(strComm);

        }

        /// <summary>
        /// 取得庫存盤點單
        /// </summary>
        /// <param name="kind">入庫類型</param>
        /// <param name="web_nbr">單號</param>
        /// <returns>單號明細</returns>
        public static DataTable GetWebOrder(string kind, string web_nbr)
        {
            // Reloads the detail rows of a saved document in the column shape GetRec produces, so
            // the same screen logic and SaveRec or UpdateRec mappings apply.
            DBAccess db = new DBAccess();
            db.ClearParameter();
            // substring(web_seq,3,8) skips the two leading characters added on save, so 005 comes
            // back as Index 5. pre_qty is renamed to naj_pre_qty to match the GetRec column.
            string strComm = @"select   kind,
                                	web_nbr,
                                	web_seq,
                                	inv_nbr,
                                	inv_seq,
                                	item_no,
                                	item_name,
                                	item_spk,
                                	stockroom,
                                	lot_nbr,
                                	loc_no,
                                	item_unit,
                                	trans_qty,
                                	pre_qty as naj_pre_qty,
                                    naj_jit_yn,
                                    substring(web_seq,3,8) as 'Index'
                                	from inv_trans_detail
                                where kind = @kind
                                  and web_nbr = @web_nbr ";
            db.AddParameter("@web_nbr", web_nbr);
            db.AddParameter("@kind", kind);
            return db.DBExecuteDataTable(strComm);
        }
 
        /// <summary>
        /// 日期結帳作業檢查
        /// </summary>
        public static string checkclose(string date)
        {
            // Returns the closed flag for the year and month of the given date. DateTime.Parse
            // throws if the date cannot be read.
            SybaseAccess db = new SybaseAccess();                    
            DateTime postDate = DateTime.Parse(date);            

            // The month is zero-padded to two characters to match the period values: month 3
            // becomes 03, while 11 stays 11.
            string strComm = string.Format(@"SELECT closed FROM inv_current
                                         WHERE inv_year = '{0}'
                                           and period = '{1}'",
                           postDate.Year.ToString(), 
                           postDate.Month.ToString().Length == 2 ?
                           postDate.Month.ToString() : '0' + postDate.Month.ToString());
            // When no inv_current row exists for that period, the result is N.
            string closed = "N";
            object scalar = db.DBExecuteScalar(strComm);
            if (scalar != null)
            {
                closed = scalar.ToString();
            }

            return closed;
        }

        /// <summary>
        /// 庫存退料單據結帳作業檢查
        /// </summary>
        public static DataTable checkOrderClose(string inv_nbr)
        {
            // Returns the closed flag of the period an existing order was booked in, together with
            // its inv_date. An unknown order number, or a period missing from inv_current, yields
            // an empty table.
            SybaseAccess db = new SybaseAccess();
            string strComm =
                @"select y.closed,m.inv_date from inv_transaction_master m ,inv_current y
                                          where m.inv_year = y.inv_year
                                            and m.inv_period = y.period
                                            and m.inv_nbr = @inv_nbr ";
            db.AddParameter("@inv_nbr", inv_nbr.Trim());
            return db.DBExecuteDataTable(strComm);

        }
    }
}
