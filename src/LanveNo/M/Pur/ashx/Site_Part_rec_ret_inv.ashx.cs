/*
 * Serves the AJAX POST calls of a mobile page for stock issue (kind TR03, 領料) and stock return
 * (kind TR04, 退料). ProcessRequest checks the session and reads the FunType form field to choose an
 * action. It then passes the form values to one private method. Each method asks
 * Site_Part_rec_ret_invPO for data or a save, then writes plain text: an HTML fragment, a JSON
 * string, or a Data object that carries both. HTML is built here with StringBuilder templates or
 * by the shared Table generator through the two contextShow overloads. Cell text goes through
 * HtmlText and JavaScript arguments through JsAttr.
 */
using dorteRo;
using dorteRo.M.BO;
using System;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Data;
using System.Text;
using LanveNo.M.Pur.BO;
using Newtonsoft.Json;

namespace LanveNo.M.Pur.ashx
{
    /// <summary>
    /// Site_Part_rec_ret_inv 的摘要描述
    /// </summary>
    public class Site_Part_rec_ret_inv : IHttpHandler, IRequiresSessionState
    {   
        /// <summary>
        /// Holds the current request's context for the action methods, which take no context
        /// parameter. It is assigned in ProcessRequest before the switch runs. IsReusable returns
        /// false, so ASP.NET builds a new handler per request and this field is not shared between
        /// requests.
        /// </summary>
        HttpContext cont;
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                // Response.End throws ThreadAbortException, so a request with no FunType stops
                // here and never reaches the switch. The first catch below lets that exception
                // through without logging it.
                if (context.Request.Form["FunType"] == null) { context.Response.End(); }
                dorteRo.BO.UserAuth.KeepSessionLife();
                // A request with no logged-in user also ends here, with an empty body and no error
                // status.
                if (context.Session["User"] == null)//驗証使用者
                {
                    context.Response.End();
                }                                
                cont = context;

                // Labels are compared exactly, so the client must send these strings as written,
                // including "QueryQrder". A FunType that matches no case skips the switch and
                // reaches Response.End after the try, which returns an empty body.
                switch (context.Request.Form["FunType"])
                {
                    case "QueryQrder":      //查詢單號
                        // Sval and Eval are the order-number range and Stime and Etime the date
                        // range. QueryOrder passes the dates to GetOrderList before the order
                        // numbers.
                        QueryOrder(cont.Request.Form["TotxtID"],
                            cont.Request.Form["Kind"], //單據類別
                            cont.Request.Form["Sval"],//查詢起訖範圍	
                            cont.Request.Form["Eval"],
                            cont.Request.Form["Stime"],
                            cont.Request.Form["Etime"]);
                        break;
                    case "Queryinv":        //查詢料號                      
                        Queryinv(cont.Request.Form["TableID"],   //table id
                            cont.Request.Form["kind"],           //單據類別
                            cont.Request.Form["SDate"],//查詢起訖範圍	
                            cont.Request.Form["EDate"],
                            cont.Request.Form["SDept"],
                            cont.Request.Form["EDept"],
                            cont.Request.Form["KeyList"]);
                        break;
                    case "GetRec":          //檢料結果查詢
                        // EndIndex controls paging in contextShow: a value that parses to 0 builds
                        // a new table, and any other number appends rows to an existing one.
                        GetRec(cont.Request.Form["PurIDs"],   //PurIDs  
                            cont.Request.Form["kind"],              //單據類別
                            cont.Request.Form["TableID"],           //TableID 
                            cont.Request.Form["SDate"],//查詢起訖範圍	
                            cont.Request.Form["EDate"],
                            cont.Request.Form["SOrder"],
                            cont.Request.Form["EOrder"],
                            cont.Request.Form["CheckBoxFun"],
                            cont.Request.Form["ButtonFun"],
                            cont.Request.Form["EndIndex"]);
                        break;
                    case "checktrans_qty":   //是否夠領料量
                        checktrans_qty(
                            cont.Request.Form["item_no"],   //item_no
                            cont.Request.Form["trans_qty"],      //領料量                        
                            cont.Request.Form["stockroom"],           //倉庫
                            cont.Request.Form["loc_no"],             //儲位  
                            cont.Request.Form["lot_nbr"]           //批號  
                            );
                        break;
                    case "SaveRec":       //確認   
                        SaveRec(context.Request.Form["RecJson"],     //RecJson                             
                            context.Request.Form["trandate"],      //trandate                             
                            context.Request.Form["kind"],          //kind 
                            context.Request.Form["JITJson"] //JITJson   
                            );
                        break;
                    case "UpdateRec":       //修改
                        UpdateRec(context.Request.Form["RecJson"],     //RecJson                             
                            context.Request.Form["trandate"],      //trandate                             
                            context.Request.Form["kind"],          //kind      
                            context.Request.Form["orderNo"],       //orderNo
                            context.Request.Form["JITJson"] //JITJson   
                            );
                        break;
                    case "GetJITRec":       //JIT 查料
                        GetJITRec(context.Request.Form["kind"],     //單據類別                                                       
                            context.Request.Form["item_no"],      //料號                             
                            Convert.ToDecimal(context.Request.Form["pre_qty"].ToString()),          //預計領用量    
                            context.Request.Form["web_seq"]       //序號    
                            );
                        break;
                    case "GetJITRecQuery": //JIT 查詢
                        GetJITRecQuery(context.Request.Form["kind"],     //單據類別                                                       
                            context.Request.Form["web_nbr"],      //料號                                                          
                            context.Request.Form["web_seq"]       //序號    
                            );
                        break;
                    case "GetRecWeb":       // JIT單號查詢
                        GetRecWeb(context.Request.Form["SDate"],   //開始日期
                            context.Request.Form["EDate"]     //結束日期                                                               
                            );
                        break;
                    case "GetWebOrder": // JIT單號細項 
                        GetWebOrder(context.Request.Form["web_nbr"],   // JIT單號
                            context.Request.Form["kind"]);           // 類別
                        break;
                    case "checkclose": // 關帳日比對
                        checkclose(context.Request.Form["Post_date"]);  // //交易日期                                                                               
                        break;
                    case "checkOrderClose":        //是否已關帳
                        checkOrderClose(cont.Request.Form["inv_nbr"]);
                        break;
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Rethrown unchanged so that the Response.End calls in this method end the request
                // instead of being logged and reported as a 500.
                throw;
            }
            catch (Exception ex)
            {
                // Every other failure is logged under the handler's name and then surfaced as HTTP
                // 500, with the exception message as the status description.
                Table.log("Site_Part_rec_ret_inv.ashx", ex.Message);
                throw new HttpException(500, ex.Message);
            }
            // Reached after each action that completes. It ends the response so nothing later in
            // the pipeline adds output.
            context.Response.End();
        }
        /// <summary>
        /// Copies closed and inv_date from the PO result into a new table whose columns are added
        /// without a type, so they hold strings. That lets inv_date be replaced by formatted text.
        /// The client gets a JSON array with one object per row.
        /// </summary>
        public void checkOrderClose(string inv_nbr)
        {
            DataTable dt = new DataTable();
            DataRow dr = null;

            dt.Columns.Add("closed");
            dt.Columns.Add("inv_date");

            DataTable pr = Site_Part_rec_ret_invPO.checkOrderClose(inv_nbr);

            foreach (System.Data.DataRow row in pr.Rows)
            {
                dr = dt.NewRow();
                dr["closed"] = row["closed"];
                // Null and DBNull dates are copied as they are and serialize as null. Any other
                // value is parsed with the server culture and rewritten as year-month-day with a
                // four-digit year.
                dr["inv_date"] = row["inv_date"] == null || row["inv_date"] == DBNull.Value ? row["inv_date"] : DateTime.Parse(row["inv_date"].ToString()).ToString("yyyy-MM-dd");
                dt.Rows.Add(dr);                
            }

            cont.Response.ContentType = "text/plain";
            cont.Response.Write(JsonConvert.SerializeObject(dt));
        }

        /// <summary>
        /// 關帳日比對
        /// </summary>
        private void checkclose(string Post_date)
        {
            cont.Response.ContentType = "text/plain";
            // Writes the PO result exactly as returned. The page decides from that text whether
            // the posting date falls in a closed period.
            cont.Response.Write(Site_Part_rec_ret_invPO.checkclose(Post_date));
        }

        /// <summary>
        /// JIT單號細項內容
        /// </summary>
        private void GetWebOrder(string web_nbr,string kind)
        {
            // The PO method takes kind first, so the two arguments are swapped relative to this
            // method's parameters.
            DataTable webOrder = Site_Part_rec_ret_invPO.GetWebOrder(kind,web_nbr);
            // No rows means nothing is written and the client receives an empty body.
            if (webOrder != null && webOrder.Rows.Count > 0)
            {                
                Data webData = new Data();
                // The four-argument contextShow renders the lines into a table with the id "tbRec"
                // and a 查詢 button on each row.
                contextShow(ref webData.html, webOrder,kind,"tbRec");
                // json holds the table already serialized, so the outer SerializeObject wraps it
                // as a string. The client must parse the json field a second time to get the rows.
                webData.json = JsonConvert.SerializeObject(webOrder); //(HTML 字串, 資料 JSon字串）                                              
                cont.Response.ContentType = "text/plain";
                cont.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(webData));
            }            
        }
        /// <summary>
        /// JIT單號查詢
        /// </summary>
        private void GetRecWeb(string SDate, string EDate)
        {
            // Renders one clickable card per JIT web order in the date range. Clicking a card
            // calls GetWebOrder on the page with that order's number, kind and ERP posting date.
            DataTable webOrders = Site_Part_rec_ret_invPO.GetRecWeb(SDate, EDate);
            
            if (webOrders != null && webOrders.Rows.Count > 0)
            {
      
                StringBuilder webOrderSB = new StringBuilder();
      
                foreach (DataRow dr in webOrders.Rows)
                {
                    // web_nbr and kind are escaped for a JavaScript string inside an HTML
                    // attribute. The date is produced here by yyyy-MM-dd formatting rather than
                    // copied as raw text, and it is empty when the column is DBNull.
                    webOrderSB.AppendFormat
                        (" <div class=\"cntb\"  onclick=\"GetWebOrder('{0}','{1}','{2}');\">",
                        JsAttr(dr["web_nbr"].ToString().Trim()),
                        JsAttr(dr["kind"].ToString().Trim()),
                        dr["erp_posted_date"] == DBNull.Value ? "" : Convert.ToDateTime(dr["erp_posted_date"].ToString()).ToString("yyyy-MM-dd")
                        );
                    webOrderSB.AppendFormat
                        (
                        "    <table border=\"1\" cellpadding=\"5\" cellspacing=\"0\" style=\"width: 100%;\"> "
                        )
                        .Append
                        (
                            "             <tr>"
                        )
                        .Append
                        (
                            "               <td class='cnhead'>類別</td> "
                        );
                        // Only TR04 and TR03 add a value cell after the 類別 header. A row of any
                        // other kind gets the header cell alone.
                        if(dr["kind"].ToString().Trim()=="TR04")
                        {
                            //退料
                            webOrderSB.AppendFormat
                                (
                                    "         <td >{0}(現場退料)</td> ",
                                    dr["kind"]
                                );
                        }

                        if (dr["kind"].ToString().Trim() == "TR03")
                        {
                            //領料
                            webOrderSB.AppendFormat
                                (
                                    "         <td >{0}(現場領料)</td> ",
                                    dr["kind"]
                                );
                        }

                        // modify_date and posted_date go through HtmlText, so they show in the
                        // server culture's default format, unlike erp_posted_date. posted_user is
                        // shown only when posted_flag is not DBNull.
                        webOrderSB
                        .Append
                        (
                            "               <td class='cnhead'>Web單號</td> "
                        )
                        .AppendFormat
                        (
                            "         <td >{0}</td> ",
                            HtmlText(dr["web_nbr"])
                        )
                        .Append
                        (
                            "             </tr>"
                        )
                        .Append
                        (
                            "             <tr>"
                        )
                        .Append
                        (
                            "               <td class='cnhead'>修改者</td> "
                        )
                        .AppendFormat
                        (
                            "         <td >{0}</td> ",
                            HtmlText(dr["modifier"])
                        )
                        .Append
                        (
                            "               <td class='cnhead'>ERP過帳日期</td> "
                        )
                        .AppendFormat
                        (
                            "         <td >{0}</td> ",
                            dr["erp_posted_date"] == DBNull.Value ? "" : Convert.ToDateTime(dr["erp_posted_date"].ToString()).ToString("yyyy-MM-dd")
                        )
                        .Append
                        (
                            "             </tr>"
                        )
                        .Append
                        (
                            "             <tr>"
                        )
                        .Append
                        (
                            "               <td class='cnhead'>建立日期</td> "
                        )
                        .AppendFormat
                        (
                            "         <td >{0}</td> ",
                            dr["modify_date"] == DBNull.Value ? "" : HtmlText(dr["modify_date"])
                        )
                        .Append
                        (
                            "               <td class='cnhead'>是否過帳</td> "
                        )
                        .AppendFormat
                        (
                            "         <td >{0}</td> ",
                            HtmlText(dr["posted_flag"])
                        )
                        .Append
                        (
                            "             </tr>"
                        )
                        .Append
                        (
                            "             <tr>"
                        )
                        .Append
                        (
                            "               <td class='cnhead'>過帳者</td> "
                        )
                        .AppendFormat
                        (
                            "         <td >{0}</td> ",
                            dr["posted_flag"] == DBNull.Value ? "" : HtmlText(dr["posted_user"])
                        )
                        .Append
                        (
                            "               <td class='cnhead'>過帳日期</td> "
                        )
                        .AppendFormat
                        (
                            "         <td >{0}</td> ",
                            HtmlText(dr["posted_date"])
                        )
                        .Append
                        (
                            "             </tr>"
                        )
                        .Append
                        (
                        "          </table> "
                        )
                        .Append
                        (
                        "       </div> "
                        );                    
                }
                // The body stays empty when the query returned no rows.
                cont.Response.ContentType = "text/plain";
                cont.Response.Write(webOrderSB.ToString());
            }
        }
       
        /// <summary>
        /// JIT 訂單sqL HTML
        /// </summary>
        /// <param name="html"></param>
        /// <param name="dt"></param>
        private void JITRecHTML(string kind, ref StringBuilder html, DataTable dt)
        {
            // Writes one card per row. Only TR03 and TR04 produce output, and for any other kind
            // html is left unchanged.
            if (kind == "TR03")
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // The card key is rec_nbr and rec_seq trimmed and joined with no separator;
                    // for example "R001" and "2" give "R0012". Every element id in the card ends
                    // with this key, as in trans_qty_R0012.
                    string rawId = dr["rec_nbr"].ToString().Trim() + dr["rec_seq"].ToString().Trim();
                    // Two encodings of the same key: id for HTML attribute values, and idJs for
                    // the string literal inside the onclick handler.
                    string id = HttpUtility.HtmlEncode(rawId);
                    string idJs = JsAttr(rawId);
                    //cntb開始
                    html.AppendFormat("<div class=\"cntb\" id=\"{0}\" >", id);

                    html.AppendFormat(" <div> <div class='eAIbutton' > ");
                    // The checkbox passes the card key to JITbtn, and the label's for attribute
                    // points at the same JITcbx_ id.
                    html.AppendFormat("     <input id='JITcbx_{0}' type='checkbox' onclick=\"JITbtn('{1}');\"> ", id, idJs);
                    html.AppendFormat("     <label class='eAIcheckbox' for='JITcbx_{0}'>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;</label>", id);
                    html.AppendFormat("  </div></div>");
                    //table開始
                    html.Append("        <table border=\"1\" cellpadding=\"5\" cellspacing=\"0\" style=\"width: 100%;\">");
                    //第一列
                    html.Append("           <tr> ");
                    html.Append("               <td class='cnhead'>收料日期</td>");
                    html.AppendFormat("         <td > <span id=\"rec_date_{0}\">{1}</span></td>", id, Convert.ToDateTime(dr["rec_date"].ToString()).ToString("yyyy-MM-dd"));
                    html.AppendFormat("         <td class='cnhead'>供應商</td>");
                    html.AppendFormat("         <td > <span id=\"vendor_id_{0}\">{1}</span></td>", id, HtmlText(dr["vendor_id"]));
                    html.Append("           </tr> ");
                    //第二列
                    html.Append("           <tr> ");
                    html.Append("               <td class='cnhead'>收料單號</td>");
                    // The rec_nbr and rec_seq shown on screen are joined by an underscore, while
                    // the element key joins them with nothing.
                    html.AppendFormat("         <td> <span id=\"rec_nbr_{0}\">{1}</span>_<span id=\"rec_seq_{0}\">{2}</span></td>", id, HtmlText(dr["rec_nbr"]), HtmlText(dr["rec_seq"]));
                    html.AppendFormat("         <td class='cnhead'>實核數量</td>");
                    // The only editable field is a number input with the id trans_qty_{key}. It is
                    // preset with three decimals, so 4 becomes "4.000".
                    html.AppendFormat("         <td > <input style=' font-size:16px' type='number' id=\"trans_qty_{0}\" value=\"{1}\"> <span id=\"item_unit_{0}\">{2}</span></td>", id, Convert.ToDecimal(dr["trans_qty"].ToString()).ToString("0.000"), HtmlText(dr["item_unit"]));
                    html.Append("           </tr> ");
                    //第三列
                    html.Append("           <tr> ");
                    html.AppendFormat("         <td class='cnhead'>料品名稱</td>");
                    html.AppendFormat("         <td> <span id=\"item_name_{0}\">{1}</span></td>", id, HtmlText(dr["item_name"]));
                    html.AppendFormat("         <td class='cnhead'>在檢數量</td>");
                    html.AppendFormat("         <td> <span id=\"iqc_qty_{0}\">{1}</span></td>", id, HtmlText(dr["iqc_qty"]));
                    html.Append("           </tr> ");
                    //第四列
                    html.Append("           <tr> ");
                    html.AppendFormat("         <td class='cnhead'>料品規格</td>");
                    html.AppendFormat("         <td> <span id=\"item_spk_{0}\">{1}</span></td>", id, HtmlText(dr["item_spk"]));
                    html.AppendFormat("         <td class='cnhead'>料品代號</td>");
                    html.AppendFormat("         <td> <span id=\"item_no_{0}\">{1}</span></td>", id, HtmlText(dr["item_no"]));
                    html.Append("           </tr> ");
                    //第五列
                    html.Append("           <tr> ");
                    html.AppendFormat("         <td class='cnhead'>批號</td>");
                    html.AppendFormat("         <td> <span id=\"lot_nbr_{0}\">{1}</span></td>", id, HtmlText(dr["lot_nbr"]));
                    html.AppendFormat("         <td class='cnhead'>廠庫代號</td>");
                    html.AppendFormat("         <td> <span id=\"stockroom_{0}\">{1}</span></td>", id, HtmlText(dr["stockroom"]));
                    html.Append("           </tr> ");
                    //第六列
                    html.Append("           <tr> ");
                    html.AppendFormat("         <td class='cnhead'>儲位代號</td>");
                    html.AppendFormat("         <td> <span id=\"loc_no_{0}\">{1}</span></td>", id, HtmlText(dr["loc_no"]));
                    html.AppendFormat("         <td class='cnhead'>收料數量</td>");
                    html.AppendFormat("         <td> <span id=\"pre_qty_{0}\">{1}</span></td>", id, HtmlText(dr["pre_qty"]));
                    html.Append("           </tr> ");

                    //table結束
                    html.Append("         </table> ");
                    //cnt結束
                    html.Append("       </div> ");
                }
            }

            // The TR04 card uses 驗收 (inspection) labels and puts the quantity input in the first
            // row.
            if (kind == "TR04")
            {
                foreach (DataRow dr in dt.Rows)
                {
                    string rawId = dr["rec_nbr"].ToString().Trim() + dr["rec_seq"].ToString().Trim();
                    string id = HttpUtility.HtmlEncode(rawId);
                    string idJs = JsAttr(rawId);
                    //cntb開始
                    html.AppendFormat("<div class=\"cntb\" id=\"{0}\" >", id);

                    html.AppendFormat(" <div> <div class='eAIbutton' > ");
                    html.AppendFormat("     <input id='JITcbx_{0}' type='checkbox' onclick=\"JITbtn('{1}');\"> ", id, idJs);
                    html.AppendFormat("     <label class='eAIcheckbox' for='JITcbx_{0}'>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;</label>", id);
                    html.AppendFormat("  </div></div>");
                    //table開始
                    html.Append("        <table border=\"1\" cellpadding=\"5\" cellspacing=\"0\" style=\"width: 100%;\">");
                    //第一列
                    html.Append("           <tr> ");
                    html.Append("               <td class='cnhead'>驗收日期</td>");
                    html.AppendFormat("         <td > <span id=\"rec_date_{0}\">{1}</span></td>", id, Convert.ToDateTime(dr["rec_date"].ToString()).ToString("yyyy-MM-dd"));
                    html.AppendFormat("         <td class='cnhead'>實核數量</td>");
                    html.AppendFormat("         <td > <input style=' font-size:16px' type='number' id=\"trans_qty_{0}\" value=\"{1}\"> <span id=\"item_unit_{0}\">{2}</span></td>", id, Convert.ToDecimal(dr["trans_qty"].ToString()).ToString("0.000"), HtmlText(dr["item_unit"]));
                    html.Append("           </tr> ");
                    //第二列
                    html.Append("           <tr> ");
                    html.Append("               <td class='cnhead'>驗收單號</td>");
                    html.AppendFormat("         <td> <span id=\"rec_nbr_{0}\">{1}</span>_<span id=\"rec_seq_{0}\">{2}</span></td>", id, HtmlText(dr["rec_nbr"]), HtmlText(dr["rec_seq"]));
                    html.AppendFormat("         <td class='cnhead'>驗收數量</td>");
                    html.AppendFormat("         <td> <span id=\"pre_qty_{0}\">{1}</span></td>", id, HtmlText(dr["pre_qty"]));
                    html.Append("           </tr> ");
                    //第三列
                    html.Append("           <tr> ");
                    html.AppendFormat("         <td class='cnhead'>料品代號</td>");
                    html.AppendFormat("         <td> <span id=\"item_no_{0}\">{1}</span></td>", id, HtmlText(dr["item_no"]));
                    html.AppendFormat("         <td class='cnhead'>廠庫代號</td>");
                    html.AppendFormat("         <td> <span id=\"stockroom_{0}\">{1}</span></td>", id, HtmlText(dr["stockroom"]));
                    html.Append("           </tr> ");
                    //第四列
                    html.Append("           <tr> ");
                    html.AppendFormat("         <td class='cnhead'>料品名稱</td>");
                    html.AppendFormat("         <td> <span id=\"item_name_{0}\">{1}</span></td>", id, HtmlText(dr["item_name"]));
                    html.AppendFormat("         <td class='cnhead'>批號</td>");
                    html.AppendFormat("         <td> <span id=\"lot_nbr_{0}\">{1}</span></td>", id, HtmlText(dr["lot_nbr"]));
                    html.Append("           </tr> ");
                    //第五列
                    html.Append("           <tr> ");
                    html.AppendFormat("         <td class='cnhead'>料品規格</td>");
                    html.AppendFormat("         <td> <span id=\"item_spk_{0}\">{1}</span></td>", id, HtmlText(dr["item_spk"]));
                    html.AppendFormat("         <td class='cnhead'>儲位代號</td>");
                    html.AppendFormat("         <td> <span id=\"loc_no_{0}\">{1}</span></td>", id, HtmlText(dr["loc_no"]));
                    html.Append("           </tr> ");

                    // This hidden row keeps the iqc_qty_ and vendor_id_ spans in the TR04 card. As
                    // a result both kinds emit the same fourteen element ids, only in a different
                    // order and visibility.
                    html.Append("           <tr style='display:none;'> ");
                    html.AppendFormat("         <td class='cnhead'>驗收數量</td>");
                    html.AppendFormat("         <td> <span id=\"iqc_qty_{0}\">{1}</span></td>", id, HtmlText(dr["iqc_qty"]));
                    html.AppendFormat("         <td class='cnhead'>供應商</td>");
                    html.AppendFormat("         <td > <span id=\"vendor_id_{0}\">{1}</span></td>", id, HtmlText(dr["vendor_id"]));
                    html.Append("           </tr> ");

                    //table結束
                    html.Append("         </table> ");
                    //cnt結束
                    html.Append("       </div> ");
                }
            }
        }
        //JIT 查詢
        private void GetJITRecQuery(string kind, string web_nbr, string web_seq)
        {
            // Loads saved JIT lines for one web order number and sequence. It returns bare card
            // HTML, with no JSON and no re-spreading of quantities, unlike GetJITRec.
            DataTable po = Site_Part_rec_ret_invPO.GetJITRecQuery(kind, web_nbr, web_seq);
            StringBuilder html = new StringBuilder();
            // Writes nothing when there are no rows or the PO returns null.
            if (po != null && po.Rows.Count > 0)
            {
                JITRecHTML(kind,ref html, po);
                cont.Response.ContentType = "text/plain";
                cont.Response.Write(html.ToString());
            }
        }
        /// <summary>
        /// 查詢料號(JIT 查料)
        /// </summary>
        /// <param name="kind"></param>
        private void GetJITRec(string kind, string item_no, decimal pre_qty,string web_seq) //930104
        {
            // Fetches candidate lines for the item and sequence, then spreads the requested
            // quantity pre_qty over them in the order the PO returned them.
            DataTable po = Site_Part_rec_ret_invPO.GetJITRec(kind, item_no, web_seq);

            StringBuilder html = new StringBuilder();
            string qtyColumn = "";
            // TR04 takes the available amount from pre_qty and TR03 from iqc_qty. Only these two
            // kinds choose a column.
            if (kind == "TR04")
            {
                qtyColumn = "pre_qty";
            }
            if (kind == "TR03")
            {
                qtyColumn = "iqc_qty";
            }

            // Greedy allocation. Example with a request of 10 and rows holding 6, 7 and 3: the
            // first row gets 6 (10 left 4), the second gets 4 because 7 > 4 (left 0), and the
            // third gets 0. Once the remainder reaches 0, every later row gets 0.
            foreach (DataRow dr in po.Rows) //930104
            {                
                if (Convert.ToDecimal(dr[qtyColumn].ToString()) > pre_qty)
                {
                    dr["trans_qty"] = pre_qty;
                    pre_qty = 0;
                }
                else
                {
                    dr["trans_qty"] = dr[qtyColumn];
                    pre_qty = pre_qty - Convert.ToDecimal(dr[qtyColumn].ToString());
                }
            }
        
            // The JSON sent back includes the trans_qty values just set, so it matches the preset
            // inputs in the HTML.
            if (po != null && po.Rows.Count > 0)
            {
                JITRecHTML(kind,ref html, po);
                Data poWebData = new Data();
                poWebData.html = html.ToString();
                poWebData.json = JsonConvert.SerializeObject(po); //(HTML 字串, 資料 JSon字串）                                              
                cont.Response.ContentType = "text/plain";
                cont.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(poWebData));
            }
        }
        //儲存
        private void SaveRec(string recJson, //收料單 Json物件                          
                             string trandate,
                             string kind, //單據種類
                             string JITJson
            )
        {            
            System.Data.DataTable dt_rec = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Data.DataTable>(recJson);
            System.Data.DataTable JIT_rec = new System.Data.DataTable();
            // The literal text "null" means there are no JIT lines. In that case an empty
            // DataTable is passed on instead of deserializing.
            if (JITJson != "null")
            {
                JIT_rec = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Data.DataTable>(JITJson);
            }
            
            cont.Response.ContentType = "text/plain";
            // The session's Acunt value is passed as the acting user. The PO result is written as
            // it is, not serialized.
            cont.Response.Write(LanveNo.M.Pur.BO.Site_Part_rec_ret_invPO.SaveRec(dt_rec, trandate, kind, (string)cont.Session["Acunt"],JIT_rec));
        }
        //修改
        private void UpdateRec(string recJson, //收料單 Json物件                          
                             string trandate,
                             string kind, //單據種類
                             string orderNo, //單號
                             string JITJson
            )
        {
            DataTable dt_rec = JsonConvert.DeserializeObject<DataTable>(recJson);
            DataTable JIT_rec = new DataTable();
            // Same "null" convention as in SaveRec.
            if (JITJson != "null")
            {
                JIT_rec = Newtonsoft.Json.JsonConvert.DeserializeObject<DataTable>(JITJson);
            }
            cont.Response.ContentType = "text/plain";
            // Unlike SaveRec, the PO result is serialized to JSON before it is written.
            cont.Response.Write(JsonConvert.SerializeObject(LanveNo.M.Pur.BO.Site_Part_rec_ret_invPO.UpdateRec(dt_rec, trandate, kind, (string)cont.Session["Acunt"], orderNo, JIT_rec)));
        }
        /// <summary>
        /// 檢查是否足夠領料(JIT 不用,JIT是庫存為0 在去查找)
        /// </summary>                            
        private void checktrans_qty(string item_no,
                                    string trans_qty,
                                    string stockroom,
                                    string loc_no,
                                    string lot_nbr
            )
        {
            decimal iv_on_hand = 0;
            decimal out_qty = 0;
            // On-hand quantity for the exact item, stockroom, location and lot combination.
            iv_on_hand = LanveNo.M.Pur.BO.Site_Part_rec_ret_invPO.checktrans_qty(item_no, stockroom, loc_no, lot_nbr);
            // If trans_qty does not parse, out_qty stays 0, so the check below passes and no
            // message is written.
            decimal.TryParse(trans_qty, out out_qty);
            string msg = "";
            // An empty body means the quantity is acceptable. For example, a request of 15 against
            // 12 on hand writes "領料量15 不可> 庫存在手量12 !!".
            if (out_qty > iv_on_hand)
            {
                msg = string.Format("領料量{0} 不可> 庫存在手量{1} !!", out_qty, iv_on_hand);
            }
            cont.Response.ContentType = "text/plain";
            cont.Response.Write(msg);
        }          
        /// <summary>
        /// 檢料結果查詢
        /// </summary>
        /// <param name="kind"></param>
        private void GetRec(string id, string kind, string tableId, string SDate,string EDate,string SOrder,string EOrder, string CheckBoxFun, string ButtonFun,string EndIndex)
        {
            // Loads lines for the kind within the date range and the order-number range. The
            // quantities are adjusted before rendering.
            DataTable po = Site_Part_rec_ret_invPO.GetRec(kind, SDate, EDate, SOrder, EOrder);
            decimal iv_on_hand = 0;
            foreach (DataRow dr in po.Rows)
            {
                // Rows flagged naj_jit_yn = Y that sit in the JIT stockroom start with a quantity
                // of 0. The JIT quantity is chosen later through GetJITRec.
                if (dr["naj_jit_yn"].ToString().Trim() == "Y" && dr["stockroom"].ToString().Trim() == "JIT")
                {
                    dr["trans_qty"] = "0";
                }
                else
                {
                    // For issues (TR03), each row's quantity is lowered to the stock on hand at
                    // its location. For example, a requested 20 with 8 on hand becomes 8. Returns
                    // (TR04) are not capped.
                    if (kind == "TR03")
                    {
                        iv_on_hand = LanveNo.M.Pur.BO.Site_Part_rec_ret_invPO.checktrans_qty(dr["item_no"].ToString().Trim(),
                            dr["stockroom"].ToString().Trim(), dr["loc_no"].ToString().Trim(), dr["lot_nbr"].ToString().Trim());
                        if (iv_on_hand < decimal.Parse(dr["trans_qty"].ToString()))
                        {
                            dr["trans_qty"] = iv_on_hand;
                        }
                    }
                }
            }
            if (po != null && po.Rows.Count > 0)
            {
                Data poData = new Data();
                // Query is false, so the table gets the caller's checkbox and 更改 button handlers
                // and a paging index taken from EndIndex.
                contextShow(ref poData.html, po, kind, tableId , CheckBoxFun,ButtonFun,EndIndex,false);//(dt,kind,table id , option 檢查CheckBox,鍵函數,結束Index)
                poData.json = JsonConvert.SerializeObject(po); //(HTML 字串, 資料 JSon字串）                                              
                cont.Response.ContentType = "text/plain";
                cont.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(poData));
            }
        }
        private void Queryinv(string TableID, string kind, string SDate, string Edate, string SDept, string EDept, string KeyList)
        {
            // Uses the GetRec overload that also takes a department range and KeyList. The JIT
            // rows are zeroed below, but no stock cap is applied.
            DataTable po = Site_Part_rec_ret_invPO.GetRec(kind, SDate, Edate, SDept, EDept, KeyList);
            foreach (DataRow dr in po.Rows)
            {
                if (dr["naj_jit_yn"].ToString().Trim() == "Y" && dr["stockroom"].ToString().Trim() == "JIT")
                {
                    dr["trans_qty"] = "0";
                }
            }
            if (po != null && po.Rows.Count > 0)
            {
                Data poData = new Data();
                // Query is true: each checkbox calls checkBoxSub(id), there is no button and no
                // paging index, and only the HTML is written, with no JSON.
                contextShow(ref poData.html, po, kind, TableID," checkBoxSub(id)","", null,true);//(dt,kind,table id , option 檢查CheckBox,鍵函數,結束Index)                
                cont.Response.ContentType = "text/plain";
                cont.Response.Write(poData.html);
            }
        }
        private void QueryOrder(string TotxtID, string kind, string SOrderNo, string EOrderNo, string Sdate, string Edate)
        {
            // The PO method takes the dates before the order-number range, which is the reverse of
            // this method's parameter order.
            DataTable po = Site_Part_rec_ret_invPO.GetOrderList(kind, Sdate, Edate, SOrderNo, EOrderNo);
            if (po != null && po.Rows.Count > 0)
            {
                StringBuilder poSB = new StringBuilder();
                // A jQuery Mobile list-divider item acts as the column header for the list items
                // below.
                poSB.Append("       <li data-role=\"list-divider\"> ");
                poSB.Append("         <table style='width:100%'> ");
                poSB.Append("          <tr>  ");
                poSB.Append("            <td style='width:50%'>單據號碼</td> ");
                poSB.Append("            <td style='width:50%'>交易日期</td> ");
                poSB.Append("          </tr> ");
                poSB.Append("         </table> ");
                poSB.Append("       </li> ");

                foreach (DataRow dr in po.Rows)
                {
                    // Tapping an item copies its inv_nbr into the textbox whose id came in as
                    // TotxtID. It then empties #lstDeptItem and returns to the previous page with
                    // $.mobile.back().
                    poSB.AppendFormat(" <li onclick=\"$('#{0}').val('{1}');", JsAttr(TotxtID), JsAttr(dr["inv_nbr"].ToString().Trim()));
                    poSB.AppendFormat("    $('#lstDeptItem').empty(); ");
                    poSB.AppendFormat(" $.mobile.back();\">");
                    poSB.AppendFormat("      <table style='width:100%'><tr>");
                    poSB.AppendFormat("        <td style='width:50%'>{0}</td> ", HtmlText(dr["inv_nbr"].ToString().Trim()));
                    // inv_date is parsed with the server culture and shown as yyyy-MM-dd.
                    poSB.AppendFormat("        <td style='width:50%'>{0}</td> ", Convert.ToDateTime(dr["inv_date"].ToString().Trim()).ToString("yyyy-MM-dd"));
                    poSB.Append("       </tr></table></li>");
                }
                                
                cont.Response.ContentType = "text/plain";
                cont.Response.Write(poSB.ToString());
            }
        }
        /// <summary>
        /// Builds the column layout for a list of issue or return lines and hands it to Table,
        /// which either creates a new table or appends rows, depending on Query and endIndex.
        /// </summary>
        private void contextShow(ref string html, DataTable dt, string kind, string tableId, string checkboxFun, string buttonFun, string endIndex, bool Query)
        {
            string name = "";
            // The first column's label depends on the kind. For any kind other than TR03 or TR04
            // it stays empty.
            if (kind == "TR03")
            {//領料
                name = "領料單號";
            }
            if (kind == "TR04")
            {//退料
                name = "退料單號";
            }
            //欄位設定(顯示欄位名稱,欄位(對照Json物件欄位),佔整體比例) 主KEY 20180821
            string[,] key = {

                            {name,"inv_nbr","23%"},                         
                            {"序號","inv_seq","7%"},
                            {"料品名稱","item_name","30%"},
                            {"廠庫","stockroom","10%"},
                            {"批號","lot_nbr","15%"},
                            {"JIT料號","naj_jit_yn","15%"}                                              

             };
            // key and data rows pair up by position, and each triple holds a label, a column name
            // and a width. The widths in each set add up to 23+7+30+10+15+15 = 100%.
            string[,] data = {
                            {"料品代號","item_no","23%"},
                            {"單位","item_unit","7%"},
                            {"料品規格","item_spk","30%"},
                            {"儲位","loc_no","10%"},
                            {"預計數量","naj_pre_qty","15%"},
                            {"實核數量","trans_qty","15%"}
                                                           
            };
            //主KEYJson欄位上傳跟隨撈取資料(欄位對照JSON名稱)
            string[] ids = { "inv_nbr", "inv_seq" };
            // Each pair holds the header label first and the client-side handler second.
            string[] checkbox = { "&nbsp;&nbsp;", checkboxFun };
            string[] button = { "更改", buttonFun };
            //查詢
            if (Query != true)
            {
                //公用動態表格產生器
                int end = int.Parse(endIndex);
                // The next index is endIndex plus one, left-padded to endIndex's length. "000"
                // builds a new table starting at "001", and "005" appends rows starting at "006".
                html = end == 0 ? Table.CreateTable(dt, key, data, ids, tableId, (end + 1).ToString().PadLeft(endIndex.Length, '0'), checkbox, button, true) :
                                   Table.CreateRows(dt, key, data, ids, tableId, (end + 1).ToString().PadLeft(endIndex.Length, '0'), checkbox, button, true);
            }
            else
            {
                //公用動態表格產生器
                html = Table.CreateTable(dt, key, data, ids, tableId, "", checkbox, null,true);
            }

        }      
        /// <summary>
        /// A read-only layout used by GetWebOrder. It has the same columns as the other overload,
        /// no checkbox handler, and a 查詢 button per row.
        /// </summary>
        private void contextShow(ref string html, DataTable dt,string kind,string tableId)
        {
            string name = "";
            if(kind=="TR03"){//領料
                name = "領料單號";
            }
            if(kind=="TR04"){//退料
                name = "退料單號";
            }
            //欄位設定(顯示欄位名稱,欄位(對照Json物件欄位),佔整體比例) 主KEY 20180821
            string[,] key = {

                            {name,"inv_nbr","23%"},                         
                            {"序號","inv_seq","7%"},
                            {"料品名稱","item_name","30%"},
                            {"廠庫","stockroom","10%"},
                            {"批號","lot_nbr","15%"},
                            {"JIT料號","naj_jit_yn","15%"}                                              

             };
            string[,] data = {
                            {"料品代號","item_no","23%"},
                            {"單位","item_unit","7%"},
                            {"料品規格","item_spk","30%"},
                            {"儲位","loc_no","10%"},
                            {"預計數量","naj_pre_qty","15%"},
                            {"實核數量","trans_qty","15%"}
                                                           
            };
            //主KEYJson欄位上傳跟隨撈取資料(欄位對照JSON名稱)
            string[] ids = {"inv_nbr","inv_seq"};
            string[] checkbox = { "&nbsp;&nbsp;", "" };
            // The {0} in the handler is passed on to Table.CreateTable without being formatted
            // here.
            string[] button = { "查詢", "buttonSub(\"{0}\")" };

            //公用動態表格產生器
            html = Table.CreateTable(dt, key, data, ids,tableId,checkbox,button);
        }

        /// <summary>
        /// Convert.ToString turns null and DBNull into an empty string, so missing values render as
        /// empty cells. The result is HTML-encoded for element text.
        /// </summary>
        private static string HtmlText(object value)
        {
            return HttpUtility.HtmlEncode(Convert.ToString(value));
        }

        /// <summary>
        /// The value is escaped first for a JavaScript string literal and then for HTML, because
        /// the browser HTML-decodes an attribute value before running it as script. Reversing the
        /// order would not produce the same protection.
        /// </summary>
        private static string JsAttr(string value)
        {
            return HttpUtility.HtmlEncode(HttpUtility.JavaScriptStringEncode(value));
        }

        /// <summary>
        /// False makes ASP.NET create a new instance for each request, which the per-request cont
        /// field relies on.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// Payload for responses that need both rendered HTML and the raw rows. Newtonsoft writes
        /// it as an object with json and html properties.
        /// </summary>
        private class Data
        {
            public string json;
            public string html;
        }
    }
}
