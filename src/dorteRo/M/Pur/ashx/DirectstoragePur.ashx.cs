/*
 * Backs a mobile purchase receipt screen: a logged-in POST names an operation in FunType, and
 * ProcessRequest routes it to a helper that writes the response through the stored context. GetRec
 * and its sorted overload load purchase lines through ReceivePurPO, and AddConfirm turns one line
 * sent by the client into a row. All three return a JSON object holding both the table markup
 * built by Table and the rows as JSON. Querylotnbr returns jQuery Mobile list items for picking a
 * lot number, and checklot_nbr answers True or False. SaveRec and UpdateRec hand the edited rows,
 * the vendor and the session account to DirectstoragePurPO.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.SessionState;
using dorteRo.BO;
using dorteRo.M.Pur.BO;
using Newtonsoft.Json;
using dorteRo.M.BO;

namespace dorteRo.M.Pur.ashx
{
    public class DirectstoragePur : IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// Holds the current request's context for the helpers; IsReusable is false, so no two
        /// requests share an instance.
        /// </summary>
        private HttpContext cont;

        public void ProcessRequest(HttpContext context)
        {
            try
            {
                if (context.Request.Form["FunType"] == null)
                {
                    // Response.End throws ThreadAbortException, which the first catch rethrows, so
                    // this early exit is not logged.
                    context.Response.End();
                }

                UserAuth.KeepSessionLife();

                if (context.Session["User"] == null)
                {
                    // A request without a logged-in user ends here with an empty body, before any
                    // helper runs.
                    context.Response.End();
                }

                cont = context;

                switch (context.Request.Form["FunType"])
                {
                    case "GetRec":
                        // GetRec and GetRecSort call different overloads; only GetRecSort passes
                        // the Sort field that orders the rows.
                        GetRec(context.Request.Form["PurIDs"], context.Request.Form["TableID"], context.Request.Form["CheckBoxFun"], context.Request.Form["ButtonFun"], context.Request.Form["EndIndex"]);
                        break;
                    case "GetRecSort":
                        GetRec(context.Request.Form["PurIDs"], context.Request.Form["TableID"], context.Request.Form["CheckBoxFun"], context.Request.Form["ButtonFun"], context.Request.Form["EndIndex"], context.Request.Form["Sort"]);
                        break;
                    case "SaveRec":
                        // SaveRec and UpdateRec take the edited rows as a JSON array; UpdateRec
                        // also names the existing order to change.
                        SaveRec(context.Request.Form["RecJson"], context.Request.Form["VendorID"], context.Request.Form["VendorName"]);
                        break;
                    case "AddConfirm":
                        AddConfirm(context.Request.Form["Item"], context.Request.Form["TableID"], context.Request.Form["CheckBoxFun"], context.Request.Form["ButtonFun"], context.Request.Form["EndIndex"]);
                        break;
                    case "Querylotnbr":
                        Querylotnbr(context.Request.Form["ItemNo"]);
                        break;
                    case "checklot_nbr":
                        checklot_nbr(context.Request.Form["lot_nbr"], context.Request.Form["ItemNo"]);
                        break;
                    case "UpdateRec":
                        UpdateRec(context.Request.Form["RecJson"], context.Request.Form["VendorID"], context.Request.Form["VendorName"], context.Request.Form["orderNo"]);
                        break;
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Table.log("DirectstoragePur.ashx", ex.Message);
                // Other exceptions, including a non-numeric EndIndex or malformed JSON, are logged
                // under the handler name and rethrown as HTTP 500 with their message.
                throw new HttpException(500, ex.Message);
            }

            // An unmatched FunType falls through to here and returns an empty body.
            context.Response.End();
        }

        private void UpdateRec(string recJson, string vendorid, string vendorName, string orderNo)
        {
            // recJson must be a JSON array of objects; each object becomes a row, and its property
            // names become the columns.
            DataTable dtJson = JsonConvert.DeserializeObject<DataTable>(recJson);

            cont.Response.ContentType = "text/plain";
            // The session account, set at login, is passed as the acting user, and whatever
            // DirectstoragePurPO.UpdateRec returns is serialized to JSON for the client.
            cont.Response.Write(JsonConvert.SerializeObject(DirectstoragePurPO.UpdateRec(dtJson, vendorid, vendorName, (string)cont.Session["Acunt"], orderNo)));
        }
        private void checklot_nbr(string lot_Nbr,  string ItemNo)
        {
            bool r = DirectstoragePurPO.checklot_nbr(lot_Nbr, ItemNo);

            cont.Response.ContentType = "text/plain";
            // Writes the literal text True or False rather than a JSON value.
            if (r == true)
            {
                cont.Response.Write("True");

            }
            else {
                cont.Response.Write("False");
            }
        }

        private void Querylotnbr(string itemNo) {
            // Both values are overwritten for each row by TryParse, which sets them to
            // DateTime.MinValue when the text cannot be read, so a blank date shows as 0001-01-01.
            DateTime io_Date = System.DateTime.Now;
            DateTime expire_date = System.DateTime.Now;

            DataTable dt = DirectstoragePurPO.Getlot_nbr(itemNo);
            // No rows means an empty body, as in the other list output.
            if (dt != null && dt.Rows.Count > 0)
            {
                StringBuilder sb = new StringBuilder();

                sb.Append("       <li data-role=\"list-divider\"> ");
                sb.Append("         <table style='width:100%'>");
                sb.Append("          <tr>");
                sb.Append("            <td style='width:10%'>批號</td> ");
                sb.Append("            <td style='width:20%'>批號規格_1</td> ");
                sb.Append("            <td style='width:20%'>批號規格_2</td> ");
                sb.Append("            <td style='width:20%'>批號規格_3</td> ");
                sb.Append("            <td style='width:15%'>入庫日</td> ");
                sb.Append("            <td style='width:15%'>到期日</td> ");
                sb.Append("          </tr> ");
                sb.Append("         </table> ");
                sb.Append("       </li> ");

                foreach (DataRow dr in dt.Rows)
                {
                    DateTime.TryParse(dr["io_date"].ToString().Trim(), out io_Date);
                    DateTime.TryParse(dr["expire_date"].ToString().Trim(), out expire_date);
                    // The onclick attribute is single-quoted and the script inside it uses double
                    // quotes; ScriptAttr escapes the lot number for both layers, and a tap fills
                    // the txtlot_nbr input and goes back.
                    sb.Append("<li>")
                      .Append("<a onclick='").AppendFormat("$(\"#{0}\").val(\"{1}\");", "txtlot_nbr", ScriptAttr(dr["lot_nbr"].ToString().Trim())).Append("' data-rel='back' href='#'>")
                      .AppendFormat("     <table style='width:100%'><tr>")
                      .AppendFormat("       <td style='width:10%'>{0}</td> ", HttpUtility.HtmlEncode(dr["lot_nbr"].ToString().Trim()))
                      .AppendFormat("       <td style='width:20%'>{0}</td> ", HttpUtility.HtmlEncode(dr["lot_spk_1"].ToString().Trim()))
                      .AppendFormat("       <td style='width:20%'>{0}</td> ", HttpUtility.HtmlEncode(dr["lot_spk_2"].ToString().Trim()))
                      .AppendFormat("       <td style='width:20%'>{0}</td> ", HttpUtility.HtmlEncode(dr["lot_spk_3"].ToString().Trim()))
                      .AppendFormat("       <td style='width:15%'>{0}</td> ", io_Date.ToString("yyyy-MM-dd"))
                      .AppendFormat("       <td style='width:15%'>{0}</td> ", expire_date.ToString("yyyy-MM-dd"))
                      .Append("       </tr></table></a></li>");
                }
                cont.Response.ContentType = "text/plain";
                cont.Response.Write(sb.ToString());
            }
        }

        private static string ScriptAttr(string value)
        {
            // JavaScript-string encoding runs first and HTML-attribute encoding second, matching
            // the order in which the browser decodes the onclick value; null becomes an empty
            // string.
            return HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(value ?? ""));
        }

        /// <summary>
        /// Loads the purchase lines for the given id. mapCol and mapTableCol each list header text,
        /// source column and width for the two column groups handed to Table, and keys names the
        /// columns that identify a row.
        /// </summary>
        private void GetRec(string id, string tableId, string checkboxFun, string buttonFun, string endIndex)
        {

            DataTable dt = ReceivePurPO.GetRec(id);
            if (dt != null && dt.Rows.Count > 0)
            {
                string[,] mapCol = {{"採購單號", "pur_nbr", "20%" }, { "料品代號", "item_no", "20%" }
                    , { "料品名稱", "item_name", "35%"}, { "廠庫", "stockroom", "10%"}, { "驗收量", "rec_qty", "15%"}};

                string[,] mapTableCol = {{"批號", "lot_nbr", "20%"}, { "序號", "pur_seq", "10%" }, { "單位", "pur_unit", "10%" }, { "料品規格", "item_spk", "35%" }
                    , { "儲位", "loc_no", "10%"}, { "採購量", "pur_qty", "15%"}};

                string[] keys = { "pur_nbr", "pur_seq" };
                // Each pairs a header text with a client function name taken from the request;
                // Table receives them for the checkbox column and the button column.
                string[] checkBoxData = { "&nbsp;&nbsp;", checkboxFun };
                string[] operate = { "更改", buttonFun };

                Data data = new Data();

                // EndIndex is the last row number the client already has. The next number is end +
                // 1, left-padded with zeros to EndIndex's length: 005 gives 006 and 09 gives 10,
                // while 99 gives 100 because padding never shortens.
                int end = int.Parse(endIndex);

                // An end of 0 selects Table.CreateTable; any other value selects Table.CreateRows
                // with the same arguments.
                if (end == 0)
                    data.html = Table.CreateTable(dt, mapCol, mapTableCol, keys, tableId, (end + 1).ToString().PadLeft(endIndex.Length, '0'), checkBoxData, operate);
                else
                    data.html = Table.CreateRows(dt, mapCol, mapTableCol, keys, tableId, (end + 1).ToString().PadLeft(endIndex.Length, '0'), checkBoxData, operate);

                // The response carries both the markup and the rows behind it, so the client also
                // gets the data of the rendered rows.
                data.json = JsonConvert.SerializeObject(dt);

                cont.Response.ContentType = "text/plain";
                cont.Response.Write(JsonConvert.SerializeObject(data));
            }
        }

        /// <summary>
        /// Gives the same output as the other GetRec, but the rows come back in the order given by
        /// the Sort JSON, and pur_seq moves to the first column group while item_no moves to the
        /// second.
        /// </summary>
        private void GetRec(string id, string tableId, string checkboxFun, string buttonFun, string endIndex, string sort)
        {
            StringBuilder sortStr = new StringBuilder();

            // The literal text null or an empty string means no ordering, and an empty expression
            // is passed on.
            if (sort != "null" && sort != "")
            {
                // Sort is a JSON array of objects with a Key property, and each key is matched
                // against pur_nbr and pur_seq joined together.
                DataTable dt = JsonConvert.DeserializeObject<DataTable>(sort);

                sortStr.Append(" CASE pur_nbr + pur_seq ");

                int sortIndex = 0;
                foreach (DataRow dr in dt.Rows)
                {
                    // Each key becomes a WHEN branch ranked by its position, with single quotes
                    // doubled so that the key stays one SQL string literal; keys A1001 and A1002
                    // give CASE pur_nbr + pur_seq WHEN 'A1001' THEN 0 WHEN 'A1002' THEN 1 ELSE 999
                    // END.
                    sortStr.AppendFormat(" WHEN '{0}' THEN {1}", dr["Key"].ToString().Replace("'", "''"), sortIndex);
                    sortIndex++;
                }

                // Rows not named in Sort get rank 999, which places them after every listed row as
                // long as at most 999 keys are sent.
                sortStr.Append(" ELSE 999 END ");
            }

            DataTable dtSource = ReceivePurPO.GetRec(id, sortStr.ToString());

            if (dtSource != null && dtSource.Rows.Count > 0)
            {
                string[,] mapCol = {{"採購單號", "pur_nbr", "20%" }, { "序號", "pur_seq", "20%" },{ "料品名稱", "item_name", "35%"}, { "廠庫", "stockroom", "10%"}, { "驗收量", "rec_qty", "15%"}};

                string[,] mapTableCol = {{"料品代號", "item_no", "20%" }, { "單位", "pur_unit", "5%" }
                    ,{"批號", "lot_nbr", "15%"},{ "料品規格", "item_spk", "35%" }, { "儲位", "loc_no", "10%"}, { "採購量", "pur_qty", "15%"}};

                string[] keys = { "pur_nbr", "pur_seq" };
                string[] checkBoxData = { "&nbsp;&nbsp;", checkboxFun };
                string[] operate = { "更改", buttonFun };

                Data data = new Data();

                int end = int.Parse(endIndex);

                if (end == 0)
                    data.html = Table.CreateTable(dtSource, mapCol, mapTableCol, keys, tableId, (end + 1).ToString().PadLeft(endIndex.Length, '0'), checkBoxData, operate);
                else
                    data.html = Table.CreateRows(dtSource, mapCol, mapTableCol, keys, tableId, (end + 1).ToString().PadLeft(endIndex.Length, '0'), checkBoxData, operate);

                data.json = JsonConvert.SerializeObject(dtSource);

                cont.Response.ContentType = "text/plain";
                cont.Response.Write(JsonConvert.SerializeObject(data));
            }
        }

        private void AddConfirm(string item, string tableId, string checkboxFun, string buttonFun, string endIndex)
        {
            // item is a single JSON object; wrapping it in brackets makes a one-element array, so
            // the converter yields a one-row DataTable, e.g. {"pur_nbr":"A1"} becomes
            // [{"pur_nbr":"A1"}].
            DataTable dtJson = JsonConvert.DeserializeObject<DataTable>(string.Format("[{0}]", item));

            string[,] mapCol = {{"採購單號", "pur_nbr", "20%" }, { "料品代號", "item_no", "20%" }
                    , { "料品名稱", "item_name", "35%"}, { "廠庫", "stockroom", "10%"}, { "驗收量", "rec_qty", "15%"}};

            string[,] mapTableCol = {{"批號", "lot_nbr", "20%"},{"序號", "pur_seq", "10%" }, { "單位", "pur_unit", "10%" }, { "料品規格", "item_spk", "35%" }
                    , { "儲位", "loc_no", "10%"}, { "採購量", "pur_qty", "15%"}};

            string[] keys = { "pur_nbr", "pur_seq" };
            string[] checkBoxData = { "&nbsp;&nbsp;", checkboxFun };
            string[] operate = { "更改", buttonFun };

            Data data = new Data();

            // Row numbering and the choice between CreateTable and CreateRows follow the same rule
            // as in GetRec.
            int end = int.Parse(endIndex);

            if (end == 0)
                data.html = Table.CreateTable(dtJson, mapCol, mapTableCol, keys, tableId, (end + 1).ToString().PadLeft(endIndex.Length, '0'), checkBoxData, operate);
            else
                data.html = Table.CreateRows(dtJson, mapCol, mapTableCol, keys, tableId, (end + 1).ToString().PadLeft(endIndex.Length, '0'), checkBoxData, operate);

            data.json = JsonConvert.SerializeObject(dtJson);

            cont.Response.ContentType = "text/plain";
            cont.Response.Write(JsonConvert.SerializeObject(data));
        }

        private void SaveRec(string recJson, string vendorId, string vendorName)
        {
            DataTable dtJson = JsonConvert.DeserializeObject<DataTable>(recJson);
            // Whatever message DirectstoragePurPO.SaveRec returns is written as plain text; the
            // session account is passed as the acting user.
            string msg = DirectstoragePurPO.SaveRec(dtJson, vendorId, vendorName, (string)cont.Session["Acunt"]);

            cont.Response.ContentType = "text/plain";
            cont.Response.Write(msg);
        }

        public bool IsReusable
        {
            get { return false; }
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

        /// <summary>
        /// Response shape for GetRec and AddConfirm: html holds the markup from Table, and json
        /// holds the serialized rows.
        /// </summary>
        private class Data
        {
            public string json;
            public string html;
        }
    }
}
