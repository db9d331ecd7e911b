/*
 * Lists order header rows that are not yet posted, taken from one of two header tables, for the
 * batch posting screens. GetOrderList and GetOrderUserList build the same filter: the row is not
 * posted, it was keyed in within an inclusive day range, and it can be narrowed by kind and by an
 * order-number range. They differ only in the columns they return and in sorting. Both call
 * tableOP first, so the kind passed in decides which table is queried.
 */
#region using
using System;
using System.Linq;
using System.Data;

using dorteRo.BO;
#endregion
namespace LanveNo.M.Pur.BO
{
    /// <summary>
    /// 銷售訂單出貨過帳 動作
    /// </summary>
    public class BatchpostingprocessPO
    {
        #region 取得訂單資料集、移出、表的對應
        /// <summary>
        /// 取得訂單資料集
        /// </summary>
        /// <returns></returns>
        public static DataTable GetOrderList(string kind
                                              , string SDate//活動起日
                                              , string EDate//活動迄日
                                              , string orderSNO//訂單編號起
                                              , string orderENO//訂單編號迄
                                              )
        {
            string table = tableOP(kind);

            DBAccess dba = new DBAccess();

            //P: 已過帳
            //C: 已確認出貨
            //F: 已後補單        
            string sSQL = String.Format(@"select kind,rec_nbr,keyin_date,vendor_id,vendor_name,modifier,modify_date from {0} 
                           where (posted_flag <> 'P' or posted_flag is null)
                            and DATEDIFF(d, keyin_date, @SDate ) <= 0
                            and DATEDIFF(d, keyin_date, @EDate) >= 0 ", table);
            // The query above tests for NULL on its own because NULL <> 'P' is not true in SQL.
            // The two DATEDIFF day counts make both ends inclusive by calendar day and ignore time
            // of day, so a row keyed in late on the EDate day still matches.
            dba.ClearParameter();
            dba.AddParameter("@SDate", SDate);
            dba.AddParameter("@EDate", EDate);

            // ALL-Sub and ALL-Pur contain ALL, so the kind filter is skipped and every kind in the
            // chosen table is returned. kind must not be null.
            if (kind.IndexOf("ALL") == -1)
            {
                sSQL += "  and kind= @kind ";
                dba.AddParameter("@kind", kind);
            }

            // Blank bounds are skipped. Neither bound may be null because Trim is called on it,
            // and the untrimmed value is what gets bound.
            if (!String.IsNullOrEmpty(orderSNO.Trim()))
            {
                sSQL += " and rec_nbr >= @Srec_nbr";
                dba.AddParameter("@Srec_nbr", orderSNO);
            }

            if (!String.IsNullOrEmpty(orderENO.Trim()))
            {
                sSQL += " and rec_nbr <= @Erec_nbr";
                dba.AddParameter("@Erec_nbr", orderENO);
            }
            sSQL += " order by rec_nbr ";
            return dba.DBExecuteDataTable(sSQL);
        }

        /// <summary>
        /// 取得訂單資料集
        /// </summary>
        /// <returns></returns>
        public static DataTable GetOrderUserList(string kind
                                             , string SDate//活動起日
                                             , string EDate//活動迄日
                                             , string orderSNO//訂單編號起
                                             , string orderENO//訂單編號迄
                                             )
        {
            string table = tableOP(kind);
            DBAccess dba = new DBAccess();
            // Uses the same filter as GetOrderList but returns each distinct kind/modifier pair.
            // There is no ORDER BY, so the database decides the row order.
            string sSQL = String.Format(@"select distinct kind,modifier from  {0}
                           where (posted_flag <> 'P' or posted_flag is null)
                            and DATEDIFF(d, keyin_date, @SDate ) <= 0
                            and DATEDIFF(d, keyin_date, @EDate) >= 0 ", table);
            dba.ClearParameter();
            dba.AddParameter("@SDate", SDate);
            dba.AddParameter("@EDate", EDate);

            if (kind.IndexOf("ALL") == -1)
            {
                sSQL += "  and kind= @kind ";
                dba.AddParameter("@kind", kind);
            }

            if (!String.IsNullOrEmpty(orderSNO.Trim()))
            {
                sSQL += " and rec_nbr >= @Srec_nbr";
                dba.AddParameter("@Srec_nbr", orderSNO);
            }

            if (!String.IsNullOrEmpty(orderENO.Trim()))
            {
                sSQL += " and rec_nbr <= @Erec_nbr";
                dba.AddParameter("@Erec_nbr", orderENO);
            }


            return dba.DBExecuteDataTable(sSQL);
        }

        /// <summary>
        /// 依參數，回應對應的訂單表
        /// </summary>
        /// <param name="kind"></param>
        /// <returns></returns>
        private static string tableOP(string kind)
        {
            string table = string.Empty;

            // Each table name has a space on both sides so it drops straight into the FROM clause.
            // Each ALL code shares its table with three specific codes, and any other kind returns
            // an empty string.
            switch (kind)
            {
                //銷售訂單or銷貨單
                case "ALL-Sub":
                case "SV14":
                case "SV11":
                case "SV13":
                    table = " sub_recm ";
                    break;
                //採購訂單or進貨單
                case "ALL-Pur":
                case "RV14":
                case "RV11":
                case "RV13":
                    table = " pur_rec_mst ";
                    break;
                default:
                    break;
            }
            return table;
        }
        #endregion
    }
}
