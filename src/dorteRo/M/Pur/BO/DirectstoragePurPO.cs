/*
 * Creates and rewrites RV14 documents in pur_rec_mst and pur_rec_detail, and looks up lot numbers
 * in inv_lot_master. SaveRec numbers a new document inside a transaction. It takes an exclusive
 * application lock, reads the day's highest number through GetMstSeq and adds one. It then inserts
 * the header and one detail row per input row. UpdateRec keeps the header and replaces every
 * detail row in one transaction. The lot methods query through SybaseAccess instead of DBAccess.
 */
using System;
using System.Linq;
using System.Data;
using dorteRo.BO;

namespace dorteRo.M.Pur.BO
{
    /// <summary>
    /// 备料领料出庫PO
    /// </summary>
    public class DirectstoragePurPO
    {
        /// <summary>
        /// 保存领料出庫单
        /// </summary>
        /// <param name="dt">领料出庫单明细</param>
        /// <param name="vendorId">供应商编号</param>
        /// <param name="vendorName">供应商名称</param>
        /// <param name="userId">创建者</param>
        /// <returns></returns>
        public static string SaveRec(DataTable dt, string vendorId, string vendorName, string userId)
        {
            // One timestamp is shared by the header and every detail row so their modify_date
            // values match.
            DateTime now = DateTime.Now;

            DBAccess dba = new DBAccess();
            string RetV = string.Empty;


            try
            {
                // Everything up to Commit runs in one transaction. Any exception rolls it back, so
                // a failing detail row leaves neither header nor details behind.
                dba.BeginTransaction();

                //获取当天最大流水号
                dba.ExecuteNonQuery("EXEC sp_getapplock 'pur_rec_mst', 'Exclusive'");
                // The applock is exclusive on the name pur_rec_mst and, with SQL Server's default
                // transaction owner, is held until Commit or Rollback. This stops two concurrent
                // saves from reading the same maximum. GetMstSeq makes its own DBAccess for the
                // read.
                int iSeq = GetMstSeq();
                // For example, if today's highest suffix is 007, iSeq becomes 8 and the new number
                // ends in 008 after B and the yyyyMMdd date. From 1000 on, the suffix grows to
                // four digits because PadLeft never truncates.
                iSeq++;

                //订单号
                string OrderNo = string.Format("B{0}{1}", DateTime.Now.ToString("yyyyMMdd"), iSeq.ToString().PadLeft(3, '0'));

                //插入表头
                string Sql = @"INSERT INTO pur_rec_mst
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

                // RV14 is one of the kinds that tableOP in BatchpostingprocessPO maps to
                // pur_rec_mst. This insert does not set posted_flag.
                dba.AddParameter("@kind", "RV14");//单别
                dba.AddParameter("@rec_nbr", OrderNo);//单号
                dba.AddParameter("@keyin_date", DateTime.Now.Date);//日期
                dba.AddParameter("@document_ctl", "Y");
                dba.AddParameter("@vendor_id", vendorId);
                dba.AddParameter("@vendor_name", vendorName);
                dba.AddParameter("@modifier", userId);
                dba.AddParameter("@modify_date", now);

                dba.ExecuteNonQuery(Sql);

                //插入明细
                Sql = @"INSERT INTO pur_rec_detail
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
                               ,[lot_nbr]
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
                               ,@lot_nbr
                           )";

                // dt must contain index, pur_nbr, pur_seq, item_no, item_name, item_spk, lot_nbr,
                // stockroom, loc_no, pur_unit, rec_qty, pur_qty and O_rec_qty. A missing column
                // throws and rolls the whole save back. An empty dt still saves a header with no
                // details.
                foreach (DataRow dr in dt.Rows)
                {
                    // Clearing also drops the header parameters, so each detail insert binds only
                    // its own values.
                    dba.ClearParameter();

                    dba.AddParameter("@kind", "RV14");
                    dba.AddParameter("@rec_nbr", OrderNo);
                    // rec_seq is index with 00 in front, so index 5 gives 005 and index 12 gives
                    // 0012.
                    dba.AddParameter("@rec_seq", "00" + dr["index"]);
                    dba.AddParameter("@pur_nbr", dr["pur_nbr"]);
                    dba.AddParameter("@pur_seq", dr["pur_seq"]);
                    // doc_nbr and doc_seq repeat pur_nbr and pur_seq. rec_unit comes from pur_unit
                    // and wait_qty from O_rec_qty.
                    dba.AddParameter("@doc_nbr", dr["pur_nbr"]);
                    dba.AddParameter("@doc_seq", dr["pur_seq"]);
                    dba.AddParameter("@item_no", dr["item_no"]);
                    dba.AddParameter("@item_name", dr["item_name"]);
                    dba.AddParameter("@item_spk", dr["item_spk"]);
                    dba.AddParameter("@lot_nbr", dr["lot_nbr"]);
                    dba.AddParameter("@stockroom", dr["stockroom"]);
                    dba.AddParameter("@loc_no", dr["loc_no"]);
                    dba.AddParameter("@rec_unit", dr["pur_unit"]);
                    dba.AddParameter("@rec_qty", dr["rec_qty"]);
                    dba.AddParameter("@pur_qty", dr["pur_qty"]);
                    dba.AddParameter("@wait_qty", dr["O_rec_qty"]);
                    dba.AddParameter("@modifier", userId);
                    dba.AddParameter("@modify_date", now);

                    dba.ExecuteNonQuery(Sql);
                }

                dba.Commit();

                // The number is returned only after Commit succeeds. On failure the exception
                // propagates instead.
                RetV = OrderNo;
            }
            catch (Exception ex)
            {
                dba.Rollback();
                throw ex;
            }
            return RetV;
        }

        /// <summary>
        /// 更新领料出庫单
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="vendorId"></param>
        /// <param name="vendorName"></param>
        /// <param name="userId"></param>
        /// <param name="orderNo"></param>
        /// <returns></returns>
        public static bool UpdateRec(DataTable dt, string vendorId, string vendorName, string userId, string orderNo)
        {
            // Rewrites the details of an existing document. The header keeps its number, kind and
            // vendor and gets only a new modifier and modify_date. All RV14 detail rows for
            // orderNo are then deleted and reinserted from dt, using the same column rules as
            // SaveRec.
            DateTime now = DateTime.Now;

            DBAccess dba = new DBAccess();

            // Adds up the rows affected by the header update, the delete and every insert; true
            // means at least one row changed. For example, an empty dt against an existing header
            // returns true through the header update, while an unknown orderNo with an empty dt
            // returns false.
            int iCount = 0;
            try
            {
                dba.BeginTransaction();

                //更新表头
                string Sql = @"UPDATE pur_rec_mst
                                  SET modifier = @modifier
                                     ,modify_date = @modify_date
                                WHERE rec_nbr = @rec_nbr";

                // The header UPDATE matches on rec_nbr alone, while the detail DELETE also
                // requires kind RV14.
                dba.AddParameter("@rec_nbr", orderNo);
                dba.AddParameter("@modifier", userId);
                dba.AddParameter("@modify_date", now);

                iCount += dba.ExecuteNonQuery(Sql);

                //删除明细原有数据
                Sql = @"DELETE FROM pur_rec_detail WHERE kind = @kind and rec_nbr = @rec_nbr";

                dba.ClearParameter();
                dba.AddParameter("@kind", "RV14");
                dba.AddParameter("@rec_nbr", orderNo);

                iCount += dba.ExecuteNonQuery(Sql);

                //插入明细
                Sql = @"INSERT INTO pur_rec_detail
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
                               ,[lot_nbr]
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
                               ,@lot_nbr
                           )";

                foreach (DataRow dr in dt.Rows)
                {
                    dba.ClearParameter();

                    dba.AddParameter("@kind", "RV14");
                    dba.AddParameter("@rec_nbr", orderNo);
                    dba.AddParameter("@rec_seq", "00" + dr["index"]);
                    dba.AddParameter("@pur_nbr", dr["pur_nbr"]);
                    dba.AddParameter("@pur_seq", dr["pur_seq"]);
                    dba.AddParameter("@doc_nbr", dr["pur_nbr"]);
                    dba.AddParameter("@doc_seq", dr["pur_seq"]);
                    dba.AddParameter("@item_no", dr["item_no"]);
                    dba.AddParameter("@item_name", dr["item_name"]);
                    dba.AddParameter("@item_spk", dr["item_spk"]);
                    dba.AddParameter("@lot_nbr", dr["lot_nbr"]);
                    dba.AddParameter("@stockroom", dr["stockroom"]);
                    dba.AddParameter("@loc_no", dr["loc_no"]);
                    dba.AddParameter("@rec_unit", dr["pur_unit"]);
                    dba.AddParameter("@rec_qty", dr["rec_qty"]);
                    dba.AddParameter("@pur_qty", dr["pur_qty"]);
                    dba.AddParameter("@wait_qty", dr["O_rec_qty"]);
                    dba.AddParameter("@modifier", userId);
                    dba.AddParameter("@modify_date", now);

                    iCount += dba.ExecuteNonQuery(Sql);
                }

                dba.Commit();
            }
            catch (Exception ex)
            {
                // Errors roll back and rethrow, so false comes only from a run that changed no
                // rows.
                dba.Rollback();
                throw ex;
            }
            if (iCount > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取表头当天的最大流水号
        /// </summary>
        /// <returns></returns>
        public static int GetMstSeq()
        {
            // Every document number of the day starts with B and today's date, so LIKE with this
            // prefix and % finds them all.
            string headStr = string.Format("B{0}", DateTime.Now.ToString("yyyyMMdd"));

            DBAccess dba = new DBAccess();

            //不能用top 9999 要不然out of range报错
            string Sql = @"set rowcount 1 SELECT rec_nbr FROM pur_rec_mst
                           WHERE rec_nbr like @rec_nbr
                           ORDER BY len(rec_nbr) DESC, rec_nbr DESC";

            // set rowcount 1 keeps only the first row. Ordering by length first lets a four-digit
            // suffix beat a three-digit one: as text, a suffix of 999 sorts above 1000, but the
            // longer 1000 comes first here.
            dba.AddParameter("@rec_nbr", string.Format("{0}%", headStr));

            DataTable dt = dba.DBExecuteDataTable(Sql);

            if (dt != null && dt.Rows.Count > 0)
            {
                // The prefix is removed and the rest parsed, so a suffix of 042 yields 42. A
                // remainder that is not an integer throws FormatException.
                return int.Parse(dt.Rows[0][0].ToString().Replace(headStr, ""));
            }

            // With no document yet today this returns 0, so the first save of the day gets suffix
            // 001.
            return 0;
        }

        /// <summary>
        /// 抓取批号
        /// </summary>
        /// <returns></returns>
        public static System.Data.DataTable Getlot_nbr(string itemNo)
        {
            // Lot data is read through SybaseAccess, not the DBAccess used for documents.
            dorteRo.BO.SybaseAccess dba = new SybaseAccess();
                     
            string sSQL = "select  lot_nbr,lot_spk_1,lot_spk_2,lot_spk_3,io_date,expire_date from inv_lot_master where item_no = @item_no";
            dba.AddParameter("@item_no", itemNo);
            return dba.DBExecuteDataTable(sSQL);
        }

        /// <summary>
        /// 检测批号是否存在，存在true，不存在fales
        /// </summary>
        /// <returns></returns>
        public static bool checklot_nbr(string lot_nbr, string itemNo)
        {
            bool RetVal = true;
            dorteRo.BO.SybaseAccess dba = new SybaseAccess();

            string sSQL = @"select  count(lot_nbr) from inv_lot_master where lot_nbr = @lot_nbr and item_no = @item_no ";
            dba.AddParameter("@lot_nbr", lot_nbr);
            dba.AddParameter("@item_no", itemNo);
            // count always returns one row, so the scalar is parsed directly, and zero matches
            // give false.
            if(int.Parse(dba.DBExecuteScalar(sSQL).ToString().Trim())<1)
                RetVal = false;

            return RetVal;
        }
    }
}
