/*
 * Serves the AJAX calls of a page for returning purchase-receipt lines to a vendor, choosing one
 * action per POST from the FunType form field. Each action reads its other form fields, calls
 * ReturnReceivePurPO to query or write receipt data, and writes its answer to the response in one
 * of three forms: jQuery Mobile list markup, row-table HTML built by Table, or JSON.
 * ProcessRequest stores the context in the cont field before dispatching, and every action method
 * writes through that field, so they can only run after that assignment. A request without FunType
 * or without a logged-in session user ends with an empty body.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Text;
using System.Data;
using System.Web.SessionState;
using dorteRo.M.BO;
using dorteRo.M.Pur.BO;
using Newtonsoft.Json;
using System.Transactions;


namespace dorteRo.M.Pur.ashx
{
    /// <summary>
    /// Handles one request per instance (IsReusable is false) and requires session state, because
    /// it reads the "User" and "Acunt" session entries.
    /// </summary>
    public class ReturnReceiverPur : IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// Per-request context, set in ProcessRequest before dispatch; the action methods use it
        /// instead of taking the context as a parameter.
        /// </summary>
        private HttpContext cont;
        /// <summary>
        /// Reply shape used by AddConfirm and GetRec: the rendered rows in html and the same rows
        /// as a JSON array in json, serialized together as one object.
        /// </summary>
        private class Data
        {
            public string json;
            public string html;
        }
        private class Stockroom
        {
            public bool isExist;
            public bool enableLocNo;
        }
        private class Unit
        {
            public string msg;
            public decimal recQty;
        }
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                // Response.End raises ThreadAbortException, which the catch below rethrows, so
                // nothing after this point runs when FunType is missing.
                if (context.Request.Form["FunType"] == null)
                {
                    context.Response.End();
                }
                dorteRo.BO.UserAuth.KeepSessionLife();
                // Without a session user the request ends here with an empty body, before any data
                // is read.
                if (context.Session["User"] == null)
                {
                    context.Response.End();
                }
                // Must be assigned before the switch, because every action method writes its
                // output through this field.
                cont = context;
                // A FunType matching no case runs nothing and falls through to Response.End,
                // giving an empty 200 response.
                switch (context.Request.Form["FunType"])
                {
                    case "Queryrec_nbr":
                        Queryrec_nbr(context.Request.Form["VendorID"], context.Request.Form["KeyList"]);
                        break;
                    case "Queryrec_seq":
                        Queryrec_seq(context.Request.Form["VendorID"], context.Request.Form["rec_nbr"], context.Request.Form["KeyList"]);
                        break;
                    case "GetOneRec":
                        GetOneRec(context.Request.Form["VendorID"], context.Request.Form["rec_nbr"], context.Request.Form["rec_seq"]);
                        break;
                    case "IsExistrec_nbr":
                        IsExistrec_nbr(context.Request.Form["vendor_id"], context.Request.Form["rec_nbr"]);
                        break;
                    case "AddConfirm":
                        AddConfirm(context.Request.Form["Item"], context.Request.Form["TableID"], context.Request.Form["CheckBoxFun"], context.Request.Form["ButtonFun"], context.Request.Form["EndIndex"]);
                        break;
                    case "GetRec":
                        GetRec(context.Request.Form["PurIDs"], context.Request.Form["TableID"], context.Request.Form["CheckBoxFun"], context.Request.Form["ButtonFun"], context.Request.Form["EndIndex"], context.Request.Form["Sort"]);
                        break;
                    case "SaveRec":
                        SaveRec(context.Request.Form["RecJson"], context.Request.Form["VendorID"], context.Request.Form["VendorName"]);
                        break;
                    case "QueryPur":
                        QueryPur(context.Request.Form["VendorID"], context.Request.Form["TableID"], context.Request.Form["KeyList"], context.Request.Form["checkAll"], context.Request.Form["checkeach"], context.Request.Form["pur_nbr"], context.Request.Form["item_no"]);
                        break;
                    case "UpdateRec":
                        UpdateRec(context.Request.Form["RecJson"], context.Request.Form["VendorID"], context.Request.Form["VendorName"], context.Request.Form["orderNo"]);
                        break;
                    case "checkreturn_qty":
                        checkreturn_qty(context.Request.Form["VendorID"], context.Request.Form["rec_nbr"], context.Request.Form["rec_seq"]);
                        break;
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure, such as bad JSON or an unparsable EndIndex, is logged under
                // this handler's name and returned as HTTP 500 carrying the exception message.
                Table.log("ReturnReceiverPur.ashx", ex.Message);
                throw new HttpException(500, ex.Message);
            }
            context.Response.End();
        }
        /// <summary>
        /// Turns the posted JSON array into a DataTable and passes it to
        /// ReturnReceivePurPO.UpdateRec with the logged-in account from Session["Acunt"]; whatever
        /// that call returns is sent back as JSON.
        /// </summary>
        private void UpdateRec(string recJson, string vendorid, string vendorName, string orderNo)
        {
            DataTable dt = JsonConvert.DeserializeObject<DataTable>(recJson);
            cont.Response.ContentType = "text/plain";
            cont.Response.Write(JsonConvert.SerializeObject(ReturnReceivePurPO.UpdateRec(dt, vendorid, vendorName, (string)cont.Session["Acunt"], orderNo)));
        }
        /// <summary>
        /// Renders the receipt lines found for a vendor as a jQuery Mobile listview: one divider
        /// item holding the column headers, then one tappable item per row. Tapping an item fills
        /// #txtrec_nbr and #txtrec_seq, fires change on #txtrec_seq so the page can load that line,
        /// and data-rel='back' closes the picker. A null or empty result writes nothing, so the
        /// client gets an empty body.
        /// </summary>
        private void Queryrec_nbr(string vendorID, string keyList)
        {

            DataTable getTable = ReturnReceivePurPO.GetPur(vendorID, keyList);
            if (getTable != null)
            {
                if (getTable.Rows.Count > 0)
                {
                    StringBuilder html = new StringBuilder();
                    html.Append("       <li data-role=\"list-divider\"> ");
                    html.Append("       <table cellspacing='0' cellpadding='2' style='width:100%;'><tr><td>");
                    html.Append("          <table cellspacing='0' cellpadding='2' style='width:90%;'><tr>");
                    html.Append("             <td style='width:60%;'>收料單號</td> ");
                    html.Append("             <td style='width:30%;'>序號</td> ");
                    html.Append("             <td style='width:10%;'>R/S</td> ");
                    html.Append("          </tr><tr>");
                    html.Append("             <td style='width:60%;'>料品代號</td> ");
                    html.Append("             <td style='width:30%;'>數量</td> ");
                    html.Append("             <td style='width:10%;'>單位</td> ");
                    html.Append("          </tr></table> ");
                    html.Append("        </td></tr><tr><td>");
                    html.Append("          <table cellspacing='0' cellpadding='2' style='width:100%;'><tr>");
                    html.Append("            <td style='width:100%;'>料品品稱</td> ");
                    html.Append("          </tr></table> ");
                    html.Append("        </td></tr><tr><td>");
                    html.Append("          <table cellspacing='0' cellpadding='2' style='width:100%;'><tr>");
                    html.Append("            <td style='width:100%;'>料品規格</td> ");
                    html.Append("          </tr></table> ");
                    html.Append("       </td></tr></table></li> ");
                    foreach (DataRow dr in getTable.Rows)
                    {
                        // Values placed in the onclick script go through JsAttr, because they sit
                        // inside a JavaScript string that is itself inside a single-quoted HTML
                        // attribute.
                        html.AppendFormat("  <li><a style='width:100%; white-space:normal;' onclick='$(\"#txtrec_nbr\").val(\"{0}\");", JsAttr(dr["rec_nbr"]));
                        html.AppendFormat(" $(\"#txtrec_seq\").val(\"{0}\");    ", JsAttr(dr["rec_seq"]));
                        html.Append("       $(\"#txtrec_seq\").change();      ");
                        html.Append("' data-rel='back' href='#'>");
                        html.Append("         <table style='width:100%;'  cellpadding='0'><tr><td>");
                        html.Append("          <table cellspacing='0' style='width:90%;'><tr>");
                        // Visible cell text only needs HTML encoding, so HtmlText is used here
                        // instead of JsAttr.
                        html.AppendFormat("       <td style='width:60%;'>{0}</td> ", HtmlText(dr["rec_nbr"]));
                        html.AppendFormat("       <td style='width:30%;'>{0}</td> ", HtmlText(dr["rec_seq"]));
                        html.AppendFormat("       <td style='width:10%;'>{0}</td> ", HtmlText(dr["rs_type"]));
                        html.Append("          </tr><tr>");
                        html.AppendFormat("       <td style='width:60%;'>{0}</td> ", HtmlText(dr["item_no"]));
                        html.AppendFormat("       <td style='width:30%;'>{0}</td> ", HtmlText(dr["rec_qty"]));
                        html.AppendFormat("       <td style='width:10%;'>{0}</td> ", HtmlText(dr["rec_unit"]));
                        html.Append("           </tr></table> ");
                        html.Append("          </td></tr><tr><td>");
                        html.Append("          <table cellspacing='0'  style='width:90%;'><tr>");
                        html.AppendFormat("       <td style='width:100%;'>{0}</td> ", HtmlText(dr["item_name"]));
                        html.Append("           </tr></table> ");
                        html.Append("          </td></tr><tr><td>");
                        html.Append("          <table cellspacing='0'  style='width:90%;'><tr>");
                        html.AppendFormat("       <td style='width:100%;'>{0}</td> ", HtmlText(dr["item_spk"]));
                        html.Append("           </tr></table> ");
                        html.Append("          </td></tr></table></a></li>");

                    }
                    cont.Response.ContentType = "text/plain";
                    cont.Response.Write(html.ToString());
                }
            }
        }
        /// <summary>
        /// Lists the sequence lines of one receipt number as listview items. Tapping an item copies
        /// that line's item, stockroom, location, unit, quantity and purchase-order fields into the
        /// page's inputs. As in Queryrec_nbr, nothing is written when there are no rows.
        /// </summary>
        private void Queryrec_seq(string vendorID, string rec_nbr, string keyList)
        {

            DataTable getTable = ReturnReceivePurPO.GetPurseq(vendorID, rec_nbr, keyList);

            if (getTable != null)
            {
                if (getTable.Rows.Count > 0)
                {
                    StringBuilder html = new StringBuilder();
                    html.Append("       <li data-role=\"list-divider\"> ");
                    html.Append("         <table style='width:100%'>");
                    html.Append("          <tr>");
                    html.Append("            <td style='width:30%'>序號</td> ");
                    html.Append("            <td style='width:10%'>R/S</td> ");
                    html.Append("            <td style='width:30%'>料品代號</td> ");
                    html.Append("            <td style='width:10%'>單位</td> ");
                    html.Append("            <td style='width:20%'>數量</td> ");
                    html.Append("          </tr> ");
                    html.Append("         </table> ");
                    html.Append("       </li> ");
                    foreach (DataRow dr in getTable.Rows)
                    {
                        html.Append("       <li> ");
                        html.AppendFormat("  <a onclick='$(\"#txtrec_seq\").val(\"{0}\"); ", JsAttr(dr["rec_seq"]));
                        html.AppendFormat(" $(\"#txtrec_seq\").val(\"{0}\"); ", JsAttr(dr["rec_seq"]));
                        html.AppendFormat(" $(\"#txtItemNo\").val(\"{0}\"); ", JsAttr(dr["item_no"]));
                        html.AppendFormat(" $(\"#txtItemName\").val(\"{0}\"); ", JsAttr(dr["item_name"]));
                        html.AppendFormat(" $(\"#txtItemSpk\").val(\"{0}\"); ", JsAttr(dr["item_spk"]));
                        html.AppendFormat(" $(\"#txtStockroom\").val(\"{0}\"); ", JsAttr(dr["stockroom"]));
                        html.AppendFormat(" $(\"#txtLocNo\").val(\"{0}\"); ", JsAttr(dr["loc_no"]));
                        html.AppendFormat(" $(\"#txtrec_unit\").val(\"{0}\"); ", JsAttr(dr["rec_unit"]));
                        html.AppendFormat(" $(\"#txtreturn_qty\").val(\"{0}\"); ", JsAttr(dr["return_qty"]));
                        html.AppendFormat(" $(\"#txtcheck_qty\").val(\"{0}\"); ", JsAttr(dr["check_qty"]));
                        html.AppendFormat(" $(\"#txtPurNbr\").val(\"{0}\"); ", JsAttr(dr["pur_nbr"]));
                        html.AppendFormat(" $(\"#txtPurSeq\").val(\"{0}\"); ", JsAttr(dr["pur_seq"]));
                        // Fired only after all the inputs above are filled, so a change handler on
                        // the stockroom field sees the complete line.
                        html.Append("       $(\"#txtStockroom\").change(); ");
                        html.Append("' data-rel='back' href='#'>");
                        html.Append("         <table style='width:100%'>");
                        html.Append("          <tr>");
                        html.AppendFormat("       <td style='width:30%'>{0}</td> ", HtmlText(dr["rec_seq"]));
                        html.AppendFormat("       <td style='width:10%'>{0}</td> ", HtmlText(dr["rs_type"]));
                        html.AppendFormat("       <td style='width:30%'>{0}</td> ", HtmlText(dr["item_no"]));
                        html.AppendFormat("       <td style='width:10%'>{0}</td> ", HtmlText(dr["rec_unit"]));
                        html.AppendFormat("       <td style='width:20%'>{0}</td> ", HtmlText(dr["rec_qty"]));
                        html.Append("          </tr> ");
                        html.Append("         </table> ");
                        html.Append("        </a> ");
                        html.Append("       </li> ");
                    }
                    cont.Response.ContentType = "text/plain";
                    cont.Response.Write(html.ToString());
                }
            }
        }
        /// <summary>
        /// Trims and HTML-encodes a cell value for use as element text; a DBNull cell gives an
        /// empty string through ToString.
        /// </summary>
        private static string HtmlText(object value)
        {
            return HttpUtility.HtmlEncode(value.ToString().Trim());
        }
        /// <summary>
        /// The order of encoding matters: JavaScriptStringEncode first escapes quotes and
        /// backslashes for the JS string literal, then HtmlEncode protects that result inside the
        /// HTML attribute. The browser undoes the layers in reverse. For example, O'Brien becomes
        /// O\'Brien, then O\&amp;#39;Brien; attribute decoding gives back O\'Brien, and the script
        /// reads O'Brien.
        /// </summary>
        private static string JsAttr(object value)
        {
            return HttpUtility.HtmlEncode(HttpUtility.JavaScriptStringEncode(value.ToString().Trim()));
        }
        /// <summary>
        /// Sends the matching receipt line as JSON; Newtonsoft serializes a DataTable as an array
        /// of row objects keyed by column name.
        /// </summary>
        private void GetOneRec(string vendorId, string rec_nbr, string rec_seq)
        {
            DataTable recInfo = ReturnReceivePurPO.GetRec(vendorId, rec_nbr, rec_seq);
            cont.Response.ContentType = "text/plain";
            cont.Response.Write(JsonConvert.SerializeObject(recInfo));
        }
        /// <summary>
        /// Writes the result of the existence check as plain text for the client to interpret.
        /// </summary>
        private void IsExistrec_nbr(string vendor_id,string rec_nbr)
        {
            cont.Response.ContentType = "text/plain";
            cont.Response.Write(ReturnReceivePurPO.IsExistrec_nbr(vendor_id, rec_nbr));
        }

        /// <summary>
        /// Renders one record the client has just added, using the same layout GetRec uses for rows
        /// loaded from the database. The item is a single JSON object, so wrapping it in brackets
        /// turns it into a one-element array that deserializes to a one-row DataTable.
        /// </summary>
        private void AddConfirm(string item, string tableId, string checkboxFun, string buttonFun, string endIndex)
        {
            DataTable resTable = JsonConvert.DeserializeObject<DataTable>(string.Format("[{0}]", item));

            // Each entry is header text, source column and width. The two arrays are aligned by
            // index with equal widths, so each field in the first array shares a column slot with
            // its partner in the second.
            string[,] columnNames = { { "收料單號", "rec_nbr", "20%" }, { "序號", "rec_seq", "15%" }, { "料品名稱", "item_name", "40%" }, { "廠庫", "stockroom", "10%" }, { "驗退量", "return_qty", "15%" } };
            string[,] columnNames1 = { { "料品代號", "item_no", "20%" }, { "單位", "rec_unit", "15%" }, { "料品規格", "item_spk", "40%" }, { "儲位", "loc_no", "10%" }, { "待檢量", "check_qty", "15%" } };
            // These two columns together identify a receipt line and are passed to Table as the
            // row keys.
            string[] keyNames = { "rec_nbr", "rec_seq" };
            string[] checkBoxData = { "&nbsp;&nbsp;", checkboxFun };
            string[] buttonData = { "修改", buttonFun };
            Data data = new Data();
            // EndIndex is the number of the last rendered row. When it is 0 a whole new table is
            // built; otherwise only rows to append are built. The next number is padded to the
            // width of the text received, so "004" yields "005", and "099" yields "100". A
            // non-numeric EndIndex throws here and ends up as a 500.
            int eIndex = int.Parse(endIndex);
            data.html = (eIndex == 0) ? Table.CreateTable(resTable, columnNames, columnNames1, keyNames, tableId, (eIndex + 1).ToString().PadLeft(endIndex.Length, '0'), checkBoxData, buttonData) :
                Table.CreateRows(resTable, columnNames, columnNames1, keyNames, tableId, (eIndex + 1).ToString().PadLeft(endIndex.Length, '0'), checkBoxData, buttonData);
            data.json = JsonConvert.SerializeObject(resTable);
            cont.Response.ContentType = "text/plain";
            cont.Response.Write(JsonConvert.SerializeObject(data));

        }
        /// <summary>
        /// Returns the same JSON as GetOneRec, for the client's return-quantity check.
        /// </summary>
        private void checkreturn_qty(string vendorId, string rec_nbr, string rec_seq)
        {

            cont.Response.ContentType = "text/plain";
            cont.Response.Write(JsonConvert.SerializeObject(ReturnReceivePurPO.GetRec(vendorId, rec_nbr, rec_seq)));

        }
        /// <summary>
        /// Loads the receipt lines for the posted purchase IDs and renders them like AddConfirm,
        /// optionally in a client-chosen order.
        /// </summary>
        private void GetRec(string id, string tableId, string checkboxFun, string buttonFun, string endIndex, string sort)
        {
            StringBuilder orderbystr = new StringBuilder();
            // Sort arrives as a JSON array of objects with a Key field, or as the text "null" or
            // an empty string when there is no order.
            if (sort != "null" && sort != "")
            {
                DataTable ordertable = JsonConvert.DeserializeObject<DataTable>(sort);
                // Builds a SQL CASE that ranks each line by its concatenated rec_nbr + rec_seq.
                // For keys "A1" and "B2" the result is CASE ... WHEN 'A1' THEN 0 WHEN 'B2' THEN 1
                // ELSE 999 END, so listed lines come first in list order and all others after
                // them.
                orderbystr.Append(" CASE pur_receive_detail.rec_nbr + pur_receive_detail.rec_seq ");
                int i = 0;
                foreach (DataRow dr in ordertable.Rows)
                {
                    // Single quotes in a key are doubled so the key stays inside its SQL string
                    // literal.
                    orderbystr.AppendFormat(" WHEN '{0}' THEN {1}", dr["Key"].ToString().Replace("'", "''"), i);
                    i++;
                }
                orderbystr.Append(" ELSE 999 END ");
            }

            DataTable recTable = ReturnReceivePurPO.GetRec(id, orderbystr.ToString());
            
            // When no lines are found nothing is written, so the client receives an empty body
            // instead of the JSON object.
            if (recTable != null && recTable.Rows.Count > 0)
            {
                string[,] columnNames = { { "收料單號", "rec_nbr", "20%" }, { "序號", "rec_seq", "15%" }, { "料品名稱", "item_name", "40%" }, { "廠庫", "stockroom", "10%" }, { "驗退量", "return_qty", "15%" } };
                string[,] columnNames1 = { { "料品代號", "item_no", "20%" }, { "單位", "rec_unit", "15%" }, { "料品規格", "item_spk", "40%" }, { "儲位", "loc_no", "10%" }, { "待檢量", "check_qty", "15%" } };
                string[] keyNames = { "rec_nbr", "rec_seq" };
                string[] checkBoxData = { "&nbsp;&nbsp;", checkboxFun };
                string[] buttonData = { "修改", buttonFun };
                Data data = new Data();
                int eIndex = int.Parse(endIndex);
                data.html = (eIndex == 0) ? Table.CreateTable(recTable, columnNames, columnNames1, keyNames, tableId, (eIndex + 1).ToString().PadLeft(endIndex.Length, '0'), checkBoxData, buttonData) :
                    Table.CreateRows(recTable, columnNames, columnNames1, keyNames, tableId, (eIndex + 1).ToString().PadLeft(endIndex.Length, '0'), checkBoxData, buttonData);
                data.json = JsonConvert.SerializeObject(recTable);
                cont.Response.ContentType = "text/plain";
                cont.Response.Write(JsonConvert.SerializeObject(data));
            }

        }
        /// <summary>
        /// Deserializes the edited lines and saves them for the vendor under the session account,
        /// then writes back the returned message as plain text.
        /// </summary>
        private void SaveRec(string recJson, string vendorId, string vendorName)
        {
            DataTable dt = JsonConvert.DeserializeObject<DataTable>(recJson);
            string msg = ReturnReceivePurPO.SaveRec(dt, vendorId, vendorName, (string)cont.Session["Acunt"]);
            cont.Response.ContentType = "text/plain";
            cont.Response.Write(msg);

        }
        /// <summary>
        /// Renders the searchable receipt lines for a vendor, filtered by the optional purchase
        /// number and item number, as one full table. Each row gets a checkbox that calls the
        /// checkeach handler, and a 全選 header checkbox calls the checkAll handler. No start index
        /// is passed because the table is always built fresh.
        /// </summary>
        private void QueryPur(string vendorID, string tableId, string keyList, string checkall, string checkone, string pur_nbr, string item_no)
        {

            DataTable getTable = ReturnReceivePurPO.GetPur(vendorID, keyList, pur_nbr, item_no);
            List<String[,]> colname = new List<String[,]>();
            if (getTable != null)
            {
                if (getTable.Rows.Count > 0)
                {
                    colname.Add(new string[,] { { "收料單號", "rec_nbr", "20%" }, { "序號", "rec_seq", "15%" }, { "料品名稱", "item_name", "40%" }, { "廠庫", "stockroom", "10%" }, { "驗退量", "return_qty", "15%" } });
                    colname.Add(new string[,] { { "料品代號", "item_no", "20%" }, { "單位", "rec_unit", "15%" }, { "料品規格", "item_spk", "40%" }, { "儲位", "loc_no", "10%" }, { "待檢量", "check_qty", "15%" } });
                    string[] keyNames = { "rec_nbr", "rec_seq" };
                    string[] checkBoxData = { "&nbsp;&nbsp;", checkone };
                    string[] checkBoxName = { "全選", checkall };
                    cont.Response.ContentType = "text/plain";
                    cont.Response.Write(Table.CreateTable(getTable, colname, keyNames, tableId, "", checkBoxData, checkBoxName, null, false));
                }
            }
        }        
        /// <summary>
        /// False so ASP.NET creates a new instance for each request, which keeps the cont field
        /// from being shared between concurrent requests.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
