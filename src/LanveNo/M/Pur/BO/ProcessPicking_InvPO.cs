/*
 * Loads material picking documents and stores edited copies of them. Headers, lines and on-hand
 * balances are read from sfc_issm and related tables through SybaseAccess, and receipt rows held
 * in the JIT stockroom are looked up for a line. The edited document is written to tables keyed by
 * web_nbr through DBAccess. A typical path is GetErpOrder and GetErpOrderDetail to load a
 * document, GetJITRec for a line's receipts, then SaveRec to insert header, lines and receipts in
 * one transaction. GetWebOrder reloads those three tables, aliasing columns back to the names the
 * loaders produced, and UpdateRec rewrites only the stored header's posting fields. Every method
 * is static and creates its own data access object, so calls share no state.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Text;
using dorteRo;
using dorteRo.BO;
using System.Runtime.Serialization.Json;






namespace LanveNo.M.Pur.BO
{
    /// <summary>
    /// Holds no fields; each method builds its SQL, runs it on a fresh SybaseAccess or DBAccess
    /// instance and returns the raw DataTable, DataSet or message string to the caller.
    /// </summary>
    public class ProcessPicking_InvPO
    {
        /// <summary>
        /// 取得ERP訂單
        /// </summary>
        public static DataTable GetErpOrder(string SDate, string EDate, string SOrder, string EOrder, bool list)
        {
            // Reads come from SybaseAccess, while SaveRec, UpdateRec and the GetWeb methods go
            // through DBAccess.
            SybaseAccess db = new SybaseAccess();
            StringBuilder sql = new StringBuilder();

            // With list set, only the number and date are selected for a pick list. Otherwise the
            // full header columns used to build a document are returned, including the work center
            // name.
            if (list == true)
            {
                sql.Append(@"select doc_nbr,doc_date");
            }
            else
            {
                sql.Append(@"select doc_nbr,doc_date,mo_nbr,mo_nbr_step,process_seq,process_id,sfc_issm.work_center,bas_wrk.work_center_name");
            }

            // The *= operator is the legacy Sybase left outer join. Headers whose work center has
            // no bas_wrk row are still returned, with a null work_center_name.
            sql.Append("   from sfc_issm , bas_wrk ")
                .Append("  where doc_type = '1' ")
                .Append("    and head_status = 'NA' ")
                .Append("    and sfc_issm.work_center *=  bas_wrk.work_center ");

            // EDate is read as year in characters 0 to 3 and month in characters 5 and 6, such as
            // yyyy-MM. The upper bound becomes the last day of that month, so a leap-year February
            // gives day 29 and April gives 30. Both pieces must parse as integers, and the month
            // must be 1 to 12, or int.Parse or DaysInMonth throws before anything is appended. A
            // string shorter than seven characters makes Substring throw.
            if (EDate.Trim() != "")
            {
                sql.AppendFormat(" and doc_date <= '{0}-{1}-{2}' ", EDate.Trim().Substring(0, 4), EDate.Trim().Substring(5, 2), System.DateTime.DaysInMonth(int.Parse(EDate.Trim().Substring(0, 4)), int.Parse(EDate.Trim().Substring(5, 2))));
            }
            // SDate is expected in year-month form; appending -01 makes the lower bound the first
            // day of that month. Together with EDate this covers whole months.
            if (SDate.Trim() != "")
            {
                sql.AppendFormat(" and doc_date >= '{0}-01'", SqlText(SDate.Trim()));
            }
            // Order numbers are compared as strings, so the range follows the database's character
            // ordering. Each blank bound is simply left open.
            if (EOrder.Trim() != "")
            {
                sql.AppendFormat(" and doc_nbr <= '{0}' ", SqlText(EOrder.Trim()));
            }
            if (SOrder.Trim() != "")
            {
                sql.AppendFormat(" and doc_nbr >= '{0}'", SqlText(SOrder.Trim()));

            }

            sql.Append(" order by doc_nbr ");
            // Rows are sorted by doc_nbr. An empty table means no header matched the filters.
            return db.DBExecuteDataTable(sql.ToString());
        }

        /// <summary>
        /// 取得ERP訂單
        /// </summary>
        public static DataTable GetErpOrder(string ID)
        {
            // The join to sfc_mo_pro on all five keys attaches the order's mo_qty, release_qty and
            // finish_qty, which SaveRec later copies into the stored header. This is an inner
            // join, so a document with no matching sfc_mo_pro row returns an empty table.
            string sql = string.Format(@"select  sfc_issm.doc_date,       --單據日期
                                                 sfc_issm.doc_nbr,        --單據號碼
                                                 sfc_issm.mo_nbr,         --製令編號
                                                 sfc_issm.mo_nbr_step,    --製令序號
                                                 sfc_issm.process_seq,    --製程代號
                                                 sfc_issm.process_id,     --製程序號                                        
                                                 sfc_issm.work_center,    --工作中心
                                                 sfc_mo_pro.mo_qty,       --製令數量
                                                 sfc_mo_pro.release_qty,  --核發數量
                                                 sfc_mo_pro.finish_qty    --已完工量
                                         from sfc_issm,sfc_mo_pro
                                        where sfc_issm.mo_nbr = sfc_mo_pro.mo_nbr                                                                                                                           
                                          and sfc_issm.mo_nbr_step = sfc_mo_pro.mo_nbr_step
                                          and sfc_issm.process_id = sfc_mo_pro.process_id
                                          and sfc_issm.process_seq = sfc_mo_pro.process_seq
                                          and sfc_issm.work_center = sfc_mo_pro.work_center
                                          and sfc_issm.doc_nbr = '{0}'", SqlText(ID));
            SybaseAccess db = new SybaseAccess();
            return db.DBExecuteDataTable(sql);
        }

        /// <summary>
        /// 領料單身
        /// </summary>
        public static DataTable GetErpOrderDetail(string ID)
        {
            // Produces the picking lines with the column names SaveRec reads from dtDetailJson.
            // real_qty starts at 0 for the user to fill in. The on-hand CASE follows the same flag
            // rules as getoh_Qty, so the two agree. If both lot_ctl and loc_ctl are Y, or both are
            // N, the stockroom balance is used. Location-only control uses the location balance,
            // and lot-only control uses the lot balance. Any other flag combination yields 0,
            // including nulls when the stockroom row is missing.
            string sql = string.Format(@"select 
                                   D.doc_nbr         --領料單號
                                  ,D.doc_seq         --領料序號
                                  ,D.item_no         --料品代號
                                  ,M.item_name       --料品名稱
                                  ,M.item_spk        --料品規格
                                  ,M.item_unit       --單位
                                  ,P.naj_jit_yn      --JIT料品
                                  ,D.stockroom       --廠庫代號
                                  ,S.stockroom_name  --廠庫名稱
                                  ,S.loc_ctl         --是否要輸入儲位
                                  ,D.loc_no          --儲位代號
                                  ,D.tran_qty        --預計領料量
                                  ,D.lot_nbr         --批號
                                  ,M.lot_ctl         --是否要輸入批號
                                  ,0 real_qty        --實際領料量 
                                  ,Case when M.lot_ctl  = 'Y' and S.loc_ctl  = 'Y' then  (select SR.oh_qty from inv_stockroom_balance SR where SR.stockroom = D.stockroom and SR.item_no = D.item_no )
                                        when M.lot_ctl  = 'N' and S.loc_ctl  = 'N' then  (select SR.oh_qty from inv_stockroom_balance SR where SR.stockroom = D.stockroom and SR.item_no = D.item_no )
                                        when M.lot_ctl  = 'N' and S.loc_ctl  = 'Y' then  (select LB.oh_qty from inv_loc_balance LB where LB.stockroom = D.stockroom and LB.item_no  = D.item_no and LB.loc_no = D.loc_no )
                                        when M.lot_ctl  = 'Y' and S.loc_ctl  = 'N' then  (select LT.oh_qty from inv_lot_balance LT where LT.stockroom = D.stockroom and LT.item_no  = D.item_no and LT.lot_nbr =D.lot_nbr)
                                        else 0 end as oh_qty --在手量
                                  ,B.issue_qty       --應領數量        
                                  ,B.paid_iss_qty    --已領數量
                                  ,Case when (B.issue_qty - B.paid_iss_qty) > 0 then (B.issue_qty - B.paid_iss_qty) else 0 End  as No_iss_qty --未領數量         
                                  ,D.aux_qty         --輔助數量
                                  ,M.aux_unit        --輔助單位
                          from sfc_issm MS
                                 ,sfc_issd D
                                 ,bas_item_master M
                                 ,bas_item_planned P
                                 ,bas_stockroom S
                                 ,sfc_mo_bom B
                        where MS.doc_nbr = D.doc_nbr 
                           and D.item_no = M.item_no
                           and D.item_no *= P.item_no 
                           and D.stockroom *= S.stockroom
                           and MS.mo_nbr *= B.mo_nbr
                           and MS.mo_nbr_step *= B.mo_nbr_step
                           and MS.process_seq *= B.process_seq
                           and MS.process_id *= B.process_id
                           and D.item_no *= B.item_no
                           and MS.work_center *= B.work_center
                           and MS.doc_nbr = '{0}'", SqlText(ID));
            // bas_item_master is the only inner join besides the header, so a line whose item has
            // no master row is dropped. Planned data, stockroom and BOM columns come back null
            // when missing. No_iss_qty clamps at zero: with issue_qty 10 and paid_iss_qty 4 it is
            // 6, and with paid_iss_qty 12 it is 0 instead of -2.
            SybaseAccess db = new SybaseAccess();
            return db.DBExecuteDataTable(sql); 
        }

        /// <summary>
        /// Recomputes one line's on-hand quantity after the user changes stockroom, location or
        /// lot, choosing the balance table the same way as the CASE in GetErpOrderDetail. Flags are
        /// compared after trimming and upper-casing, so y and N work. The result is returned as a
        /// string, and "0" is returned when nothing is found.
        /// </summary>
        public static string getoh_Qty(string stockroom,string loc_ctl,string loc_no,string lot_ctl,string lot_nbr,string boolStockroom,string item_no)
        {
            // Default returned when no query runs or the scalar comes back null.
            string rt = "0";
            string sql = "";
            // The four branches are mutually exclusive, so at most one assigns sql. Both N and
            // both Y read the stockroom-level balance; only the single-flag cases narrow to a
            // location or lot row.
            if (loc_ctl.Trim().ToUpper() == "N" && lot_ctl.Trim().ToUpper() == "N")
            {
                sql = string.Format("Select oh_qty from inv_stockroom_balance where stockroom = '{0}' and item_no = '{1}' ", SqlText(stockroom), SqlText(item_no));
            }
            if (loc_ctl.Trim().ToUpper() == "Y" && lot_ctl.Trim().ToUpper() == "Y")
            {
                sql = string.Format("Select oh_qty from inv_stockroom_balance where stockroom = '{0}' and item_no = '{1}' ", SqlText(stockroom), SqlText(item_no));
            }
            if (loc_ctl.Trim().ToUpper() == "Y" && lot_ctl.Trim().ToUpper() == "N")
            {
                sql = string.Format("Select oh_qty from inv_loc_balance where stockroom = '{0}' and item_no  = '{1}' and loc_no = '{2}' ", SqlText(stockroom), SqlText(item_no), SqlText(loc_no));
            }
            if (loc_ctl.Trim().ToUpper() == "N" && lot_ctl.Trim().ToUpper() == "Y")
            {
                sql = string.Format("Select oh_qty from inv_lot_balance LT where stockroom = '{0}' and LT.item_no  = '{1}' and LT.lot_nbr = '{2}' ", SqlText(stockroom), SqlText(item_no), SqlText(lot_nbr));
            }
            SybaseAccess db = new SybaseAccess();
            // Boolean.Parse accepts only true or false, ignoring case and surrounding spaces;
            // anything else throws FormatException. When it is true and the stockroom is
            // location-only controlled, the query is skipped and 0 is returned.
            if (Boolean.Parse(boolStockroom) && loc_ctl.Trim().ToUpper() == "Y" && lot_ctl.Trim().ToUpper() == "N")
            {
                rt = "0";
            }
            else
            {
                // A null scalar leaves rt at "0"; any other value is returned trimmed.
                object obj = db.DBExecuteScalar(sql);
                if (obj != null)
                {
                    rt = obj.ToString().Trim();
                }
            }
            return rt;
        }

        /// <summary>
        /// 查詢批號
        /// </summary>
        public static DataTable checklot_nbr(string itemNo,string lot_nbr)
        {
            // Lot check: an empty table means the lot number does not exist for that item.
            SybaseAccess db = new SybaseAccess();
            string sql = string.Format(@"select item_no,lot_nbr 
                                           from inv_lot_master
                                          where item_no = '{0}'
                                            and lot_nbr = '{1}' ", SqlText(itemNo), SqlText(lot_nbr));
            return db.DBExecuteDataTable(sql);
        }
        /// <summary>
        /// 查詢庫別是否啟用儲位
        /// </summary>
        public static DataTable checkstockroom(string stockroom)
        {
            // Returns the stockroom's loc_ctl flag, which decides whether a location must be
            // entered for the line. An empty table means the stockroom code is not found.
            SybaseAccess db = new SybaseAccess();
            string sql = string.Format(@"select stockroom,stockroom_name,loc_ctl 
                                           from bas_stockroom 
                                          where stockroom = '{0}' ", SqlText(stockroom));
            return db.DBExecuteDataTable(sql);
        }
        /// <summary>
        /// Location check within one stockroom: an empty table means the location is not defined
        /// there, and a row supplies loc_desc.
        /// </summary>
        public static DataTable checkloc_no(string stockroom,string loc_no)
        {
            SybaseAccess db = new SybaseAccess();
            string sql = string.Format(@"select stockroom,loc_no,loc_desc 
                                           from bas_stockroom_loc 
                                          where stockroom = '{0}' 
                                            and loc_no = '{1}'", SqlText(stockroom), SqlText(loc_no));
            return db.DBExecuteDataTable(sql);
        }

        /// <summary>
        /// 查詢累積匯總
        /// </summary>
        public static DataTable GetJITRec(string kind, string item_no, string web_nbr, string web_seq)
        {
            // sql stays empty unless kind is TR03 or TR04. Those two values select which receipt
            // rows are listed for the item.
            string sql = "";
            SybaseAccess db = new SybaseAccess();
            db.ClearParameter();
            if (kind == "TR03")
            {
                // The format arguments are item_no as {0}, web_seq as {1} and web_nbr as {2}.
                // web_nbr and web_seq are echoed as constant columns so each receipt row is tagged
                // with the picking line it was fetched for. SaveRec stores these columns in
                // pur_rec. Only closed receipts in the JIT stockroom with uninspected quantity are
                // listed. For example, rec_qty 100 with 60 accepted and 15 rejected gives iqc_qty
                // 25; a row reaching 0 is excluded.
                sql = string.Format(@"select
                                '{2}' web_nbr
                                ,'{1}' web_seq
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
                            	,D.rec_qty as trans_qty
                            	,0 as real_qty
                                ,M.vendor_id
                                ,(D.rec_qty- D.iqc_acpt_qty- D.iqc_reject_qty) as iqc_qty
                            from pur_receive_master M
                                 , pur_receive_detail D
                                 , bas_item_master   I
                            where M.rec_nbr = D.rec_nbr
                            and D.item_no *= I.item_no
                            and M.kind = 'RV01'
                            and D.transaction_code = 'IV05'
                            and D.item_no = '{0}'
                            and D.stockroom = 'JIT'
                            and D.rec_detail_status = 'CL'
                            and (D.rec_qty- D.iqc_acpt_qty- D.iqc_reject_qty) > 0
                            order by M.rec_date , D.rec_nbr , D.rec_seq ", SqlText(item_no.Trim()), SqlText(web_seq.Trim()), SqlText(web_nbr.Trim()));
            }
            // TR04 lists receipts of kind RV02 and transaction IV11 whose receipt year and period
            // match a row of inv_current with closed = 'N'. The received amount is returned as
            // pre_qty, while trans_qty and iqc_qty start at 0. Unlike TR03 these rows have no
            // real_qty column.
            if (kind == "TR04")
            {
                sql = string.Format(@"select
                                '{2}' web_nbr
                                ,'{1}' web_seq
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
                            and D.item_no = '{0}'
                            and D.stockroom = 'JIT'
	                        and D.posted_renew = ''
                            and D.rec_detail_status = 'CL'		
                            order by M.rec_date , D.rec_nbr , D.rec_seq ", SqlText(item_no.Trim()), SqlText(web_seq.Trim()), SqlText(web_nbr.Trim()));
            }
            // Rows are ordered by receipt date, then receipt number and sequence, oldest first.
            return db.DBExecuteDataTable(sql);
        }

        /// <summary>
        /// 新增
        /// </summary>
        public static string SaveRec(string Acunt, DataTable dtHeadJson, DataTable dtDetailJson, DataTable dtJITJson, string hissue_date)
        {
            // The posting date comes from hissue_date unless it is blank, the text null or
            // 0000-00-00, in which case the header's doc_date is used. If TryParse fails,
            // erp_posted_date is set to DateTime.MinValue, not left at Now.
            DateTime erp_posted_date = DateTime.Now;
            if (hissue_date == "0000-00-00" || hissue_date == "null" || hissue_date == "")
            {
                DateTime.TryParse(dtHeadJson.Rows[0]["doc_date"].ToString().Trim(), out erp_posted_date);
            }
            else
            {
                DateTime.TryParse(hissue_date, out erp_posted_date);
            }
            // An empty rt means success. Any non-empty value is an error message for the caller,
            // and nothing is written.
            string rt = "";
            //檢查是否已月結
            if (Site_Part_rec_ret_invPO.checkclose(erp_posted_date.ToString("yyyy-MM-dd")) != "N")
            {
                rt = string.Format("發料日期:{0} 已月結!", erp_posted_date.ToString("yyyy-MM-dd"));
            }
            // dtHeadJson must have at least one row; Rows[0] is read here outside the try block,
            // so an empty header table throws to the caller.
            DBAccess checkDb = new DBAccess();
            checkDb.AddParameter("@web_nbr", dtHeadJson.Rows[0]["doc_nbr"].ToString().Trim());
            DataTable dtcheck = checkDb.DBExecuteDataTable("Select * from sfc_issm where web_nbr = @web_nbr");
            // A stored copy with this web_nbr blocks a second save, and the caller is told to
            // reload it instead. This message overwrites the closed-period message when both
            // apply.
            if (dtcheck != null && dtcheck.Rows.Count > 0)
            {
                //檢查單號是否已經存在
                rt = string.Format("領料單號:{0} 已經存在請從Web單據查詢呼叫重新過帳!", dtHeadJson.Rows[0]["doc_nbr"].ToString().Trim());
            }
            if (rt == "")
            {
                DBAccess db = new DBAccess();
                try
                {
                    // Header, all lines and all JIT receipts are written in one transaction, so a
                    // failure on any row leaves none of them stored.
                    db.BeginTransaction();

                    string sql = @"INSERT INTO sfc_issm
                                           (web_nbr
                                           ,doc_type
                                           ,erp_posted_date
                                           ,mo_nbr
                                           ,mo_nbr_step
                                           ,process_seq
                                           ,process_id
                                           ,work_center
                                           ,modifier
                                           ,modify_date
                                           ,mo_qty
                                           ,release_qty
                                           ,finish_qty
                                           ,doc_date
                                           ,hissue_date                                                
                                            )
                                     VALUES
                                           (@web_nbr
                                           ,'1'
                                           ,@erp_posted_date
                                           ,@mo_nbr
                                           ,@mo_nbr_step
                                           ,@process_seq
                                           ,@process_id
                                           ,@work_center
                                           ,@modifier
                                           ,getdate()
                                           ,@mo_qty
                                           ,@release_qty
                                           ,@finish_qty
                                           ,@doc_date
                                           ,@hissue_date     
                                )";

                    // Only the first header row is used. doc_nbr from the source document becomes
                    // web_nbr, the key later read by GetWebOrder, UpdateRec and GetJITRecQuery.
                    db.AddParameter("@web_nbr", dtHeadJson.Rows[0]["doc_nbr"]);
                    db.AddParameter("@erp_posted_date", erp_posted_date);
                    db.AddParameter("@mo_nbr", dtHeadJson.Rows[0]["mo_nbr"]);
                    db.AddParameter("@mo_nbr_step", dtHeadJson.Rows[0]["mo_nbr_step"]);
                    db.AddParameter("@process_seq", dtHeadJson.Rows[0]["process_seq"]);
                    db.AddParameter("@process_id", dtHeadJson.Rows[0]["process_id"]);
                    db.AddParameter("@work_center", dtHeadJson.Rows[0]["work_center"]);
                    db.AddParameter("@modifier", Acunt);
                    db.AddParameter("@mo_qty", dtHeadJson.Rows[0]["mo_qty"]);
                    db.AddParameter("@release_qty", dtHeadJson.Rows[0]["release_qty"]);
                    db.AddParameter("@finish_qty", dtHeadJson.Rows[0]["finish_qty"]);
                    // DateTime.Parse throws on an unparsable doc_date. Because this is inside the
                    // try, the transaction is rolled back and the message returned.
                    db.AddParameter("@doc_date", DateTime.Parse(dtHeadJson.Rows[0]["doc_date"].ToString().Trim()));
                    // hissue_date is stored as the raw string, while the parsed value goes into
                    // erp_posted_date.
                    db.AddParameter("@hissue_date", hissue_date);
                    db.ExecuteNonQuery(sql);

                    sql = @"INSERT INTO sfc_issd
                           (web_nbr
                           ,web_seq
                           ,item_no
                           ,item_name
                           ,item_spk
                           ,item_unit
                           ,naj_jit_yn
                           ,stockroom
                           ,stockroom_name
                           ,loc_ctl
                           ,loc_no
                           ,trans_qty
                           ,lot_nbr
                           ,lot_ctl
                           ,real_qty
                           ,oh_qty
                           ,issue_qty
                           ,paid_iss_qty
                           ,No_iss_qty
                           ,aux_qty
                           ,aux_unit)
                        VALUES 
                           (@web_nbr
                           ,@web_seq
                           ,@item_no
                           ,@item_name
                           ,@item_spk
                           ,@item_unit
                           ,@naj_jit_yn
                           ,@stockroom
                           ,@stockroom_name
                           ,@loc_ctl
                           ,@loc_no
                           ,@trans_qty
                           ,@lot_nbr
                           ,@lot_ctl
                           ,@real_qty
                           ,@oh_qty
                           ,@issue_qty
                           ,@paid_iss_qty
                           ,@No_iss_qty
                           ,@aux_qty
                           ,@aux_unit)
                            ";
                    // An empty detail table still commits the header alone. The source line's
                    // doc_nbr and doc_seq become web_nbr and web_seq, and tran_qty is stored in
                    // the trans_qty column.
                    foreach (DataRow r in dtDetailJson.Rows)
                    {
                        // The same db object runs every statement, so the parameters bound for the
                        // header or previous row are cleared before this row's values are added.
                        db.ClearParameter();
                        db.AddParameter("@web_nbr", r["doc_nbr"]);
                        db.AddParameter("@web_seq", r["doc_seq"]);
                        db.AddParameter("@item_no", r["item_no"]);
                        db.AddParameter("@item_name", r["item_name"]);
                        db.AddParameter("@item_spk", r["item_spk"]);
                        db.AddParameter("@item_unit", r["item_unit"]);
                        db.AddParameter("@naj_jit_yn", r["naj_jit_yn"]);
                        db.AddParameter("@stockroom", r["stockroom"]);
                        db.AddParameter("@stockroom_name", r["stockroom_name"]);
                        db.AddParameter("@loc_ctl", r["loc_ctl"]);
                        db.AddParameter("@loc_no", r["loc_no"]);
                        db.AddParameter("@trans_qty", r["tran_qty"]);
                        db.AddParameter("@lot_nbr", r["lot_nbr"]);
                        db.AddParameter("@lot_ctl", r["lot_ctl"]);
                        db.AddParameter("@real_qty", r["real_qty"]);
                        db.AddParameter("@oh_qty", r["oh_qty"]);
                        db.AddParameter("@issue_qty", r["issue_qty"]);
                        db.AddParameter("@paid_iss_qty", r["paid_iss_qty"]);
                        db.AddParameter("@No_iss_qty", r["No_iss_qty"]);
                        db.AddParameter("@aux_qty", r["aux_qty"]);
                        db.AddParameter("@aux_unit", r["aux_unit"]);
                        db.ExecuteNonQuery(sql);
                    }

                    sql = @"INSERT INTO pur_rec
                               (web_nbr
                               ,web_seq
                               ,rec_nbr
                               ,rec_seq
                               ,rec_date
                               ,item_no
                               ,item_name
                               ,item_spk
                               ,stockroom
                               ,lot_nbr
                               ,loc_no
                               ,item_unit
                               ,trans_qty
                               ,real_qty
                               ,vendor_id
                               ,iqc_qty)
                         VALUES
                               (@web_nbr
                               ,@web_seq
                               ,@rec_nbr
                               ,@rec_seq
                               ,@rec_date
                               ,@item_no
                               ,@item_name
                               ,@item_spk
                               ,@stockroom
                               ,@lot_nbr
                               ,@loc_no
                               ,@item_unit
                               ,@trans_qty
                               ,@real_qty
                               ,@vendor_id
                               ,@iqc_qty)
                            ";
                    // Each receipt row is read by the column names GetJITRec produces: web_nbr,
                    // web_seq, trans_qty, real_qty and iqc_qty. Rows from that query can be passed
                    // through after real_qty is filled in.
                    foreach (DataRow r in dtJITJson.Rows)
                    {
                        db.ClearParameter();
                        db.AddParameter("@web_nbr", r["web_nbr"]);
                        db.AddParameter("@web_seq", r["web_seq"]);
                        db.AddParameter("@rec_nbr", r["rec_nbr"]);
                        db.AddParameter("@rec_seq", r["rec_seq"]);
                        db.AddParameter("@rec_date", r["rec_date"]);
                        db.AddParameter("@item_no", r["item_no"]);
                        db.AddParameter("@item_name", r["item_name"]);
                        db.AddParameter("@item_spk", r["item_spk"]);
                        db.AddParameter("@stockroom", r["stockroom"]);
                        db.AddParameter("@lot_nbr", r["lot_nbr"]);
                        db.AddParameter("@loc_no", r["loc_no"]);
                        db.AddParameter("@item_unit", r["item_unit"]);
                        db.AddParameter("@trans_qty", r["trans_qty"]);
                        db.AddParameter("@real_qty", r["real_qty"]);
                        db.AddParameter("@vendor_id", r["vendor_id"]);
                        db.AddParameter("@iqc_qty", r["iqc_qty"]);
                        db.ExecuteNonQuery(sql);
                    }

                    db.Commit();

                }
                catch (Exception ex)
                {
                    // Any failure in the inserts or the commit lands here. The transaction is
                    // undone and the exception message becomes the result.
                    db.Rollback();
                    rt = ex.Message;
                }
            }
            return rt;
        }

        /// <summary>
        /// 更新
        /// </summary>
        public static string UpdateRec(string Acunt, DataTable dtHeadJson, string hissue_date)
        {
            // Uses the same posting-date and closed-period rules as SaveRec, so a header can only
            // be re-dated into an open period.
            DateTime erp_posted_date = DateTime.Now;
            if (hissue_date == "0000-00-00" || hissue_date == "null" || hissue_date == "")
            {
                DateTime.TryParse(dtHeadJson.Rows[0]["doc_date"].ToString().Trim(), out erp_posted_date);
            }
            else
            {
                DateTime.TryParse(hissue_date, out erp_posted_date);
            }
            string rt = "";
            //檢查是否已月結
            if (Site_Part_rec_ret_invPO.checkclose(erp_posted_date.ToString("yyyy-MM-dd")) != "N")
            {
                rt = string.Format("發料日期:{0} 已月結!", erp_posted_date.ToString("yyyy-MM-dd"));
            }
            if (rt == "")
            {
                DBAccess db = new DBAccess();
                try
                {
                    // Only the stored header's posting date, modifier, modify date and hissue_date
                    // change; lines and receipts are left as saved.
                    string sql = @"UPDATE sfc_issm
                                      SET erp_posted_date = @erp_posted_date
                                         ,modifier = @modifier
                                         ,modify_date = getdate()
                                         ,hissue_date = @hissue_date
                                    WHERE web_nbr = @web_nbr
                                      AND doc_type = '1'";

                    db.AddParameter("@web_nbr", dtHeadJson.Rows[0]["doc_nbr"]);
                    db.AddParameter("@erp_posted_date", erp_posted_date);
                    db.AddParameter("@modifier", Acunt);
                    db.AddParameter("@hissue_date", hissue_date);
                    // Zero affected rows means no stored header with this web_nbr and doc_type '1'
                    // exists; the message is returned instead of an empty string.
                    if (db.ExecuteNonQuery(sql) < 1)
                    {
                        rt = string.Format("單據:{0}，無法被更新!", dtHeadJson.Rows[0]["doc_nbr"]);
                    }
                }
                catch (Exception ex)
                {
                    db.Rollback();
                    rt = ex.Message;
                }
            }
            return rt;
        }

        /// <summary>
        /// 取得web單據
        /// </summary>
        public static DataSet GetWebOrder(string doc_nbr)
        {
            // Tables are added in a fixed order: index 0 is the header, 1 the lines and 2 the JIT
            // receipts. Callers find them by position. Each table is empty when nothing is stored
            // under that number.
            DataSet ds = new DataSet();
            DBAccess db = new DBAccess();
            // The @web_nbr parameter is added once and reused by all three queries on the same db
            // object.
            db.AddParameter("@web_nbr", doc_nbr);
            // web_nbr is aliased back to doc_nbr so the reloaded header has the column names of
            // the source header read by GetErpOrder.
            string sql = @"SELECT web_nbr as doc_nbr
                                 ,doc_type
                                 ,erp_posted_date
                                 ,mo_nbr
                                 ,mo_nbr_step
                                 ,process_seq
                                 ,process_id
                                 ,work_center
                                 ,modifier
                                 ,modify_date
                                 ,posted_flag
                                 ,posted_user
                                 ,posted_date
                                 ,mo_qty
                                 ,release_qty
                                 ,finish_qty
                                 ,doc_date
                                 ,hissue_date 
                             FROM sfc_issm
                            WHERE web_nbr = @web_nbr
                              AND doc_type = '1'";
            ds.Tables.Add(db.DBExecuteDataTable(sql));

            // The aliases doc_nbr, doc_seq and tran_qty restore the column names of
            // GetErpOrderDetail, so the same page code can show a reloaded document.
            sql = @"SELECT web_nbr as doc_nbr
                          ,web_seq as doc_seq
                          ,item_no
                          ,item_name
                          ,item_spk
                          ,item_unit
                          ,naj_jit_yn
                          ,stockroom
                          ,stockroom_name
                          ,loc_ctl
                          ,loc_no
                          ,trans_qty as tran_qty
                          ,lot_nbr
                          ,lot_ctl
                          ,real_qty
                          ,oh_qty
                          ,issue_qty
                          ,paid_iss_qty
                          ,No_iss_qty
                          ,aux_qty
                          ,aux_unit
                      FROM sfc_issd
                     WHERE web_nbr = @web_nbr";
            ds.Tables.Add(db.DBExecuteDataTable(sql));

            // Receipt rows come back with web_nbr and web_seq renamed to doc_nbr and doc_seq,
            // unlike the web_nbr and web_seq columns SaveRec reads.
            sql = @"SELECT web_nbr as doc_nbr
                          ,web_seq as doc_seq
                          ,rec_nbr      
                          ,rec_seq
                          ,rec_date
                          ,item_no
                          ,item_name
                          ,item_spk
                          ,stockroom
                          ,lot_nbr
                          ,loc_no
                          ,item_unit
                          ,trans_qty
                          ,real_qty
                          ,vendor_id
                          ,iqc_qty
                      FROM pur_rec
                     WHERE web_nbr = @web_nbr";
            ds.Tables.Add(db.DBExecuteDataTable(sql));
            return ds;
        }

        /// <summary>
        /// 取得web單據列表
        /// </summary>
        public static DataTable GetWebOrderList()
        {
            // DATEDIFF in months counts month boundaries crossed, not elapsed days. A header
            // modified late in a month is listed until the seventh month boundary after it,
            // whatever the day. The IS NULL test is needed because NULL <> 'p' is not true in SQL,
            // so unposted rows with a null flag would otherwise be dropped.
            string sql = @" SELECT web_nbr
                                   ,erp_posted_date
                                   ,modifier
                              FROM sfc_issm
                             WHERE DATEDIFF(m, modify_date, getdate()) < 7
                               AND (posted_flag <> 'p' OR posted_flag IS NULL)";
            DBAccess db = new DBAccess();
            return db.DBExecuteDataTable(sql);
        }

        /// <summary>
        /// 取得web單據
        /// </summary>
        public static DataTable GetJITRecQuery(string doc_nbr
                                              ,string doc_seq)
        {
            // Returns the stored JIT receipts for a single line, selected by its web_nbr and
            // web_seq, with the same column aliases as the third table of GetWebOrder.
            DBAccess db = new DBAccess();
            string sql = @"SELECT web_nbr as doc_nbr
                                 ,web_seq as doc_seq
                                 ,rec_nbr      
                                 ,rec_seq
                                 ,rec_date
                                 ,item_no
                                 ,item_name
                                 ,item_spk
                                 ,stockroom
                                 ,lot_nbr
                                 ,loc_no
                                 ,item_unit
                                 ,trans_qty
                                 ,real_qty
                                 ,vendor_id
                                 ,iqc_qty
                             FROM pur_rec
                            WHERE web_nbr = @doc_nbr
                              AND web_seq = @doc_seq";
            db.AddParameter("@doc_nbr", doc_nbr);
            db.AddParameter("@doc_seq", doc_seq);
            return db.DBExecuteDataTable(sql);
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside the quoted literals built with
        /// string.Format; for example A'B becomes A''B. A null input returns null, which
        /// string.Format renders as an empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

    }
}
