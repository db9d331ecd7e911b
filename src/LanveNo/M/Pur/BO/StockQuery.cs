/*
 * Builds Sybase SQL text for item and stock lookups and returns each result as a DataTable through
 * DBExecuteDataTable on a fresh SybaseAccess. getitem_no pages through active items whose number
 * starts with a prefix. getOneItem_No returns one item's master data with its overall balance. The
 * three balance methods return per-stockroom, per-location and per-lot rows, optionally bounded by
 * a stockroom range. Every caller-supplied text value passes through SqlQuote before it is placed
 * between single quotes in the statement; the row numbers in getitem_no are inserted as integers
 * instead.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using dorteRo.BO;

namespace LanveNo.M.Pur.BO
{
    /// <summary>
    /// 取得物料清單的物料編號
    /// </summary>
    public class StockQuery
    {
        /// <summary>
        /// Doubles each single quote so the value stays inside the quoted SQL literal it is
        /// formatted into; for example O'Neil becomes O''Neil. A null input is returned as null
        /// rather than throwing.
        /// </summary>
        private static string SqlQuote(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns one page of active items (item_status 'A') whose item_no starts with item_no,
        /// upper-cased and trimmed. The batch numbers the matches into a temporary table with an
        /// IDENTITY column and keeps rows whose id_num lies between the two bounds, both included.
        /// A null item_no throws before any query runs.
        /// </summary>
        public static DataTable getitem_no(string item_no, string startrow, string endrow)
        {
            SybaseAccess dbsybase = new SybaseAccess();
            int startIndex;
            int endIndex;
            // If either text is not a whole number, TryParse leaves its index at 0. For example
            // startrow "abc" with endrow "20" becomes between 0 and 20.
            int.TryParse(startrow, out startIndex);
            int.TryParse(endrow, out endIndex);
            // With item_no " ab" and rows "1" to "20", the prefix becomes AB, the filter becomes
            // LIKE 'AB%', and the rows numbered 1 through 20 are selected. The three statements
            // run as one batch, so the temporary table is dropped before the method returns.
            string sqlstr = string.Format(
                            @"SELECT item_no,item_name,item_unit,id_num=IDENTITY(10) INTO #tmp_db from bas_item_master WHERE item_no LIKE '{0}%' and item_status = 'A'  order by item_no;
                           SELECT * FROM #tmp_db WHERE id_num between {1} and {2};
                           DROP TABLE #tmp_db;", SqlQuote(item_no.ToUpper().Trim()), startIndex, endIndex);
            return dbsybase.DBExecuteDataTable(sqlstr);
        }
        /// <summary>
        /// 依item_no物料編號
        /// </summary>
        /// <param name="item_no">物料編號</param>
        /// <returns></returns>
        public static DataTable getOneItem_No(string item_no)
        {
            SybaseAccess dbsybase = new SybaseAccess();
            // The *= operator is Sybase's outer-join syntax, so the master row is returned even
            // when inv_item_balance has no row for the item; the balance columns are then null.
            // on_order_qty adds onmom, onpur and onsub; on_use_qty adds oh_qty and subtracts
            // allocated_qty. For example, 5 + 3 + 2 gives 10 on order, and with 20 on hand and 4
            // allocated the usable figure is 10 + 20 - 4 = 26.
            string sqlstr = string.Format(@"SELECT  bas_item_master.item_no
                                                ,bas_item_master.item_name
                                                ,bas_item_master.item_unit
                                                ,bas_item_master.safety_qty
                                                ,inv_item_balance.oh_qty
                                                ,inv_item_balance.aux_qty
                                                ,(inv_item_balance.onmom_qty + inv_item_balance.onpur_qty + inv_item_balance.onsub_qty ) as on_order_qty
                                                ,inv_item_balance.iqc_qty
                                                ,inv_item_balance.allocated_qty
                                                ,inv_item_balance.reserved_qty
                                                ,(inv_item_balance.onmom_qty + inv_item_balance.onpur_qty + inv_item_balance.onsub_qty + inv_item_balance.oh_qty - inv_item_balance.allocated_qty) as on_use_qty 
                                           from bas_item_master,inv_item_balance
                                          WHERE bas_item_master.item_no  *= inv_item_balance.item_no  
                                            and bas_item_master.item_no = '{0}'", SqlQuote(item_no));

            // Matching is exact on item_no with no upper-casing or trimming, unlike the prefix
            // search in getitem_no.
            return dbsybase.DBExecuteDataTable(sqlstr);
        }
        /// <summary>
        /// 庫別資料
        /// </summary>
        /// <param name="item_no">物料編號</param>
        /// <returns></returns>
        public static DataTable getinv_stockroom_balance(string item_no, string stockrooms, string stockroome)
        {
            SybaseAccess dbsybase = new SybaseAccess();
            // Returns one row per stockroom for the item. The outer join keeps a balance row even
            // when its stockroom has no bas_stockroom entry, leaving stockroom_name null. A row is
            // skipped only when all nine quantities are zero, and demand_qty counts toward that
            // test even though it is not returned.
            string sqlstr = string.Format(@"select inv_stockroom_balance.stockroom
                                               ,bas_stockroom.stockroom_name
                                               ,inv_stockroom_balance.oh_qty
                                               ,inv_stockroom_balance.aux_qty
                                              ,(inv_stockroom_balance.onmom_qty + inv_stockroom_balance.onpur_qty + inv_stockroom_balance.onsub_qty ) as on_order_qty
                                               ,inv_stockroom_balance.iqc_qty
                                               ,inv_stockroom_balance.allocated_qty
                                               ,inv_stockroom_balance.reserved_qty
                                               ,(inv_stockroom_balance.onmom_qty + inv_stockroom_balance.onpur_qty + inv_stockroom_balance.onsub_qty + inv_stockroom_balance.oh_qty - inv_stockroom_balance.allocated_qty) as on_use_qty 
                                          from inv_stockroom_balance,bas_stockroom
                                         where inv_stockroom_balance.stockroom *= bas_stockroom.stockroom
                                           and (inv_stockroom_balance.oh_qty <> 0
                                            or inv_stockroom_balance.aux_qty <> 0
                                            or inv_stockroom_balance.onmom_qty <> 0
                                            or inv_stockroom_balance.onpur_qty <> 0
                                            or inv_stockroom_balance.onsub_qty <> 0
                                            or inv_stockroom_balance.allocated_qty <> 0
                                            or inv_stockroom_balance.iqc_qty <> 0
                                            or inv_stockroom_balance.demand_qty <> 0
                                            or inv_stockroom_balance.reserved_qty <> 0)
                                           and inv_stockroom_balance.item_no = '{0}'", SqlQuote(item_no));
            // Trim is called on the argument itself, so a null stockrooms or stockroome throws; an
            // empty or all-blank value leaves that side of the range open.
            if (!string.IsNullOrEmpty(stockrooms.Trim()))
            {
                // The lower bound includes the named start stockroom. With a start of A01, A01 and
                // the stockrooms that sort after it are returned.
                sqlstr = string.Format("{0} and inv_stockroom_balance.stockroom >= '{1}' ", sqlstr, SqlQuote(stockrooms.Trim()));
            }
            if (!string.IsNullOrEmpty(stockroome.Trim()))
            {
                // The upper bound includes the named end stockroom as well. If the start and end
                // are the same value, the query returns that stockroom.
                sqlstr = string.Format("{0} and inv_stockroom_balance.stockroom <= '{1}' ", sqlstr, SqlQuote(stockroome.Trim()));
            }
            // Both bounds are appended after the item_no condition with AND, so one bound, both
            // bounds or neither may apply.
            return dbsybase.DBExecuteDataTable(sqlstr);
        }
        /// <summary>
        ///料位資料 
        /// </summary>
        /// <param name="item_no">物料編號</param>
        /// <param name="stockrooms">起始庫別</param>
        /// <param name="stockroome">截至庫別</param>
        /// <returns></returns>
        public static DataTable getinv_loc_balance(string item_no, string stockrooms, string stockroome)
        {
            SybaseAccess dbsybase = new SybaseAccess();
            // Uses the same column formulas, outer join and all-zero filter as the stockroom
            // query, but reads inv_loc_balance, which gives one row per location (loc_no) within
            // each stockroom.
            string sqlstr = string.Format(@"select inv_loc_balance.stockroom
                                                ,bas_stockroom.stockroom_name
                                            	,inv_loc_balance.loc_no
                                                ,inv_loc_balance.oh_qty
                                                ,inv_loc_balance.aux_qty
                                                ,(inv_loc_balance.onmom_qty + inv_loc_balance.onpur_qty + inv_loc_balance.onsub_qty ) as on_order_qty
                                                ,inv_loc_balance.iqc_qty
                                                ,inv_loc_balance.allocated_qty
                                                ,inv_loc_balance.reserved_qty
                                                ,(inv_loc_balance.onmom_qty + inv_loc_balance.onpur_qty + inv_loc_balance.onsub_qty + inv_loc_balance.oh_qty - inv_loc_balance.allocated_qty) as on_use_qty 
                                           from inv_loc_balance,bas_stockroom
                                          where inv_loc_balance.stockroom *= bas_stockroom.stockroom
                                            and (inv_loc_balance.oh_qty <> 0
                                             or  inv_loc_balance.aux_qty <> 0
                                             or  inv_loc_balance.onmom_qty <> 0
                                             or  inv_loc_balance.onpur_qty <> 0
                                             or  inv_loc_balance.onsub_qty <> 0
                                             or  inv_loc_balance.allocated_qty <> 0
                                             or  inv_loc_balance.iqc_qty <> 0
                                             or  inv_loc_balance.demand_qty <> 0
                                             or  inv_loc_balance.reserved_qty <> 0)
                                            and inv_loc_balance.item_no = '{0}'", SqlQuote(item_no));

            // Like the stockroom query, the bounds include the start and end stockrooms. A null
            // argument throws, and a blank one adds no condition.
            if (!string.IsNullOrEmpty(stockrooms.Trim()))
            {
                sqlstr = string.Format("{0} and inv_loc_balance.stockroom >= '{1}' ", sqlstr, SqlQuote(stockrooms.Trim()));
            }
            if (!string.IsNullOrEmpty(stockroome.Trim()))
            {
                sqlstr = string.Format("{0} and inv_loc_balance.stockroom <= '{1}' ", sqlstr, SqlQuote(stockroome.Trim()));
            }
            // Rows with the same stockroom but different loc_no values come back as separate rows;
            // they are not summed.
            return dbsybase.DBExecuteDataTable(sqlstr);
        }
        /// <summary>
        /// 批號資料
        /// </summary>
        /// <param name="item_no">物料編號</param>
        /// <param name="stockrooms">起始庫別</param>
        /// <param name="stockroome">截至庫別</param>
        /// <returns></returns>
        public static DataTable getinv_lot_balance(string item_no, string stockrooms, string stockroome)
        {
            SybaseAccess dbsybase = new SybaseAccess();
            // Uses the same layout again for inv_lot_balance, with lot_nbr in place of loc_no, so
            // each row is one lot of the item in one stockroom.
            string sqlstr = string.Format(
                                    @"select  inv_lot_balance.stockroom
                                                ,bas_stockroom.stockroom_name
                                            	,inv_lot_balance.lot_nbr
                                                ,inv_lot_balance.oh_qty
                                                ,inv_lot_balance.aux_qty
                                                ,(inv_lot_balance.onmom_qty + inv_lot_balance.onpur_qty + inv_lot_balance.onsub_qty ) as on_order_qty
                                                ,inv_lot_balance.iqc_qty
                                                ,inv_lot_balance.allocated_qty
                                                ,inv_lot_balance.reserved_qty
                                                ,(inv_lot_balance.onmom_qty + inv_lot_balance.onpur_qty + inv_lot_balance.onsub_qty + inv_lot_balance.oh_qty - inv_lot_balance.allocated_qty) as on_use_qty 
                                           from inv_lot_balance,bas_stockroom
                                          where inv_lot_balance.stockroom *= bas_stockroom.stockroom
                                            and (inv_lot_balance.oh_qty <> 0
                                             or inv_lot_balance.aux_qty <> 0
                                             or inv_lot_balance.onmom_qty <> 0
                                             or inv_lot_balance.onpur_qty <> 0
                                             or inv_lot_balance.onsub_qty <> 0
                                             or inv_lot_balance.allocated_qty <> 0
                                             or inv_lot_balance.iqc_qty <> 0
                                             or inv_lot_balance.demand_qty <> 0
                                             or inv_lot_balance.reserved_qty <> 0)
                                            and inv_lot_balance.item_no = '{0}'", SqlQuote(item_no));

            // The same inclusive stockroom range applies here. A blank argument leaves that side
            // open, and a null argument throws.
            if (!string.IsNullOrEmpty(stockrooms.Trim()))
            {
                sqlstr = string.Format("{0} and inv_lot_balance.stockroom >= '{1}' ", sqlstr, SqlQuote(stockrooms.Trim()));
            }
            if (!string.IsNullOrEmpty(stockroome.Trim()))
            {
                sqlstr = string.Format("{0} and inv_lot_balance.stockroom <= '{1}' ", sqlstr, SqlQuote(stockroome.Trim()));
            }
            // No ORDER BY is added in this method or the other balance queries, so the returned
            // row order is whatever the database produces.
            return dbsybase.DBExecuteDataTable(sqlstr);
        }
    }
}
