/*
 * An ASP.NET handler that answers AJAX posts for receiving subcontracted goods. It reads the
 * posted FunType field, runs the matching private method, and that method calls ReceiveSubPO to
 * query pending order lines or to save or update receipts. Results go back as text/plain: HTML
 * list or table fragments, raw JSON, or a Data object that carries both the HTML and the row JSON.
 * The request context is stored in the cont field before dispatch, and every private method writes
 * through that field, so it must be set before any of them runs.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Data;
using LanveNo.M.Pur.BO;
using dorteRo.M.BO;
using System.Web.Security;
using Newtonsoft.Json;

namespace LanveNo.M.Pur.ashx
{
    public class ReceiveSub : IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// Holds the current request's context for the helper methods. IsReusable returns false, so
        /// an instance is not shared between requests and this field only ever holds one request.
        /// </summary>
        HttpContext cont;
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                // Response.End throws ThreadAbortException and stops the request here. A post
                // without FunType, or one made without a logged-in User in session, therefore gets
                // an empty body.
                if (context.Request.Form["FunType"] == null) { context.Response.End(); }
                dorteRo.BO.UserAuth.KeepSessionLife();
                if (context.Session["User"] == null) { context.Response.End(); }

                cont = context;
                switch (context.Request.Form["FunType"])
                {
                    // DateTime.Parse throws if PlanRecvDate is missing or malformed. The general
                    // catch below then logs the error and turns it into a 500 response.
                    case "QuerySub":
                        QuerySub(context.Request.Form["VendorID"], DateTime.Parse(context.Request.Form["PlanRecvDate"]),
                            context.Request.Form["TableID"], context.Request.Form["KeyList"], context.Request.Form["naj_steel_no"]);
                        break;
                    case "GetRec":
                        GetRec(context.Request.Form["PurIDs"], context.Request.Form["TableID"],
                            context.Request.Form["CheckBoxFun"], context.Request.Form["ButtonFun"], context.Request.Form["EndIndex"]);
                        break;
                    case "AddConfirm":
                        AddConfirm(context.Request.Form["Item"],
                            context.Request.Form["TableID"], context.Request.Form["CheckBoxFun"], context.Request.Form["ButtonFun"],context.Request.Form["EndIndex"]);
                        break;
                    case "getOrderDetailSV11":
                        getOrderDetailSV11(context.Request.Form["rec_nbr"]);
                        break;
                    case "SaveRec":
                        SaveRec(context.Request.Form["RecJson"], context.Request.Form["VendorID"],
                            context.Request.Form["VendorName"], context.Request.Form["naj_offcut_weight"]);
                        break;
                    case "UpdateRec":
                        UpdateRec(context.Request.Form["RecJson"], context.Request.Form["VendorID"],
                            context.Request.Form["VendorName"], context.Request.Form["orderNo"],context.Request.Form["naj_offcut_weight"]);
                        break;
                    case "naj_offcut_share_yn":
                        naj_offcut_share_yn();
                        break;
                    case "Queryso_nbr":
                        Queryso_nbr(context.Request.Form["vendorId"], DateTime.Parse(context.Request.Form["planRecvDate"]), context.Request.Form["keyList"],
                            context.Request.Form["toso_nbr"], context.Request.Form["so_nbr_step"],context.Request.Form["naj_steel_no"]);
                        break;
                    case "Queryso_nbrsub":
                        Queryso_nbrsub(context.Request.Form["vendorId"], DateTime.Parse(context.Request.Form["planRecvDate"]), context.Request.Form["keyList"],
                            context.Request.Form["toso_nbr"], context.Request.Form["so_nbr_step"], context.Request.Form["so_nbr"], context.Request.Form["naj_steel_no"]);
                        break;
                    case "Queryso_nbrData":
                        // Uses the one-argument GetRec overload, which returns the rows as bare
                        // JSON with no HTML.
                        GetRec(context.Request.Form["id"]);
                        break;
                    case "checknaj_bar_qty":
                        checknaj_bar_qty(context.Request.Form["id"]);
                        break;
                }
            } catch (System.Threading.ThreadAbortException) {
                // Response.End, which is called above and inside the dispatch path, raises
                // ThreadAbortException. Rethrowing it untouched keeps a normal end from being
                // logged and reported as a 500 by the catch below.
                throw;
            } catch (Exception ex) {
                Table.log("ReceiveSub.ashx", ex.Message);
                // Every other failure is logged under this handler's name and resent as an HTTP
                // 500 that carries the exception message.
                throw new HttpException(500, ex.Message);
            }
            // Sits outside the try, so its ThreadAbortException is not caught here. A FunType that
            // matches no case falls through to this line and returns an empty body.
            context.Response.End();
        }

        /// <summary>
        /// Same as Queryso_nbr, except that it calls the GetSub overload that also takes so_nbr.
        /// </summary>
        private void Queryso_nbrsub(string vendorID, DateTime planRecvDate, string keyList, string toso_nbr, string so_nbr_step,string so_nbr,string naj_steel_no)
        {
            DataTable dt = ReceiveSubPO.GetSub(vendorID, planRecvDate, keyList,so_nbr,naj_steel_no);
            returnQueryso_nbrHtml(dt, toso_nbr, so_nbr_step);
        }

        private void Queryso_nbr(string vendorID, DateTime planRecvDate, string keyList, string toso_nbr, string so_nbr_step,string naj_steel_no)
        {
            DataTable dt = ReceiveSubPO.GetSub(vendorID, planRecvDate, keyList,naj_steel_no);
            returnQueryso_nbrHtml(dt, toso_nbr, so_nbr_step);
        }

        /// <summary>
        /// Writes one &lt;li&gt; per row. Clicking an item sets the input whose id is toso_nbr to
        /// the row's so_nbr and the input whose id is so_nbr_step to its step. It then fires change
        /// on the first input. When there are no rows, nothing is written and the client gets an
        /// empty body.
        /// </summary>
        private void returnQueryso_nbrHtml(DataTable dt, string toso_nbr, string so_nbr_step)
        {
            if (dt != null && dt.Rows.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (DataRow dr in dt.Rows)
                {
                    // Values placed in the onclick script go through ScriptAttr because they sit
                    // inside a JavaScript string inside a single-quoted attribute. Values shown in
                    // the cells below only need HtmlEncode.
                    sb.Append("         <li><a style='white-space: pre-wrap;'  onclick='")
                        .AppendFormat("          $(\"#{0}\").val(\"{1}\"); $(\"#{2}\").val(\"{3}\"); $(\"#{0}\").change(); ",
                          ScriptAttr(toso_nbr), ScriptAttr(dr["so_nbr"].ToString().Trim()),
                          ScriptAttr(so_nbr_step), ScriptAttr(dr["so_nbr_step"].ToString().Trim()))
                        .Append("'               data-rel='back' href='#'>")
                        .Append("         <table border='0' cellpadding='5' cellspacing='0' style='width:100%'><tr>")
                        .AppendFormat("       <td style='width:50%'><span style='border:1px solid #000000; white-space: nowrap;'>委外單號</span>&nbsp;{0}</td> ", HttpUtility.HtmlEncode(dr["so_nbr"].ToString().Trim()))
                        .AppendFormat("       <td style='width:50%'><span style='border:1px solid #000000; white-space: nowrap;'>項次</span>&nbsp;{0}</td> ", HttpUtility.HtmlEncode(dr["so_nbr_step"].ToString().Trim()))
                        .Append("         </tr><tr> ")
                        .AppendFormat("      <td style='width:50%'><span style='border:1px solid #000000; white-space: nowrap;'>鋼捲號&nbsp;&nbsp;&nbsp;&nbsp;</span>&nbsp;{0}</td> ", HttpUtility.HtmlEncode(dr["naj_steel_no"].ToString().Trim()))
                        .AppendFormat("      <td style='width:50%'><span style='border:1px solid #000000; white-space: nowrap;'>條數</span>&nbsp;{0}</td> ", HttpUtility.HtmlEncode(dr["naj_bar_qty"].ToString().Trim()))
                        .Append("         </tr><tr> ")
                        .AppendFormat("      <td style='width:50%'><span style='border:1px solid #000000; white-space: nowrap;'>料品料號</span>&nbsp;{0}</td> ", HttpUtility.HtmlEncode(dr["item_no"].ToString().Trim()))
                        .AppendFormat("      <td style='width:50%'><span style='border:1px solid #000000; white-space: nowrap;'>單位</span>&nbsp;{0}</td> ", HttpUtility.HtmlEncode(dr["rec_unit"].ToString().Trim()))
                        .Append("         </tr><tr> ")
                        .AppendFormat("      <td style='width:100%' colspan='2'><span style='border:1px solid #000000; white-space: nowrap;'>料品名稱</span>&nbsp;{0}</td> ", HttpUtility.HtmlEncode(dr["item_name"].ToString().Trim()))
                        .Append("         </tr><tr> ")
                        .AppendFormat("      <td style='width:100%' colspan='2'><span style='border:1px solid #000000; white-space: nowrap;'>料品規格</span>&nbsp;{0}</td> ", HttpUtility.HtmlEncode(dr["item_spk"].ToString().Trim()))
                        .Append("         </tr><tr> ")
                        .AppendFormat("      <td style='width:50%'><span style='border:1px solid #000000; white-space: nowrap;'>待入量&nbsp;&nbsp;&nbsp;&nbsp;</span>&nbsp;{0}</td> ", HttpUtility.HtmlEncode(dr["cde_wait_qty"].ToString().Trim()))
                        .AppendFormat("      <td style='width:50%'><span style='border:1px solid #000000; white-space: nowrap;'>委外量</span>&nbsp;{0}</td> ", HttpUtility.HtmlEncode(dr["so_qty"].ToString().Trim()))
                        .Append("         </tr></table></a></li>");
                }

                cont.Response.ContentType = "text/plain";
                cont.Response.Write(sb.ToString());
            }            
        }
        /// <summary>
        /// Escapes the value for a JavaScript string first and then for an HTML attribute. The
        /// browser undoes these in reverse order: it decodes the attribute entities first and then
        /// parses the script. A quote in the value therefore ends up escaped inside the script
        /// string, not closing the attribute.
        /// </summary>
        private static string ScriptAttr(string value)
        {
            return HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(value));
        }
        /// <summary>
        /// Passes the shared-offcut setting from ReceiveSubPO straight through as plain text.
        /// </summary>
        private void naj_offcut_share_yn()
        {
            cont.Response.ContentType = "text/plain";
            cont.Response.Write(ReceiveSubPO.naj_offcut_share_yn());
        }
        private void UpdateRec(string recJson,string vendorid,string vendorName,string orderNo,string naj_offcut_weight)
        {
            // RecJson must be a JSON array of objects. Each object becomes one DataTable row. The
            // session Acunt value is passed as the acting account.
            DataTable recJsondt = JsonConvert.DeserializeObject<DataTable>(recJson);
            cont.Response.ContentType = "text/plain";
            // The result of UpdateRec is serialized to JSON, while SaveRec below writes its
            // returned message as-is.
            cont.Response.Write(JsonConvert.SerializeObject(ReceiveSubPO.UpdateRec(recJsondt, vendorid, vendorName, (string)cont.Session["Acunt"], orderNo, naj_offcut_weight)));
        }
        private void SaveRec(string recJson, string vendorId, string vendorName, string naj_offcut_weight)
        {
            DataTable recJsondt = JsonConvert.DeserializeObject<DataTable>(recJson);
            string msg = ReceiveSubPO.SaveRec(recJsondt,vendorId,vendorName, (string)cont.Session["Acunt"], naj_offcut_weight);
            cont.Response.ContentType = "text/plain";
            cont.Response.Write(msg);
        }
        private void QuerySub(string vendorID, DateTime planRecvDate, string tableId,string keyList,string naj_steel_no)
        {
            DataTable dt = ReceiveSubPO.GetSub(vendorID, planRecvDate, keyList,naj_steel_no);

            if (dt != null && dt.Rows.Count > 0)
            {
                // Each header row is label, column name and width. These headers form the first
                // line of each record, and headers2 forms its second line. Each set adds up to
                // 100%: 25+10+40+15+10.
                string[,] headers = {
				    {"委外單號","so_nbr","25%"},
				    {"項次","so_nbr_step","10%"},
				    {"料品名稱","item_name","40%"},
				    {"鋼捲號","naj_steel_no","15%"},
				    {"待入量","cde_wait_qty","10%"}
			    };

                string[,] headers2 = {
                    {"料品代號","item_no","25%"},
				    {"單位","rec_unit","10%"},
				    {"料品規格","item_spk","40%"},
                    {"條數","naj_bar_qty","15%"},
                    {"委外量","so_qty","10%"}
                };

                // so_nbr together with so_nbr_step identifies a row, and both are handed to
                // Table.CreateTable as keys.
                string[] keys = { "so_nbr", "so_nbr_step" };
                string[] attachparams = { "&nbsp;&nbsp;", "" };

                cont.Response.ContentType = "text/plain";
                cont.Response.Write(Table.CreateTable(dt,
                    headers, headers2,
                    keys, tableId, "", attachparams, null, true));
            }            
        }
        /// <summary>
        /// id comes from the PurIDs field. Nothing is written when GetRec finds no rows.
        /// </summary>
        private void GetRec(string id,string tableId,string checkboxFun,string buttonFun,string endIndex)
        {
            DataTable dt = ReceiveSubPO.GetRec(id);
            if (dt != null && dt.Rows.Count > 0) {
                Data d = new Data();
                contextShow(ref d, dt, tableId, checkboxFun, buttonFun, endIndex);
                d.json = JsonConvert.SerializeObject(dt);
                cont.Response.ContentType = "text/plain";
                cont.Response.Write(JsonConvert.SerializeObject(d));
            }
        }
        private void GetRec(string id)
        {
            DataTable dt = ReceiveSubPO.GetRec(id);
            if (dt != null && dt.Rows.Count > 0)
            {
                cont.Response.ContentType = "text/plain";
                cont.Response.Write(JsonConvert.SerializeObject(dt));
            }
        }
        /// <summary>
        /// Writes only the naj_bar_qty value of the first row returned, as plain text. Nothing is
        /// written if no row is found.
        /// </summary>
        public void checknaj_bar_qty(string id)
        {
            string naj_bar_qty = "";
            DataTable dt = ReceiveSubPO.checknaj_bar_qty(id);
            if (dt != null && dt.Rows.Count > 0)
            {
                naj_bar_qty = dt.Rows[0]["naj_bar_qty"].ToString();
                cont.Response.ContentType = "text/plain";
                cont.Response.Write(naj_bar_qty);
            }
        }
        private void AddConfirm(string item, string tableId, string checkboxFun, string buttonFun, string endIndex)
        {
            Data d = new Data();
            // The posted Item is a single JSON object. Wrapping it in brackets turns it into an
            // array so that it deserializes as a one-row table, for example {"so_nbr":"A"} becomes
            // [{"so_nbr":"A"}].
            DataTable dt = JsonConvert.DeserializeObject<DataTable>(string.Format("[{0}]", item));
            
            contextShow(ref d, dt, tableId, checkboxFun, buttonFun, endIndex);
            d.json = JsonConvert.SerializeObject(dt);
            cont.Response.ContentType = "text/plain";
            cont.Response.Write(JsonConvert.SerializeObject(d));
        }
        private void getOrderDetailSV11(string rec_nbr)
        {
            DataTable dt = ReceiveSubPO.getOrderDetailOrder(rec_nbr);
            if (dt != null && dt.Rows.Count > 0)
            {
                Data d = new Data();
                // Uses the fixed table id tbRec and script templates with a {0} placeholder. It
                // passes olddata as true, so the empty endIndex is never parsed and the whole
                // table is built at once.
                contextShow(ref d, dt, "tbRec", "checkBoxSub(\"{0}\")", "buttonSub(\"{0}\")", "",true);
                d.json = JsonConvert.SerializeObject(dt);
                cont.Response.ContentType = "text/plain";
                cont.Response.Write(JsonConvert.SerializeObject(d));
            }                
        }
        /// <summary>
        /// Defaults olddata to false, which is the path that numbers rows from endIndex.
        /// </summary>
        private void contextShow(ref Data d, DataTable dt,string tableId,string checkboxFun,string buttonFun,string endIndex)
        {
            contextShow(ref d, dt, tableId, checkboxFun, buttonFun, endIndex,false);
        }
        private void contextShow(ref Data d, DataTable dt, string tableId, string checkboxFun, string buttonFun, string endIndex,bool olddata)
        {
            // These are the same columns as QuerySub's, plus a warehouse column and, in headers2,
            // offcut share and location. The last column here is labelled as the accepted quantity
            // but still reads cde_wait_qty.
            string[,] headers = {
				{"委外單號","so_nbr","20%"},
				{"項次","so_nbr_step","8%"},
				{"料品名稱","item_name","35%"},
				{"鋼捲號","naj_steel_no","15%"},
                { "廠庫", "fin_ware", "7%" },
                { "驗收量","cde_wait_qty","10%"}
			};

            string[,] headers2 = {
                {"料品代號","item_no","20%"},
				{"單位","rec_unit","8%"},
				{"料品規格","item_spk","35%"},
                {"條數","naj_bar_qty","5%"},
                {"邊料分攤","naj_offcut_share","10%"},
                {"儲位","loc_no","7%"},
                {"委外量","so_qty","10%"}
            };

            string[] keys = { "so_nbr", "so_nbr_step" };
            string[] attachparams = { "&nbsp;&nbsp;", checkboxFun };
            // Adds a button labelled with its caption text, whose click runs buttonFun.
            string[] buttonparams = { "更改", buttonFun };
            if (olddata)
            {
                d.html = Table.CreateTable(dt, headers, headers2, keys,
                    tableId, attachparams, buttonparams, true);
            }
            else
            {
                // endIndex is the client's last row number, and its length sets the width of the
                // zero padding. For "000", the index becomes 1 and a new table is built starting
                // at "001". For "003", the index becomes 4 and rows numbered from "004" are built
                // for appending. int.Parse throws on an empty or missing endIndex, which ends as a
                // 500.
                int index = int.Parse(endIndex);
                d.html = (index == 0) ? Table.CreateTable(dt, headers, headers2, keys,
                    tableId, (++index).ToString().PadLeft(endIndex.Length, '0'), attachparams, buttonparams, true)
                : Table.CreateRows(dt, headers, headers2, keys, tableId,
                    (++index).ToString().PadLeft(endIndex.Length, '0'), attachparams, buttonparams, true);
            }
        }
        /// <summary>
        /// Returning false makes ASP.NET create a new instance for each request, which the
        /// per-request cont field depends on.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Shape of the JSON sent back by the table-building actions: html is the rendered fragment
        /// and json is the same rows serialized. Message is not assigned anywhere in this handler.
        /// </summary>
        private class Data
        {
            public string json;
            public string html;
            public string Message;
        }
    }
}
