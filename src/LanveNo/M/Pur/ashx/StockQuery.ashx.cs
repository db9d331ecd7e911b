/*
 * Answers form posts for the stock query screen and writes HTML fragments or JSON as text/plain.
 * ProcessRequest requires a FunType and a session user, then dispatches on FunType to one of four
 * private methods. Those methods read through the StockQuery and ReceivePurPO business objects and
 * write straight to the response held in cont. GetStockQuery builds a balance table whose records
 * each take two rows from AddDataTableRow. Getitemno and QueryStockroom emit clickable list items
 * whose onclick scripts fill page inputs.
 */
#region using
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Web;
using Newtonsoft.Json;
using dorteRo.BO;
using System.Web.SessionState;
using LanveNo.M.Pur.BO;
#endregion
namespace LanveNo.M.Pur.ashx
{
    /// <summary>
    /// StockQuery 的摘要描述
    /// </summary>
    public class StockQuery : IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// Set at the start of ProcessRequest and read by every helper method for the request and
        /// response.
        /// </summary>
        HttpContext cont;
        public void ProcessRequest(HttpContext context)
        {
            cont = context;

            try
            {
                // Response.End aborts the thread with ThreadAbortException, so a request without
                // FunType stops here with an empty body.
                if (cont.Request.Form["FunType"] == null)
                    cont.Response.End();

                UserAuth.KeepSessionLife();
                
                // A request with no User in session also gets an empty response instead of an
                // error.
                if (cont.Session["User"] == null)
                    cont.Response.End();               
                               

                // A FunType that matches no case reaches the final Response.End and gets an empty
                // response.
                switch (cont.Request.Form["FunType"])
                {
                    case "Getitemno":
                        Getitemno(cont.Request.Form["item_no"], cont.Request.Form["StartRow"], cont.Request.Form["EndRow"]);
                        break;
                    case "getOneItem_No":
                        getOneItem_No(cont.Request.Form["item_no"]);
                        break;                   
                    case "QueryStockroom":
                        QueryStockroom(cont.Request.Form["toStockroom"]);
                        break;
                    case "GetStockQuery":
                        GetStockQuery(cont.Request.Form["item_no"],
                            cont.Request.Form["Stockrooms"],
                            cont.Request.Form["Stockroome"]);
                        
                        break;
                    default:
                        break;
                }

            }
            catch (System.Threading.ThreadAbortException)
            {
                // Rethrown unchanged so that aborts raised by Response.End are neither logged nor
                // turned into a 500 by the general handler below.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure is logged under the handler name and sent to the client as
                // HTTP 500 carrying the exception message.
                dorteRo.M.BO.Table.log("StockQuery.ashx", ex.Message);

                throw new HttpException(500, ex.Message);
            }

            cont.Response.End();
        }

        /// <summary>
        /// Builds the table for one item across the stockroom range. Records come in three groups
        /// that use the same arguments. First come the rows from getinv_stockroom_balance,
        /// uncoloured. Then come the getinv_loc_balance rows in yellow, labelled 儲: plus loc_no.
        /// Last come the getinv_lot_balance rows in light green, labelled 批: plus lot_nbr.
        /// </summary>
        private void GetStockQuery(
            string item_no
            , string Stockrooms
            , string Stockroome)
        {
            StringBuilder strHtml = new StringBuilder();          

            strHtml
                .Append(" <table border=\"1\" style=\"width: 100%\" cellpadding=\"5\" cellspacing=\"0\"> ")
                .Append(" <tr style=\"background-color: azure;\"> ")
                .Append("    <td align=\"center\">廠庫代號</td> ")
                .Append("    <td align=\"center\">廠庫名稱</td> ")
                .Append("    <td align=\"center\">在手量</td>   ")
                .Append("    <td align=\"center\">在單量</td>   ")
                .Append("    <td align=\"center\">預約量</td>   ")
                .Append("    <td align=\"center\">可用量</td>   ")
                .Append("</tr>    ")
                .Append("<tr style=\"background-color: azure;\">    ")
                .Append("    <td align=\"center\" colspan=\"2\">儲位/批號</td>   ")
                .Append("    <td align=\"center\">輔助量</td>   ")
                .Append("    <td align=\"center\">在檢量</td>   ")
                .Append("    <td align=\"center\">待出量</td>   ")
                .Append("    <td align=\"center\">&nbsp;</td>   ")
                .Append("</tr>   ");
            DataTable dtStockroom
                = M.Pur.BO.StockQuery.getinv_stockroom_balance(
                    item_no
                    , Stockrooms
                    , Stockroome);
            // These rows pass &nbsp; as the label so the label cell in their second row renders
            // blank.
            foreach (DataRow dr in dtStockroom.Rows)
            {
                strHtml.Append(AddDataTableRow(dr, "&nbsp;", ""));
            }

            DataTable dtLocNo
                = M.Pur.BO.StockQuery.getinv_loc_balance(
                    item_no
                    , Stockrooms
                    , Stockroome);

            foreach (DataRow dr in dtLocNo.Rows)
            {
                strHtml.Append(AddDataTableRow(dr, "儲:" + dr["loc_no"].ToString().Trim(), "yellow"));
            }

            DataTable dtLotNbr
                 = M.Pur.BO.StockQuery.getinv_lot_balance(
                    item_no
                    , Stockrooms
                    , Stockroome);

            foreach (DataRow dr in dtLotNbr.Rows)
            {
                strHtml.Append(AddDataTableRow(dr, "批:" + dr["lot_nbr"].ToString().Trim(), "lightgreen"));
            }

            strHtml.Append("  </table>");
            cont.Response.ContentType = "text/plain";
            cont.Response.Write(strHtml.ToString());
        }

        /// <summary>
        /// Returns the markup for one record as two tr elements laid out like the two header rows.
        /// A non-empty color becomes a background-color style on both rows. name is inserted as
        /// markup, which is what lets callers pass &amp;nbsp;. Every quantity column must hold a
        /// value, because DBNull becomes an empty string that decimal.Parse rejects with
        /// FormatException.
        /// </summary>
        string AddDataTableRow(System.Data.DataRow dr,string name,string color)
        {
            StringBuilder strHtml = new StringBuilder();

            if (String.IsNullOrEmpty(color))
                strHtml.Append("          <tr>     ");
            else
                strHtml.AppendFormat("          <tr style=\" background-color:{0}; \">     ", color);

            // The quantity format groups thousands, keeps at least one integer digit and up to
            // three decimals, and drops trailing zeros. For example, 1234567.5 shows as
            // 1,234,567.5, 0 shows as 0, and 2.00049 rounds to 2.
            strHtml.AppendFormat("        <td align=\"left\">{0}</td>", HttpUtility.HtmlEncode(dr["stockroom"].ToString().Trim()))
                .AppendFormat("        <td align=\"left\">{0}</td>", HttpUtility.HtmlEncode(dr["stockroom_name"].ToString().Trim()))
                .AppendFormat("        <td align=\"right\">{0}</td>", decimal.Parse(dr["oh_qty"].ToString()).ToString("###,###,##0.###"))
                .AppendFormat("        <td align=\"right\">{0}</td>", decimal.Parse(dr["on_order_qty"].ToString()).ToString("###,###,##0.###"))
                .AppendFormat("        <td align=\"right\">{0}</td>", decimal.Parse(dr["allocated_qty"].ToString()).ToString("###,###,##0.###"))
                .AppendFormat("        <td align=\"right\">{0}</td>", decimal.Parse(dr["on_use_qty"].ToString()).ToString("###,###,##0.###"))
                .AppendFormat("    </tr>");

            // In the second row the label spans the stockroom code and name columns, followed by
            // the aux, iqc and reserved quantities and a blank cell under on_use.
            if (String.IsNullOrEmpty(color))
                strHtml.Append("          <tr>     ");
            else
                strHtml.AppendFormat("          <tr style=\" background-color:{0}; \">     ", color);

            strHtml.AppendFormat("        <td align=\"left\" colspan=\"2\">{0}</td>", name)
                .AppendFormat("        <td align=\"right\">{0}</td>", decimal.Parse(dr["aux_qty"].ToString()).ToString("###,###,##0.###"))
                .AppendFormat("        <td align=\"right\">{0}</td>", decimal.Parse(dr["iqc_qty"].ToString()).ToString("###,###,##0.###"))
                .AppendFormat("        <td align=\"right\">{0}</td>", decimal.Parse(dr["reserved_qty"].ToString()).ToString("###,###,##0.###"))
                .Append("              <td align=\"right\">&nbsp;</td>")
                .Append("          </tr>");

            return strHtml.ToString();
        }

        /// <summary>
        /// Returns the item as a JSON array of one row whose values are all strings, with
        /// quantities formatted as in AddDataTableRow. With no match, an empty table with no
        /// columns is serialized, which gives an empty JSON array.
        /// </summary>
        private void getOneItem_No(string item_no)
        {
            cont.Response.ContentType = "text/plain";
            DataTable dtItemNo = M.Pur.BO.StockQuery.getOneItem_No(item_no);
            DataTable dttable = new DataTable();

            if (dtItemNo.Rows.Count > 0)
            {
                dttable.Columns.Add(new DataColumn("item_no"));
                dttable.Columns.Add(new DataColumn("item_name"));
                dttable.Columns.Add(new DataColumn("item_unit"));
                dttable.Columns.Add(new DataColumn("safety_qty"));
                dttable.Columns.Add(new DataColumn("oh_qty"));
                dttable.Columns.Add(new DataColumn("aux_qty"));
                dttable.Columns.Add(new DataColumn("on_order_qty"));
                dttable.Columns.Add(new DataColumn("iqc_qty"));
                dttable.Columns.Add(new DataColumn("allocated_qty"));
                dttable.Columns.Add(new DataColumn("reserved_qty"));
                dttable.Columns.Add(new DataColumn("on_use_qty"));

                // Only Rows[0] is used; any further matching rows are ignored.
                DataRow dr = dttable.NewRow();
                dr["item_no"] = dtItemNo.Rows[0]["item_no"].ToString();
                dr["item_name"] = dtItemNo.Rows[0]["item_name"].ToString();
                dr["item_unit"] = dtItemNo.Rows[0]["item_unit"].ToString();

                // Each quantity is guarded so that a NULL leaves its cell unset instead of making
                // decimal.Parse throw.
                if (dtItemNo.Rows[0]["safety_qty"] != DBNull.Value)
                    dr["safety_qty"] = decimal.Parse(dtItemNo.Rows[0]["safety_qty"].ToString()).ToString("###,###,##0.###");

                if (dtItemNo.Rows[0]["oh_qty"] != DBNull.Value)
                    dr["oh_qty"] = decimal.Parse(dtItemNo.Rows[0]["oh_qty"].ToString()).ToString("###,###,##0.###");

                if (dtItemNo.Rows[0]["aux_qty"] != DBNull.Value)
                    dr["aux_qty"] = decimal.Parse(dtItemNo.Rows[0]["aux_qty"].ToString()).ToString("###,###,##0.###");

                if (dtItemNo.Rows[0]["on_order_qty"]!=DBNull.Value)
                    dr["on_order_qty"] = decimal.Parse(dtItemNo.Rows[0]["on_order_qty"].ToString()).ToString("###,###,##0.###");

                if (dtItemNo.Rows[0]["iqc_qty"]!=DBNull.Value)
                    dr["iqc_qty"] = decimal.Parse(dtItemNo.Rows[0]["iqc_qty"].ToString()).ToString("###,###,##0.###");

                if (dtItemNo.Rows[0]["allocated_qty"]!=DBNull.Value)
                    dr["allocated_qty"] = decimal.Parse(dtItemNo.Rows[0]["allocated_qty"].ToString()).ToString("###,###,##0.###");

                if (dtItemNo.Rows[0]["reserved_qty"] != DBNull.Value)
                    dr["reserved_qty"] = decimal.Parse(dtItemNo.Rows[0]["reserved_qty"].ToString()).ToString("###,###,##0.###");

                if (dtItemNo.Rows[0]["on_use_qty"]!=DBNull.Value)
                    dr["on_use_qty"] = decimal.Parse(dtItemNo.Rows[0]["on_use_qty"].ToString()).ToString("###,###,##0.###");

                dttable.Rows.Add(dr);
            }

            cont.Response.Write(JsonConvert.SerializeObject(dttable));//序列並回傳
        }

        //抓取料號資料
        private void Getitemno(string item_no, string StartRow, string EndRow)
        {
            // Fetches the items between StartRow and EndRow. StartRow must not be null because it
            // is trimmed below. When the query returns null or no rows, nothing is written and the
            // response body is empty.
            DataTable dt = M.Pur.BO.StockQuery.getitem_no(item_no, StartRow, EndRow);
            if (dt != null && dt.Rows.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                // The column-title divider is written only when StartRow is 1 or 0, so later pages
                // do not repeat it.
                if (StartRow.Trim() == "1" || StartRow.Trim() == "0")
                {
                    sb.Append("       <li data-role=\"list-divider\"> ");
                    sb.Append("         <table style='width:100%'><tr><td>");
                    sb.Append("              <table style='width:100%'><tr>");
                    sb.Append("                 <td style='width:30%'>料品代號</td> ");
                    sb.Append("                 <td style='width:60%'>料品名稱</td> ");
                    sb.Append("                 <td style='width:10%'>單位</td> ");
                    sb.Append("              </tr></table> ");
                    sb.Append("          </td></tr></table></li> ");
                }

                foreach (DataRow dr in dt.Rows)
                {
                    // item_no is first JavaScript-encoded, for the quoted string in the script,
                    // then attribute-encoded, because the script sits inside an HTML attribute.
                    // The browser decodes the attribute first, so this order yields valid script
                    // text. Clicking fills txtitem_no, fires its change event and clears the list.
                    sb.AppendFormat("<li onclick=\"$('#txtitem_no').val('{0}'); $('#txtitem_no').change();  $('#lstitem_no').empty();  $('#btnDataClear').hide(); $('#pullUp').hide();         ToolbarShow();\">", HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(dr["item_no"].ToString().Trim())));
                    sb.Append("<table style='width:100%'><tr><td>");
                    sb.Append("   <table style='width:100%'><tr>");
                    sb.AppendFormat("<td style='width:30%'>{0}</td>", HttpUtility.HtmlEncode(dr["item_no"].ToString().Trim()));
                    sb.AppendFormat("<td style='width:60%'>{0}</td>", HttpUtility.HtmlEncode(dr["item_name"].ToString().Trim()));
                    sb.AppendFormat("<td style='width:10%'>{0}</td>", HttpUtility.HtmlEncode(dr["item_unit"].ToString().Trim()));
                    sb.Append("   </tr></table> ");
                    sb.Append("</td></tr></table></li>");
                }

                cont.Response.ContentType = "text/plain";
                cont.Response.Write(sb.ToString());
            }
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler for each request, which is what lets
        /// cont hold per-request state.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 點位查询
        /// </summary>
        /// <param name="toStockroom">廠庫類型</param>
        private void QueryStockroom(string toStockroom)
        {
            // The stockroom list does not depend on toStockroom; that argument only names the page
            // element that receives the chosen code. Nothing is written when no stockrooms come
            // back, while the header divider is always written when some do.
            DataTable dt = dorteRo.M.Pur.BO.ReceivePurPO.GetStockroom();
            if (dt != null && dt.Rows.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("       <li data-role=\"list-divider\"> ");
                sb.Append("         <table style='width:100%'>");
                sb.Append("          <tr>");
                sb.Append("            <td style='width:50%'>廠庫代碼</td> ");
                sb.Append("            <td style='width:50%'>廠庫名稱</td> ");
                sb.Append("          </tr> ");
                sb.Append("         </table> ");
                sb.Append("       </li> ");

                foreach (DataRow dr in dt.Rows)
                {

                    // The target element id and the stockroom code both get JavaScript and then
                    // attribute encoding, because they end up inside a selector string and a
                    // string literal within the onclick attribute.
                    sb.AppendFormat("<li onclick=\"$('#{0}').val('{1}'); $('#lstitem_no').empty();     $('#btnDataClear').hide();  ToolbarShow();\">",
                            HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(toStockroom)),
                            HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(dr["stockroom"].ToString().Trim())))
                        .AppendFormat("     <table style='width:100%'><tr>")
                        .AppendFormat("       <td style='width:50%'>{0}</td> ", HttpUtility.HtmlEncode(dr["stockroom"].ToString().Trim()))
                        .AppendFormat("       <td style='width:50%'>{0}</td> ", HttpUtility.HtmlEncode(dr["stockroom_name"].ToString().Trim()))
                        .Append("       </tr></table></li>");
                }
                cont.Response.ContentType = "text/plain";
                cont.Response.Write(sb.ToString());
            }
        }
    }
}
