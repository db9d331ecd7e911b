/*
 * Serves a single page that issues materials against process orders, returns JIT receipt lines and
 * saves the resulting documents. Every request is a form post whose FunType field picks one
 * private method. That method queries ProcessPicking_InvPO or another PO class, fills a Data
 * envelope with result, msg and some of json/json2/json3/html/html2, and writes it back as
 * serialized JSON with content type text/plain. Lookup methods turn DataTables into HTML fragments
 * with onclick handlers that the client inserts and clicks to call back. Others send the tables
 * themselves as JSON. The current HttpContext is kept in the field cont, set by ProcessRequest
 * before any helper runs.
 */
using dorteRo.M.Pur.BO;
using Newtonsoft.Json;
using LanveNo.M.Pur.BO;
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.SessionState;
namespace LanveNo.M.Pur.ashx
{
    /// <summary>
    /// Needs session state because the request is rejected when Session["User"] is empty, and the
    /// save paths read the account from Session["Acunt"].
    /// </summary>
    public class ProcessPicking_Inv : IHttpHandler, IRequiresSessionState
    {
        #region 客戶端資料格式-類別結構
        /// <summary>
        /// The one response shape for every FunType. Which optional members are filled depends on
        /// the method, so the client must know the method it called to read the reply correctly.
        /// </summary>
        public class Data
        {
            /// <summary>
            /// True when the requested check or lookup succeeded. Whenever it is false, msg holds
            /// the text to show. msg may also be non-null when result is true, as in GetWebOrder.
            /// </summary>
            public bool result;
            /// <summary>
            /// json, json2 and json3 are not always serialized tables. checkinputData puts a
            /// trimmed element id in json and a stockroom name in json2. GetJITRec puts the capped
            /// quantity as plain text in json2. getoh_Qty passes back whatever string the PO layer
            /// returns.
            /// </summary>
            public string json;
            public string json2;
            public string json3;
            /// <summary>
            /// checkinputData also reuses html for a stockroom's loc_ctl value, not for markup.
            /// </summary>
            public string html;
            public string html2;
            public string msg;
        }
        #endregion
        #region 程式進入點
        /// <summary>
        /// Holds the HttpContext of the current request so the helpers can write the response
        /// without taking it as a parameter. It is only valid because IsReusable returns false,
        /// which gives each request its own handler instance.
        /// </summary>
        HttpContext cont;
        /// <summary>
        /// Dispatches on FunType. Each branch writes at most one JSON body. Any exception other
        /// than the thread abort is logged and turned into an HTTP 500 that carries the exception
        /// message.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                // Response.End aborts the thread with ThreadAbortException, so a post without
                // FunType stops here with an empty body instead of falling through to the switch.
                if (context.Request.Form["FunType"] == null) context.Response.End();
                dorteRo.BO.UserAuth.KeepSessionLife();
                // The session check runs after KeepSessionLife. A post with no logged-in User gets
                // an empty reply, not an error object.
                if (context.Session["User"] == null) context.Response.End();
                // Must be assigned before the switch, because every helper writes through cont.
                cont = context;
                // An unknown FunType matches no case and reaches the final Response.End, so the
                // client receives an empty body, not a Data object.
                switch (context.Request.Form["FunType"])
                {
                    ////根據條件取得單據資料
                    case "GetErpOrder":
                        // Sdate and Edate are year-month values here, because GetErpOrder appends
                        // "-01" before parsing them.
                        GetErpOrder(context.Request.Form["Sdate"], context.Request.Form["Edate"], context.Request.Form["SOrder"], context.Request.Form["EOrder"]); break;
                    ////根據條件取得單據資料-清單模式
                    case "GetErpOrderlist":
                        // objID is the id of the client input that a clicked list row fills with
                        // the chosen document number.
                        GetErpOrderlist(context.Request.Form["Sdate"], context.Request.Form["Edate"], context.Request.Form["SOrder"], context.Request.Form["EOrder"], context.Request.Form["objID"]); break;
                    ////查詢廠庫資料
                    case "QueryStockroom":
                        QueryStockroom(); break;
                    ////查詢儲位資料
                    case "QueryLocNo":
                        QueryLocNo(context.Request.Form["Stockroom"], context.Request.Form["item_no"]); ; break;
                    ////查詢批號資料
                    case "Querylotnbr":
                        Querylotnbr(context.Request.Form["itemNo"]); break;
                    ////取得單頭資料
                    case "GetErpOrdersing":
                        GetErpOrdersing(context.Request.Form["orderNo"], context.Request.Form["date"] ); break;
                    ////檢查日期是否月結
                    case "checkDateMonth":
                        // date is a year-month value; checkDateMonth appends "-01" itself.
                        // GetErpOrdersing, by contrast, passes its date to the same close check
                        // unchanged.
                        checkDateMonth(context.Request.Form["date"]); break;
                    case "getoh_Qty":
                        getoh_Qty(context.Request.Form["stockroom"], context.Request.Form["loc_ctl"],
                          context.Request.Form["loc_no"], context.Request.Form["lot_ctl"],
                          context.Request.Form["lot_nbr"], context.Request.Form["boolStockroom"], context.Request.Form["item_no"]);
                        break;
                    case "checkinputData":
                        checkinputData(context.Request.Form["id"], context.Request.Form["value"], context.Request.Form["itemNo"],
                            context.Request.Form["Stockroom"], context.Request.Form["oh_qty"], context.Request.Form["No_iss_qty"]);
                        break;
                    case "GetJITRec":
                        // oh_qty and No_iss_qty are converted before GetJITRec runs. A missing
                        // field throws on ToString, and a non-numeric one throws in
                        // Convert.ToDecimal; both reach the generic catch and become a 500.
                        GetJITRec(context.Request.Form["kind"], context.Request.Form["item_no"], Convert.ToDecimal(context.Request.Form["oh_qty"].ToString()),
                            Convert.ToDecimal(context.Request.Form["No_iss_qty"].ToString()), context.Request.Form["web_nbr"], context.Request.Form["web_seq"]);
                        break;
                    case "SaveRec":
                        // HeadJson, DetailJson and JITJson are JSON arrays that Json.NET turns
                        // into DataTables. hissue_date is validated inside SaveRec and UpdateRec,
                        // not here.
                        SaveRec(context.Request.Form["HeadJson"], context.Request.Form["DetailJson"], context.Request.Form["JITJson"], context.Request.Form["hissue_date"]);
                        break;
                    case "UpdateRec":
                        UpdateRec(context.Request.Form["HeadJson"], context.Request.Form["DetailJson"], context.Request.Form["JITJson"], context.Request.Form["hissue_date"]);
                        break;
                    case "GetWebOrder":
                        GetWebOrder(context.Request.Form["orderNo"]);
                        break;
                    case "GetWebOrderList":
                        GetWebOrderList();
                        break;
                    case "GetJITRecQuery":
                        GetJITRecQuery(context.Request.Form["doc_nbr"], context.Request.Form["doc_seq"]);
                        break;

                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Rethrown untouched so the abort raised by Response.End is neither logged nor
                // turned into a 500.
                throw;
            }
            catch (Exception ex)
            {
                // The log entry and the 500 both carry only ex.Message. The stack trace is not
                // recorded here.
                dorteRo.M.BO.Table.log("ProcessPicking_Inv.ashx", ex.Message);
                throw new HttpException(500, ex.Message);
            }
            // Ends the response after a successful branch so nothing else is appended to the JSON
            // body.
            context.Response.End();
        }

        #endregion
        /// <summary>
        /// Rebuilds the JIT receipt cards already linked to one saved document line, identified by
        /// doc_nbr plus doc_seq. It always renders them as TR03 cards, because that is the only
        /// kind JITRecHTML produces markup for.
        /// </summary>
        private void GetJITRecQuery(string doc_nbr, string doc_seq)
        {
            Data result = new Data();
            DataTable dt = ProcessPicking_InvPO.GetJITRecQuery(doc_nbr, doc_seq);
            // An empty result and a null table are treated the same: result is false and the "no
            // data" message is set.
            result.result = dt != null && dt.Rows.Count > 0;
            if (result.result)
            {
                StringBuilder html = new StringBuilder();
                JITRecHTML("TR03", ref html, dt, true);
                result.html = html.ToString();
            }
            else
            {
                result.msg = "查詢不到資料!";
            }
            cont.Response.ContentType = "text/plain";
            cont.Response.Write(JsonConvert.SerializeObject(result));

        }
        /// <summary>
        /// Loads one saved web document by number. The data set must hold exactly three tables, and
        /// the first must have rows. Table 0 goes to json, table 1 to json2 and table 2 to json3,
        /// and table 1 is also rendered in query mode into html2.
        /// </summary>
        private void GetWebOrder(string doc_nbr)
        {
            Data result = new Data();
            DataSet ds = ProcessPicking_InvPO.GetWebOrder(doc_nbr);
            // The Tables.Count == 3 test is evaluated before any Tables[i] access. A data set with
            // a different table count is therefore reported as a failure instead of throwing.
            result.result = ds != null && ds.Tables.Count == 3 && ds.Tables[0].Rows.Count > 0;
            // msg is filled before the outcome is known and stays set even on success. The client
            // has to branch on result, not on whether msg is present.
            result.msg = "無法取得資料，請稍後一下再試一次。";
            if (result.result)
            {
                result.json = JsonConvert.SerializeObject(ds.Tables[0]);
                result.json2 = JsonConvert.SerializeObject(ds.Tables[1]);
                result.json3 = JsonConvert.SerializeObject(ds.Tables[2]);
                // In query mode DetailHtml leaves the detail tables without the DataEdit click
                // handler. It still adds the JITOPEN button on JIT rows.
                result.html2 = DetailHtml(ds.Tables[1], true);
            }
            cont.Response.ContentType = "text/plain";
            cont.Response.Write(JsonConvert.SerializeObject(result));
        }
        /// <summary>
        /// Lists the saved web documents returned by GetWebOrderList as cards. Clicking a card
        /// calls the client function GetWebOrder with that card's web_nbr, which leads back to the
        /// GetWebOrder branch of this handler.
        /// </summary>
        private void GetWebOrderList()
        {
            Data result = new Data();
            DataTable dt = ProcessPicking_InvPO.GetWebOrderList();
            result.result = dt != null && dt.Rows.Count > 0;
            if (result.result)
            {
                StringBuilder sbText = new StringBuilder();
                foreach (DataRow row in dt.Rows)
                {
                    sbText.AppendFormat("   <div class=\"divstyc\">           ");
                    // web_nbr is written both into the onclick argument and, below, as visible
                    // text, trimmed in both places so the two match.
                    sbText.AppendFormat("       <table class=\"t\" border=\"1\" cellpadding=\"5\" cellspacing=\"0\" onclick=\"GetWebOrder('{0}');\"> ", row["web_nbr"].ToString().Trim());
                    sbText.AppendFormat("           <tr>                      ");
                    sbText.AppendFormat("               <td class=\"Mainhead\">製程領退料單號:</td> ");
                    sbText.AppendFormat("               <td class=\"Mainbody\">{0}</td>", row["web_nbr"].ToString().Trim());
                    sbText.AppendFormat("           </tr>                     ");
                    sbText.AppendFormat("           <tr>                      ");
                    sbText.AppendFormat("               <td class=\"Mainhead\">過帳日期:</td> ");
                    // erp_posted_date is converted with Convert.ToDateTime. A row whose value
                    // cannot be parsed throws, and the whole request becomes a 500 instead of
                    // skipping that card.
                    sbText.AppendFormat("               <td class=\"Mainbody\">{0}</td> ", Convert.ToDateTime(row["erp_posted_date"].ToString().Trim()).ToString("yyyy-MM-dd"));
                    sbText.AppendFormat("           </tr>                     ");
                    sbText.AppendFormat("           <tr>                      ");
                    sbText.AppendFormat("               <td class=\"Mainhead\">修改者:</td> ");
                    sbText.AppendFormat("               <td class=\"Mainbody\">{0}</td>     ", row["modifier"].ToString().Trim());
                    sbText.AppendFormat("           </tr>                     ");
                    sbText.AppendFormat("       </table>                      ");
                    sbText.AppendFormat("   </div>                            ");
                }
                result.html = sbText.ToString();
            }
            else {
                result.msg = "無未過帳單據!";
            }
            cont.Response.ContentType = "text/plain";
            cont.Response.Write(JsonConvert.SerializeObject(result));
        }
        /// <summary>
        /// Saves a new document from the head, detail and JIT tables the client sends as JSON. The
        /// issue date is checked first, and nothing is saved when the check fails.
        /// </summary>
        private void SaveRec(string HeadJson, string DetailJson, string JITJson, string hissue_date) {
            Data result = new Data();
            // chkDate only receives the TryParse output. The original hissue_date string, not the
            // parsed value, is what reaches the PO layer.
            DateTime chkDate = DateTime.Now;
            result.result = true;
            // "0000-00-00" and "" skip date parsing and count as valid, so both are passed through
            // unchanged to ProcessPicking_InvPO.SaveRec.
            if (hissue_date != "0000-00-00" && hissue_date != "")
            {
                result.result = DateTime.TryParse(hissue_date, out chkDate);
            } 
            if (!result.result)
            {
                result.msg = "發料日期格式錯誤，請輸入正確的日期";
            }
            if (result.result) {
                DataTable HeadTable = new DataTable();
                DataTable DetailTable = new DataTable();
                DataTable JITTable = new DataTable();
                // Each JSON field must be present in the form. A blank value or the literal text
                // "null" leaves an empty DataTable with no columns, instead of calling Json.NET.
                if (HeadJson.Trim() != "" && HeadJson != "null")
                {
                    HeadTable = JsonConvert.DeserializeObject<DataTable>(HeadJson);
                }
                if (DetailJson.Trim() != "" && DetailJson != "null")
                {
                    DetailTable = JsonConvert.DeserializeObject<DataTable>(DetailJson);
                }
                if (JITJson.Trim() != "" && JITJson != "null")
                {
                    JITTable = JsonConvert.DeserializeObject<DataTable>(JITJson);
                }
                // The PO call reports success as an empty string and failure as the message text.
                // The account comes from Session["Acunt"], not from the posted data.
                result.msg  = ProcessPicking_InvPO.SaveRec((string)cont.Session["Acunt"], HeadTable, DetailTable, JITTable, hissue_date);
                // Whitespace-only messages also count as success because of the Trim.
                result.result = result.msg.Trim() == "";
            }
            cont.Response.ContentType = "text/plain";
            cont.Response.Write(JsonConvert.SerializeObject(result));
        }
        /// <summary>
        /// Applies the same issue-date rule as SaveRec, then sends only the deserialized head
        /// table, the session account and hissue_date to ProcessPicking_InvPO.UpdateRec.
        /// </summary>
        private void UpdateRec(string HeadJson, string DetailJson, string JITJson, string hissue_date)
        {
            Data result = new Data();
            DateTime chkDate = DateTime.Now;
            result.result = true;
            if (hissue_date != "0000-00-00" && hissue_date != "")
            {
                result.result = DateTime.TryParse(hissue_date, out chkDate);
            }
            if (!result.result)
            {
                result.msg = "發料日期格式錯誤，請輸入正確的日期";
            }

            if (result.result) {
                // Unlike SaveRec, HeadJson is deserialized without a blank or "null" check.
                DataTable HeadTable = JsonConvert.DeserializeObject<DataTable>(HeadJson);
                result.msg = ProcessPicking_InvPO.UpdateRec((string)cont.Session["Acunt"], HeadTable, hissue_date);
                result.result = result.msg.Trim() == "";
            }
            cont.Response.ContentType = "text/plain";
            cont.Response.Write(JsonConvert.SerializeObject(result));
        }
        /// <summary>
        /// Loads the candidate receipt rows for one item and spreads the issuable quantity over
        /// them in the order the query returns them. It then returns the filled rows as JSON and,
        /// for TR03, as cards.
        /// </summary>
        private void GetJITRec(string kind, string item_no, Decimal oh_qty, Decimal No_iss_qty, string web_nbr, string web_seq)
        {
            Data result = new Data();
            DataTable dt = ProcessPicking_InvPO.GetJITRec(kind, item_no, web_nbr, web_seq);
            StringBuilder sbText = new StringBuilder();
            Decimal sum = 0;
            // The amount to spread is min(oh_qty, No_iss_qty). Equal values take the else branch,
            // which gives the same number. For example, on-hand 50 and not-yet-issued 30 give 30.
            if (oh_qty > No_iss_qty)
            {
                sum = No_iss_qty;
            }
            else {
                sum = oh_qty;
            }
            // The cap is reported before the loop lowers sum, so json2 always carries the full
            // amount that was distributed.
            result.json2 = sum.ToString();
            string qtyname = "";
            // kind must be TR04 or TR03, because qtyname picks the column each row is capped by:
            // pre_qty for TR04, iqc_qty for TR03.
            if (kind == "TR04")
            {
                qtyname = "pre_qty";
            }
            if (kind == "TR03") {
                qtyname = "iqc_qty";
            }
            // Fills real_qty greedily row by row. With a cap of 30 and iqc_qty of 20, 15 and 5,
            // the rows get 20 (10 left), then 10 (0 left), then 0, because 5 > 0 takes the branch
            // that assigns the exhausted sum.
            foreach (DataRow row in dt.Rows) {
                if (Convert.ToDecimal(row[qtyname].ToString()) > sum)
                {
                    row["real_qty"] = sum;
                    sum = 0;
                }
                else {
                    row["real_qty"] = row[qtyname];
                    sum -= Convert.ToDecimal(row[qtyname].ToString());
                }
            }
            // result is true whenever rows came back, even for TR04, where JITRecHTML adds no
            // markup and html is an empty string.
            if (dt != null && dt.Rows.Count > 0)
            {
                JITRecHTML(kind, ref sbText, dt, false);
                result.result = true;
                result.html = sbText.ToString();
                result.json = JsonConvert.SerializeObject(dt);
            }
            else {
                result.result = false;
                result.msg = "尋找不到收料單";
            }
            cont.Response.ContentType = "text/plain";
            cont.Response.Write(JsonConvert.SerializeObject(result));
        }
        /// <summary>
        /// Appends one card per receipt row to html, but only when kind is "TR03"; any other kind
        /// leaves the builder untouched. Each card's element ids end in the row key recid, so the
        /// client can find the checkbox, the spans and the jreal_qty input of a row.
        /// </summary>
        private void JITRecHTML(string kind, ref StringBuilder html, DataTable dt,bool querymode) {
            if (kind == "TR03")
            {
                string recid;
                foreach (DataRow row in dt.Rows)
                {
                    // recid is rec_nbr and rec_seq, each trimmed, joined with no separator. For
                    // example, "R001" and "2" give "R0012", which becomes the suffix of every id
                    // in the card.
                    recid = row["rec_nbr"].ToString().Trim() + row["rec_seq"].ToString().Trim();
                    html.AppendFormat("<div class=\"divstyc\" id=\"{0}\" >", recid);
                    html.AppendFormat(" <div> <div class='eAIbutton' > ");
                    // The checkbox's click calls JITbtn with the row key, and the label's for
                    // attribute points at that same checkbox id.
                    html.AppendFormat("     <input id='JITcbx_{0}' type='checkbox' onclick=\"JITbtn('{0}');\"> ", recid);
                    html.AppendFormat("     <label class='eAIcheckbox' for='JITcbx_{0}'>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;</label>", recid);
                    html.AppendFormat("  </div></div>");
                    html.AppendFormat("        <table border=\"1\" cellpadding=\"5\" cellspacing=\"0\" style=\"width: 100%;\">  <tr>");
                    html.AppendFormat("        <td class=\"Mainhead\">收料日期</td> ");
                    // rec_date must hold a convertible date. Otherwise Convert.ToDateTime throws
                    // and the request ends in a 500.
                    html.AppendFormat("        <td class=\"Mainbody\" colspan=\"3\"> <span id=\"rec_date_{0}\">{1}</span> </td> ", recid, Convert.ToDateTime(row["rec_date"].ToString()).ToString("yyyy-MM-dd"));
                    html.AppendFormat("    </tr><tr> ");
                    html.AppendFormat("        <td class=\"Mainhead\">收料單號</td> ");
                    html.AppendFormat("        <td class=\"Mainbody\" colspan=\"3\"><span id=\"rec_nbr_{0}\">{1}</span>_<span id=\"rec_seq_{0}\">{2}</span></td>", recid, row["rec_nbr"].ToString(), row["rec_seq"].ToString());
                    html.AppendFormat("    </tr><tr> ");
                    html.AppendFormat("        <td class=\"Mainhead\">料品代號</td> ");
                    html.AppendFormat("        <td class=\"Mainbody\"><span id=\"item_no_{0}\">{1}</span></td>", recid, row["item_no"].ToString());
                    html.AppendFormat("        <td class=\"Mainhead\">供應商</td> ");
                    html.AppendFormat("        <td class=\"Mainbody\"><span id=\"vendor_id_{0}\">{1}</span></td>", recid, row["vendor_id"].ToString());
                    html.AppendFormat("    </tr><tr> ");
                    html.AppendFormat("        <td class=\"Mainhead\">料品名稱</td> ");
                    html.AppendFormat("        <td class=\"Mainbody\" colspan=\"3\"><span id=\"item_name_{0}\">{1}</span></td>", recid, row["item_name"].ToString());
                    html.AppendFormat("    </tr><tr> ");
                    html.AppendFormat("        <td class=\"Mainhead\">在檢量</td> ");
                    html.AppendFormat("        <td class=\"Mainbody\"><span id=\"iqc_qty_{0}\">{1}</span></td>", recid, row["iqc_qty"].ToString());
                    html.AppendFormat("        <td class=\"Mainhead\">收料數量</td> ");
                    html.AppendFormat("        <td class=\"Mainbody\"><span id=\"trans_qty_{0}\">{1}</span></td>", recid, row["trans_qty"].ToString());
                    html.AppendFormat("    </tr><tr> ");
                    html.AppendFormat("        <td class=\"Mainhead\">發料量</td> ");
                    html.AppendFormat("        <td class=\"Mainbody\" colspan=\"3\"> ");
                    // real_qty is shown with exactly three decimals, so 12.5 appears as "12.500".
                    // The column must therefore exist in the table and hold a numeric value.
                    html.AppendFormat("            <input style=\"width: 80px;\" type=\"number\"  id=\"jreal_qty_{0}\" value=\"{1}\" data-mini=\"true\"> ", recid, Convert.ToDecimal(row["real_qty"].ToString()).ToString("0.000"));
                    html.AppendFormat("            <span id=\"item_unit_{0}\">{1}</span> ", recid, row["item_unit"].ToString());
                    html.AppendFormat("        </td> ");
                    html.AppendFormat(" </tr></table></div> ");
                }
            }
        }
        /// <summary>
        /// Validates one edited field. The kind of field is picked by a marker contained in id:
        /// txtlot_nbr, txtreal_qty, txtstockroom or txtloc_no. If no marker is present, result
        /// stays false with no msg. An id containing several markers runs several branches, and the
        /// later one overwrites result.
        /// </summary>
        private void checkinputData(string id, string value, string itemNo,string stockroom, string oh_qty, string No_iss_qty)
        {
            Data result = new Data();
            // A lot number is accepted when checklot_nbr returns any row for the item and lot
            // pair.
            if (id.IndexOf("txtlot_nbr") >= 0)
            {
                DataTable dt = ProcessPicking_InvPO.checklot_nbr(itemNo, value);
                result.result = dt != null && dt.Rows.Count > 0;
                if (!result.result)
                {
                    result.msg = string.Format("料號{0}不存在於此{1}批號", itemNo, value);
                }
            }
            // The entered quantity must be numeric, not negative and not above min(oh_qty,
            // No_iss_qty). Unparsable oh_qty or No_iss_qty fall back to 0, which makes the limit
            // 0.
            if (id.IndexOf("txtreal_qty") >= 0)
            {
                Decimal OHQTY = 0;
                Decimal NOISSQTY = 0;
                Decimal InputQty = 0;
                Decimal.TryParse(oh_qty, out OHQTY); //在手量
                Decimal.TryParse(No_iss_qty, out NOISSQTY); //未發庫量
                // json tells the client which row was checked. For example, "txtreal_qty_D0011"
                // becomes "txtD0011" once "real_qty_" is removed.
                result.json = id.Replace("real_qty_", "");
                // A non-numeric value leaves InputQty at 0. The negative check below then does not
                // fire, so the "enter a number" message survives.
                result.result = Decimal.TryParse(value, out InputQty);
                if (!result.result)
                {
                    result.msg = "實際領料量請輸入數字!";
                }
                if (InputQty < 0)
                {
                    result.result = false;
                    result.msg = "實際領料量不可小於0!";
                }
                if (result.result) {
                    // With on-hand 40 and not-yet-issued 25 the limit is 25, so an input of 30 is
                    // rejected with a message showing 25. When the two are equal, the else branch
                    // compares against OHQTY.
                    if (OHQTY > NOISSQTY)
                    {

                        if (NOISSQTY < InputQty)
                        {
                            result.result = false;
                            result.msg = string.Format("實際領料量不可大於{0}!", NOISSQTY);
                        }
                    }
                    else {
                        if (OHQTY < InputQty)
                        {
                            result.result = false;
                            result.msg = string.Format("實際領料量不可大於{0}!", OHQTY);
                        }
                    }
                }
            }
            // On success the first matching row supplies the stockroom name in json2 and its
            // loc_ctl flag in html. The client uses these instead of a second lookup.
            if (id.IndexOf("txtstockroom") >= 0)
            {
                DataTable dt = ProcessPicking_InvPO.checkstockroom(value);
                result.result = dt != null && dt.Rows.Count > 0;
                if (result.result)
                {
                    result.json2 = dt.Rows[0]["stockroom_name"].ToString().Trim();
                    result.html = dt.Rows[0]["loc_ctl"].ToString().Trim();
                }
                else
                {
                    result.msg = string.Format("{0}廠庫不存在", value);
                }
            }
            // The location is checked within the stockroom field posted with this request, not one
            // looked up on the server.
            if (id.IndexOf("txtloc_no") >= 0)
            {
                DataTable dt = ProcessPicking_InvPO.checkloc_no(stockroom, value);
                result.result = dt != null && dt.Rows.Count > 0;
                if (!result.result)
                {
                    result.msg = string.Format("儲位{0}不存在於廠庫{1}!", value, stockroom);
                }

            }
            cont.Response.ContentType = "text/plain";
            cont.Response.Write(JsonConvert.SerializeObject(result));
        }
        /// <summary>
        /// Always reports success. json carries the string from ProcessPicking_InvPO.getoh_Qty
        /// as-is, and the handler does no parsing or check on it.
        /// </summary>
        private void getoh_Qty(string stockroom, string loc_ctl, string loc_no, string lot_ctl, string lot_nbr, string boolStockroom, string item_no)
        {
            Data result = new Data();
            result.result = true;
            result.json =  ProcessPicking_InvPO.getoh_Qty(stockroom, loc_ctl, loc_no, lot_ctl, lot_nbr, boolStockroom, item_no);
            cont.Response.ContentType = "text/plain";
            cont.Response.Write(JsonConvert.SerializeObject(result));
        }
        private void checkDateMonth(string date)
        {
            Data result = new Data();
            // date is expected as year-month and "-01" turns it into the first day of that month.
            // The period counts as open only when checkclose returns exactly "N"; any other return
            // value is reported as closed.
            result.result = Site_Part_rec_ret_invPO.checkclose(date+"-01") =="N";
            if (!result.result)
            {
                result.msg = string.Format("單據日期:{0} 已月結!", date);
            }
            cont.Response.ContentType = "text/plain";
            cont.Response.Write(JsonConvert.SerializeObject(result));
        }
        /// <summary>
        /// Builds a selectable list of lots for one item. A header item labels the columns, then
        /// one list item per lot calls lot_nbrback with the lot number when tapped.
        /// </summary>
        private void Querylotnbr(string itemNo)
        {
            Data result = new Data();
            // io_date and expire_date only serve as TryParse targets. A failed parse sets them to
            // DateTime.MinValue, so an unreadable date shows as 0001-01-01 instead of the previous
            // row's value.
            DateTime io_date = DateTime.Now;
            DateTime expire_date = DateTime.Now;
            DataTable dt = DirectstoragePurPO.Getlot_nbr(itemNo);
            if (dt != null && dt.Rows.Count > 0)
            {
                StringBuilder sbText = new StringBuilder();
                sbText.Append("       <li data-role=\"list-divider\"> ");
                sbText.Append("         <table style='width:100%'>");
                sbText.Append("          <tr>");
                sbText.Append("            <td style='width:40%'>批號</td> ");
                sbText.Append("            <td style='width:30%'>入庫日</td> ");
                sbText.Append("            <td style='width:30%'>到期日</td> ");
                sbText.Append("          </tr> ");
                sbText.Append("          <tr>");
                sbText.Append("            <td style='width:40%'>批號規格_1</td> ");
                sbText.Append("            <td style='width:30%'>批號規格_2</td> ");
                sbText.Append("            <td style='width:30%'>批號規格_3</td> ");
                sbText.Append("          </tr> ");
                sbText.Append("         </table> ");
                sbText.Append("       </li> ");
                foreach (DataRow row in dt.Rows)
                {
                    DateTime.TryParse(row["io_date"].ToString().Trim(), out io_date);
                    DateTime.TryParse(row["expire_date"].ToString().Trim(), out expire_date);
                    // The lot number appears twice, once as the lot_nbrback argument and once as
                    // the first cell. Both use the trimmed value.
                    sbText.AppendFormat("<li>" +
                                      "<div onclick=\"lot_nbrback('{0}',true);\" data-rel='back' >", row["lot_nbr"].ToString().Trim())
                                      .AppendFormat("     <table style='width:100%;'><tr>")
                                      .AppendFormat("       <td style='width:10%p;'>{0}</td> ", row["lot_nbr"].ToString().Trim())
                                      .AppendFormat("       <td style='width:15%p;'>{0}</td> ", io_date.ToString("yyyy-MM-dd"))
                                      .AppendFormat("       <td style='width:15%p;'>{0}</td> ", expire_date.ToString("yyyy-MM-dd"))
                                      .AppendFormat(" </tr><tr> ")
                                      .AppendFormat("       <td style='width:20%;'>{0}</td> ", row["lot_spk_1"].ToString().Trim())
                                      .AppendFormat("       <td style='width:20%;'>{0}</td> ", row["lot_spk_2"].ToString().Trim())
                                      .AppendFormat("       <td style='width:20%;'>{0}</td> ", row["lot_spk_3"].ToString().Trim())
                                      .AppendFormat(" </tr></table></div></li>");
                }
                result.result = true;
                result.html = sbText.ToString();
            }
            else
            {
                result.result = false;
                result.msg = "查詢不到資料!";
            }
            cont.Response.ContentType = "text/plain";
            cont.Response.Write(JsonConvert.SerializeObject(result));
        }
        /// <summary>
        /// Lists the storage locations that ReceivePurPO.GetLocNo returns for a stockroom and item.
        /// Tapping an entry passes its trimmed loc_no to the client function LocNoback.
        /// </summary>
        private void QueryLocNo(string Stockroom, string item_no)
        {
            Data result = new Data();
            DataTable dt = ReceivePurPO.GetLocNo(Stockroom, item_no);
            if (dt != null && dt.Rows.Count > 0)
            {
                StringBuilder sbText = new StringBuilder();
                sbText.Append("<li data-role=\"list-divider\"> ");
                sbText.Append("  <table style='width:100%'>");
                sbText.Append("   <tr>");
                sbText.Append("     <td style='width:70%' colspan ='2' >料品</td> ");
                sbText.Append("     <td style='width:20%'>廠庫代號</td> ");
                sbText.Append("   </tr> ");
                sbText.Append("   <tr>");
                sbText.Append("     <td style='width:40%'>儲位代號</td> ");
                sbText.Append("     <td style='width:30%'>儲位說明</td> ");
                sbText.Append("     <td style='width:20%'>預設值</td> ");
                sbText.Append("   </tr> ");
                sbText.Append("  </table> ");
                sbText.Append("</li> ");
                foreach (DataRow row in dt.Rows)
                {
                    // Each item repeats the two-row layout of the header item: item and stockroom
                    // on top, then location code, description and default flag.
                    sbText.AppendFormat("<li><div onclick=\"LocNoback('{0}', true);\" data-rel='back'>", row["loc_no"].ToString().Trim())
                          .Append("     <table style='width:100%'><tr>")
                          .AppendFormat("          <td style='width:80%' colspan ='2'>{0}</td>", row["item_no"].ToString().Trim())
                          .AppendFormat("          <td style='width:20%'>{0}</td>", row["stockroom"].ToString().Trim())
                          .Append("       </tr><tr>")
                          .AppendFormat("          <td style='width:40%'>{0}</td>", row["loc_no"].ToString().Trim())
                          .AppendFormat("          <td style='width:40%'>{0}</td>", row["loc_desc"].ToString().Trim())
                          .AppendFormat("          <td style='width:20%'>{0}</td>", row["loc_default"].ToString().Trim())
                          .Append("</tr></table></div></li>");
                }
                result.result = true;
                result.html = sbText.ToString();
            }
            else
            {
                result.result = false;
                result.msg = "查詢不到資料!";
            }
            cont.Response.ContentType = "text/plain";
            cont.Response.Write(JsonConvert.SerializeObject(result));
        }
        /// <summary>
        /// Lists all stockrooms from ReceivePurPO.GetStockroom. Tapping one hands its code, name
        /// and loc_ctl flag to StockroomBack, so the client gets loc_ctl without a separate
        /// validation call.
        /// </summary>
        private void QueryStockroom()
        {
            Data result = new Data();
            DataTable dt = ReceivePurPO.GetStockroom();
            StringBuilder sbText = new StringBuilder();
            if (dt != null && dt.Rows.Count > 0)
            {
                sbText.Append("       <li data-role=\"list-divider\"> ");
                sbText.Append("         <table style='width:100%'>");
                sbText.Append("          <tr>");
                sbText.Append("            <td style='width:50%'>廠庫代碼</td> ");
                sbText.Append("            <td style='width:50%'>廠庫名稱</td> ");
                sbText.Append("          </tr> ");
                sbText.Append("         </table> ");
                sbText.Append("       </li> ");
                foreach (DataRow row in dt.Rows)
                {
                    sbText.AppendFormat("<li><div data-rel='back' onclick=\"StockroomBack('{0}', '{1}', '{2}',true);\" >"
                                        , row["stockroom"].ToString().Trim(), row["stockroom_name"].ToString().Trim()
                                        , row["loc_ctl"].ToString().Trim());
                    sbText.AppendFormat("     <table style='width:100%'><tr>")
                          .AppendFormat("       <td style='width:50%'>{0}</td> ", row["stockroom"].ToString().Trim())
                          .AppendFormat("       <td style='width:50%'>{0}</td> ", row["stockroom_name"].ToString().Trim())
                        .Append("       </tr></table></div></li>");
                }
                result.result = true;
                result.html = sbText.ToString();
            }
            else
            {
                result.result = false;
                result.msg = "查詢不到資料!";
            }
            cont.Response.ContentType = "text/plain";
            cont.Response.Write(JsonConvert.SerializeObject(result));
        }
        /// <summary>
        /// Searches documents by a month range and an order-number range and renders one clickable
        /// card per document. Each card calls toMaster with the document number and date.
        /// </summary>
        private void GetErpOrder(string Sdate, string Edate, string SOrder, string EOrder)
        {
            Data result = new Data();
            StringBuilder sbText = new StringBuilder();
            DateTime startDate = DateTime.Now;
            DateTime endDate = DateTime.Now;
            // Sdate and Edate arrive as year-month and are parsed as the first of that month. The
            // range check below therefore compares whole months, and a range inside a single month
            // passes.
            result.result = DateTime.TryParse(Sdate + "-01", out startDate);
            if (!result.result)
            {
                result.msg = "日期格式不正確";
            }
            if (result.result)
            {
                result.result = DateTime.TryParse(Edate + "-01", out endDate);
                if (!result.result)
                {
                    result.msg = "日期格式不正確";
                }
            }
            // Only an end month before the start month is rejected. Parse failures have already
            // set result false and skip this test.
            if (result.result && endDate < startDate)
            {
                result.result = false;
                result.msg = "時間迄不可大於時間起";
            }
            if (result.result)
            {
                // The raw year-month strings, without "-01", go to the query, and the last
                // argument false selects the card variant. GetErpOrderlist passes true.
                DataTable dt = ProcessPicking_InvPO.GetErpOrder( Sdate, Edate, SOrder, EOrder, false);
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        // doc_date must be convertible, because it is formatted both into the
                        // toMaster argument and into the visible date cell.
                        sbText.AppendFormat(" <div class=\"divstyc\"  onclick=\"toMaster('{0}','{1}');\">  ", row["doc_nbr"].ToString().Trim(), Convert.ToDateTime(row["doc_date"].ToString().Trim()).ToString("yyyy-MM-dd"));
                        sbText.AppendFormat("    <table class=\"t\" border=\"1\" cellpadding=\"5\" cellspacing=\"0\">  ");
                        sbText.AppendFormat("        <tr>                       ");
                        sbText.AppendFormat("            <td class=\"Mainhead\">單據號碼:</td>");
                        sbText.AppendFormat("            <td class=\"Mainbody\" colspan=\"3\">{0}</td>", row["doc_nbr"].ToString().Trim());
                        sbText.AppendFormat("         </tr>  ");
                        sbText.AppendFormat("         <tr>  ");
                        sbText.AppendFormat("            <td class=\"Mainhead\">單據日期:</td> ");
                        sbText.AppendFormat("            <td class=\"Mainbody\" colspan=\"3\">{0}</td>", Convert.ToDateTime(row["doc_date"].ToString().Trim()).ToString("yyyy-MM-dd"));
                        sbText.AppendFormat("        </tr>                                   ");
                        sbText.AppendFormat("        <tr>                                    ");
                        sbText.AppendFormat("            <td class=\"Mainhead\">製令編號:</td>");
                        // The order cell joins mo_nbr and mo_nbr_step with a hyphen.
                        sbText.AppendFormat("            <td class=\"Mainbody\" colspan=\"3\">{0}-{1}</td>", row["mo_nbr"].ToString().Trim(), row["mo_nbr_step"].ToString().Trim());
                        sbText.AppendFormat("         </tr>  ");
                        sbText.AppendFormat("        <tr>                                     ");
                        sbText.AppendFormat("            <td class=\"Mainhead\">製程序號:</td>");
                        sbText.AppendFormat("            <td class=\"Mainbody\">{0}</td>", row["process_seq"].ToString().Trim());
                        sbText.AppendFormat("            <td class=\"Mainhead\">製程代號:</td> ");
                        sbText.AppendFormat("            <td class=\"Mainbody\">{0}</td>", row["process_id"].ToString().Trim());
                        sbText.AppendFormat("        </tr> ");
                        sbText.AppendFormat("        <tr>                       ");
                        sbText.AppendFormat("            <td class=\"Mainhead\">工作中心:</td>");
                        sbText.AppendFormat("            <td class=\"Mainbody\">{0}</td>", row["work_center"].ToString().Trim());
                        sbText.AppendFormat("            <td class=\"Mainhead\">中心名稱:</td> ");
                        sbText.AppendFormat("            <td class=\"Mainbody\">{0}</td>", row["work_center_name"].ToString().Trim());
                        sbText.AppendFormat("        </tr> ");
                        sbText.AppendFormat("    </table> ");
                        sbText.AppendFormat(" </div> ");
                    }
                    result.html = sbText.ToString();
                }
                else
                {
                    result.result = false;
                    result.msg = "查無資料";
                }
            }
            cont.Response.ContentType = "text/plain";
            cont.Response.Write(JsonConvert.SerializeObject(result));
        }
        /// <summary>
        /// Same validation and query as GetErpOrder, but the dates are parsed as sent, without
        /// "-01". The output is a pick list whose rows write the chosen document number into the
        /// client input named by objID and then call backUP().
        /// </summary>
        private void GetErpOrderlist(string Sdate, string Edate, string SOrder, string EOrder, string objID)
        {
            Data result = new Data();
            StringBuilder sbText = new StringBuilder();
            DateTime startDate = DateTime.Now;
            DateTime endDate = DateTime.Now;
            result.result = DateTime.TryParse(Sdate , out startDate);
            if (!result.result)
            {
                result.msg = "日期格式不正確";
            }
            if (result.result)
            {
                result.result = DateTime.TryParse(Edate , out endDate);
                if (!result.result)
                {
                    result.msg = "日期格式不正確";
                }
            }
            if (result.result && endDate < startDate)
            {
                result.result = false;
                result.msg = "時間迄不可大於時間起";
            }
            if (result.result)
            {
                // The true flag asks the PO layer for the list variant of the same document query.
                DataTable dt = ProcessPicking_InvPO.GetErpOrder(Sdate, Edate, SOrder, EOrder, true);
                if (dt != null && dt.Rows.Count > 0)
                {
                    sbText.Append(" <li data-role=\"list-divider\"> ");
                    sbText.Append("     <table style='width: 100%'> ");
                    sbText.Append("         <tr> ");
                    sbText.Append("             <td style='width: 50%'>單據號碼</td> ");
                    sbText.Append("             <td style='width: 50%'>單據日期</td> ");
                    sbText.Append("         </tr> ");
                    sbText.Append("     </table> ");
                    sbText.Append(" </li> ");
                    foreach (DataRow row in dt.Rows)
                    {
                        sbText.AppendFormat("       <li> ");
                        // objID and doc_nbr sit inside a quoted JavaScript string inside an
                        // onclick attribute, so both go through ScriptAttr. An apostrophe in
                        // either would otherwise end the string literal.
                        sbText.AppendFormat("           <table style='width: 100%' onclick=\"$('#{0}').val('{1}'); backUP();\"> ", ScriptAttr(objID), ScriptAttr(row["doc_nbr"].ToString().Trim()));
                        sbText.AppendFormat("               <tr> ");
                        // The visible cell only needs HTML text encoding, not the JavaScript
                        // layer.
                        sbText.AppendFormat("                   <td style='width: 50%'>{0}</td> ", HttpUtility.HtmlEncode(row["doc_nbr"].ToString().Trim()));
                        sbText.AppendFormat("                   <td style='width: 50%'>{0}</td> ", Convert.ToDateTime(row["doc_date"].ToString().Trim()).ToString("yyyy-MM-dd"));
                        sbText.AppendFormat("               </tr> ");
                        sbText.AppendFormat("           </table> ");
                        sbText.AppendFormat("       </li> ");
                    }
                    result.html = sbText.ToString();
                }
                else
                {
                    result.result = false;
                    result.msg = "查無資料";
                }
            }
            cont.Response.ContentType = "text/plain";
            cont.Response.Write(JsonConvert.SerializeObject(result));
        }
        /// <summary>
        /// Prepares text for a single-quoted JavaScript string inside an HTML attribute, and maps
        /// null to "". The browser first decodes the attribute and then runs the script, so the
        /// encoders are applied in the opposite order: JavaScript escaping first, attribute
        /// encoding last.
        /// </summary>
        private static string ScriptAttr(string value)
        {
            return HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(value ?? ""));
        }
        /// <summary>
        /// Loads one document for editing in three gated steps: the closing check on its date, the
        /// head row and the detail rows. Each step runs only if the previous one left result true.
        /// The head goes to json, the details go to json2 and into clickable html2 cards.
        /// </summary>
        private void GetErpOrdersing(string orderNo, string date)
        {
            Data result = new Data();
            //檢查日期是否月結
            result.result = Site_Part_rec_ret_invPO.checkclose(date) == "N";
            // Here date is passed to checkclose unchanged, unlike checkDateMonth, which appends
            // "-01" to a year-month.
            if (!result.result)
            {
                result.msg = string.Format("單據號碼:{0}，單據日期:{1} 已月結!", orderNo, date);
            }
            if (result.result)
            {
                // This overload takes only the order number, unlike the range search used by
                // GetErpOrder and GetErpOrderlist.
                DataTable dt = ProcessPicking_InvPO.GetErpOrder(orderNo);
                if (dt != null && dt.Rows.Count > 0)
                {
                    result.result = true;
                    result.json = JsonConvert.SerializeObject(dt);
                }
                else
                {
                    result.result = false;
                    result.msg = "資料不存在或資料存取異常!";
                }
            }
            if (result.result) { 
                DataTable detailDT = ProcessPicking_InvPO.GetErpOrderDetail(orderNo);
                if (detailDT != null && detailDT.Rows.Count > 0)
                {
                    // Every detail row gets a default real_qty of min(oh_qty, No_iss_qty) before
                    // it is serialized and rendered. For example, on-hand 8 and not-yet-issued 10
                    // give 8.
                    foreach (DataRow row in detailDT.Rows) {
                        // Decimal.Parse throws on an empty or non-numeric value, so every detail
                        // row must carry both quantities or the request becomes a 500.
                        if (Decimal.Parse(row["oh_qty"].ToString()) > Decimal.Parse(row["No_iss_qty"].ToString()))
                        {
                            row["real_qty"] = row["No_iss_qty"];
                        }
                        else {
                            row["real_qty"] = row["oh_qty"];
                        }
                    }
                    result.result = true;
                    result.json2 = JsonConvert.SerializeObject(detailDT);
                    // QueryMode false gives every card the DataEdit click handler and leaves out
                    // the JITOPEN button.
                    result.html2 = DetailHtml(detailDT, false);
                    result.result = true;
                }
                else
                {
                    result.result = false;
                    result.msg = "資料不存在或資料存取異常!";
                }        
            }
            cont.Response.ContentType = "text/plain";
            cont.Response.Write(JsonConvert.SerializeObject(result));
        }
        /// <summary>
        /// Renders detail rows as cards whose element ids are the field name plus "_" plus recid.
        /// The client reads and updates fields such as real_qty_{recid} through these ids.
        /// QueryMode decides whether the table is clickable for editing and whether JIT rows get
        /// the JITOPEN button.
        /// </summary>
        private string DetailHtml(DataTable dt ,bool QueryMode) {
            StringBuilder sbText = new StringBuilder();
            string recid= "";
            foreach (DataRow row in dt.Rows)
            {
                // recid is doc_nbr and doc_seq, each trimmed, joined with no separator. For
                // example, "D001" and "1" give "D0011".
                recid = string.Format("{0}{1}", row["doc_nbr"].ToString().Trim(), row["doc_seq"].ToString().Trim());
                sbText.AppendFormat("    <div class=\"divstyc\"> ");
                // In query mode the table has no DataEdit handler. Otherwise a click passes the
                // row key and the bare doc_seq.
                if (QueryMode)
                {
                    sbText.AppendFormat("      <table class=\"t\" border=\"1\" cellpadding=\"5\" cellspacing=\"0\"> ");
                }
                else {
                    sbText.AppendFormat("      <table class=\"t\" border=\"1\" cellpadding=\"5\" cellspacing=\"0\" onclick=\"DataEdit('{0}','{1}');\"> ", recid, row["doc_seq"].ToString().Trim());
                }
                sbText.AppendFormat("          <tr> ");
                sbText.AppendFormat("              <td class=\"Mainhead\">料單序號:</td> ");
                sbText.AppendFormat("              <td class=\"Mainbody\" colspan=\"3\" id=\"doc_seq_{0}\">{1}</td>", recid, row["doc_seq"].ToString().Trim());
                sbText.AppendFormat("          </tr><tr>");
                sbText.AppendFormat("              <td class=\"Mainhead\">料品代號:</td>");
                sbText.AppendFormat("              <td class=\"Mainbody\" colspan=\"3\" id=\"item_no_{0}\">{1}</td>", recid, row["item_no"].ToString().Trim());
                sbText.AppendFormat("          </tr><tr>");
                sbText.AppendFormat("              <td class=\"Mainhead\">料品名稱:</td>");
                sbText.AppendFormat("              <td class=\"Mainbody\" colspan=\"3\" id=\"item_name_{0}\">{1}</td>", recid, row["item_name"].ToString().Trim());
                sbText.AppendFormat("          </tr><tr>");
                sbText.AppendFormat("              <td class=\"Mainhead\">料品規格:</td>");
                sbText.AppendFormat("              <td class=\"Mainbody\" colspan=\"3\" id=\"item_spk_{0}\">{1}</td>", recid, row["item_spk"].ToString().Trim());
                sbText.AppendFormat("          </tr><tr>");
                sbText.AppendFormat("              <td class=\"Mainhead\">單位:</td>");
                sbText.AppendFormat("              <td class=\"Mainbody\" id=\"item_unit_{0}\">{1}</td>", recid, row["item_unit"].ToString().Trim());
                sbText.AppendFormat("              <td class=\"Mainhead\">JIT料品:</td>");
                sbText.AppendFormat("              <td class=\"Mainbody\" id=\"naj_jit_yn_{0}\">{1}</td>", recid, row["naj_jit_yn"].ToString().Trim());
                sbText.AppendFormat("          </tr><tr>");
                sbText.AppendFormat("              <td class=\"Mainhead\"><div>廠庫代號:</div></td>");
                sbText.AppendFormat("              <td class=\"Mainbody\" id=\"stockroom_{0}\">{1}</td>", recid, row["stockroom"].ToString().Trim());
                sbText.AppendFormat("              <td class=\"Mainhead\">廠庫名稱:</td>");
                sbText.AppendFormat("              <td class=\"Mainbody\" id=\"stockroom_name_{0}\">{1}</td>", recid, row["stockroom_name"].ToString().Trim());
                sbText.AppendFormat("          </tr><tr>");
                sbText.AppendFormat("           <td class=\"Mainhead\">儲位代號:</td>");
                // loc_no is placed in a hidden input. The card carries the value without showing
                // it.
                sbText.AppendFormat("           <td class=\"Mainbody\"><input type=\"text\"  data-mini=\"true\" class=\"eAIinput\" id=\"loc_no_{0}\"value=\"{1}\" style=\"display:none;\"></td>", recid, row["loc_no"].ToString().Trim());
                sbText.AppendFormat("              <td class=\"Mainhead\">預計領料量:</td>");
                sbText.AppendFormat("              <td class=\"Mainbody\" id=\"tran_qty_{0}\">{1}</td>", recid, row["tran_qty"].ToString().Trim());
                sbText.AppendFormat("          </tr><tr>");
                sbText.AppendFormat("           <td class=\"Mainhead\">批號:</td>");
                sbText.AppendFormat("           <td class=\"Mainbody\" id=\"lot_nbr_{0}\">{1}</td>", recid, row["lot_nbr"].ToString().Trim());
                // The JITOPEN button appears only for rows in stockroom "JIT" flagged naj_jit_yn
                // "Y", and only when QueryMode is true. Every other case gets the plain label.
                if (row["stockroom"].ToString().Trim() == "JIT" && row["naj_jit_yn"].ToString().Trim() == "Y"&& QueryMode !=false)
                {
                    // oh_qty and No_iss_qty are written into the call without quotes, so they
                    // reach JITOPEN as numbers. The text must therefore be a valid numeric
                    // literal.
                    sbText.AppendFormat("           <td class=\"Mainhead\"><div class=\"Obtn\" onclick=\"JITOPEN('{0}','{1}','{2}',{3},{4});\">實際領料量:</div></td> ",
                        row["doc_nbr"].ToString().Trim(), row["doc_seq"].ToString().Trim(), row["item_no"].ToString().Trim(), row["oh_qty"].ToString().Trim(), row["No_iss_qty"].ToString().Trim());
                    sbText.AppendFormat("           <td class=\"Mainbody\" id=\"real_qty_{0}\">{1}</td> ", recid, row["real_qty"].ToString().Trim());
                }
                else {
                    sbText.AppendFormat("            <td class=\"Mainhead\">實際領料量:</td>");
                    sbText.AppendFormat("            <td class=\"Mainbody\" id=\"real_qty_{0}\" >{1}</td>", recid, row["real_qty"].ToString().Trim());
                }
                sbText.AppendFormat("          </tr><tr>");
                sbText.AppendFormat("              <td class=\"Mainhead\">在手量:</td>");
                sbText.AppendFormat("              <td class=\"Mainbody\" id=\"oh_qty_{0}\">{1}</td>", recid, row["oh_qty"].ToString().Trim());
                sbText.AppendFormat("              <td class=\"Mainhead\">應領數量:</td>");
                sbText.AppendFormat("              <td class=\"Mainbody\" id=\"issue_qty_{0}\">{1}</td>", recid, row["issue_qty"].ToString().Trim());
                sbText.AppendFormat("          </tr><tr>");
                sbText.AppendFormat("              <td class=\"Mainhead\">已領數量:</td>");
                sbText.AppendFormat("              <td class=\"Mainbody\" id=\"paid_iss_qty_{0}\">{1}</td>", recid, row["paid_iss_qty"].ToString().Trim());
                sbText.AppendFormat("              <td class=\"Mainhead\">未領數量:</td>");
                sbText.AppendFormat("              <td class=\"Mainbody\" id=\"No_iss_qty_{0}\">{1}</td>", recid, row["No_iss_qty"].ToString().Trim());
                sbText.AppendFormat("          </tr><tr>");
                sbText.AppendFormat("              <td class=\"Mainhead\">輔助數量:</td>");
                sbText.AppendFormat("              <td class=\"Mainbody\" id=\"aux_qty_{0}\">{1}</td>", recid, row["aux_qty"].ToString().Trim());
                sbText.AppendFormat("              <td class=\"Mainhead\">輔助單位:</td>");
                sbText.AppendFormat("              <td class=\"Mainbody\" id=\"aux_unit_{0}\">{1}</td>", recid, row["aux_unit"].ToString().Trim());
                sbText.AppendFormat("          </tr>");
                sbText.AppendFormat("      </table>");
                sbText.AppendFormat("  </div>");
            }
            return sbText.ToString();
        }
        /// <summary>
        /// Returning false makes ASP.NET create a new handler per request, which keeps the
        /// per-request field cont from being shared between concurrent requests.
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
