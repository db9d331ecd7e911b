/*
 * Serves the outsourced-purchase direct-storage page of a session-based web app: every request
 * posts a FunType that picks one private method, which loads rows through DirectstorageSubPO and
 * writes either an HTML fragment, a raw JSON table or a serialized Data object back as text/plain.
 * The request context is kept in the cont field so the helpers can write the response without
 * passing it around. Listing methods build jQuery Mobile style list items by hand, while detail
 * methods go through contextShow, which lays out the fixed grid columns and asks
 * dorteRo.M.BO.Table for either a full table or extra rows. Save, update, delete and the quantity
 * check pass their inputs to DirectstorageSubPO, and the quantity check writes its warnings as
 * plain text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Text;
using dorteRo.BO;
using LanveNo.M.Pur.BO;
using Newtonsoft.Json;

namespace LanveNo.M.Pur.ashx
{
    /// <summary>
    /// Directstorage_sub 委外採購直接入庫子件
    /// </summary>
    public class DirectstorageSub : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        /// <summary>
        /// Holds the current request's context; set in ProcessRequest before any helper runs, and
        /// every helper writes through it, so it must be assigned before the switch. IsReusable
        /// returns false, so this instance is not reused across requests.
        /// </summary>
        private HttpContext cont;
        /// <summary>
        /// Reply shape for the grid calls: JsonConvert writes the public fields as json, html and
        /// Message, and any field left unset is written as null.
        /// </summary>
        private class Data
        {
            /// <summary>
            /// Serialized DataTable of the rows that were rendered, so the client keeps the same
            /// data it shows.
            /// </summary>
            public string json;
            /// <summary>
            /// HTML table or rows built by contextShow.
            /// </summary>
            public string html;
            /// <summary>
            /// User-facing error text from BarCode; it is set to an empty string when the barcode
            /// lookup succeeds.
            /// </summary>
            public string Message;
        }

        /// <summary>
        /// Dispatches on the posted FunType. Each branch reads its own form fields, so a client
        /// must post the field names that the matching case expects; the same value appears under
        /// differently cased names in different cases, such as VendorID and vendorId.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                // Response.End raises ThreadAbortException, so this stops the request here with an
                // empty body rather than falling through to the switch.
                if (context.Request.Form["FunType"] == null)
                {
                    context.Response.End();
                }

                UserAuth.KeepSessionLife();
                // A missing User in session ends the request the same way, so unauthenticated
                // calls get an empty reply instead of an error.
                if (context.Session["User"] == null)
                {
                    context.Response.End();
                }


                cont = context;

                // An unknown FunType matches no case, writes nothing and reaches the final
                // Response.End, so the client gets an empty body.
                switch (context.Request.Form["FunType"])
                {
                    case "QuerySub":
                        // DateTime.Parse throws if PlanRecvDate is missing or not a date; that
                        // exception is logged and returned as HTTP 500 by the catch below.
                        QuerySub(context.Request.Form["VendorID"], DateTime.Parse(context.Request.Form["PlanRecvDate"]), context.Request.Form["TableID"], context.Request.Form["KeyList"]);
                        break;
                    case "GetRec":
                        GetRec(context.Request.Form["PurIDs"], context.Request.Form["TableID"], context.Request.Form["CheckBoxFun"], context.Request.Form["ButtonFun"], context.Request.Form["EndIndex"]);
                        break;
                    case "BarCode":
                        BarCode(context.Request.Form["BarCode"], context.Request.Form["TableID"], context.Request.Form["CheckBoxFun"], context.Request.Form["ButtonFun"], context.Request.Form["EndIndex"], context.Request.Form["vendorId"]);
                        break;
                    case "Queryso_nbr":
                        Queryso_nbr(context.Request.Form["vendorId"], DateTime.Parse(context.Request.Form["planRecvDate"]), context.Request.Form["keyList"], context.Request.Form["toso_nbr"], context.Request.Form["so_nbr_step"]);
                        break;
                    case "Queryso_nbrData":
                        // Uses the one-argument GetRec overload, which returns the raw DataTable
                        // JSON without any HTML.
                        GetRec(context.Request.Form["id"]);
                        break;
                    case "Queryso_nbrsub":
                        Queryso_nbrsub(context.Request.Form["vendorId"], DateTime.Parse(context.Request.Form["planRecvDate"]), context.Request.Form["keyList"], context.Request.Form["toso_nbr"], context.Request.Form["so_nbr_step"], context.Request.Form["so_nbr"]);
                        break;
                    case "AddConfirm":
                        AddConfirm(context.Request.Form["Item"], context.Request.Form["TableID"], context.Request.Form["CheckBoxFun"], context.Request.Form["ButtonFun"], context.Request.Form["EndIndex"]);
                        break;
                    case "fw_check_noissue":
                        // decimal.Parse throws when cde_wait_qty is missing or not numeric, which
                        // ends in the generic 500 path.
                        fw_check_noissue(decimal.Parse(context.Request.Form["cde_wait_qty"].ToString()), context.Request.Form["so_nbr"], context.Request.Form["so_nbr_step"]);
                        break;
                    case "deleteRec":
                        deleteRec(context.Request.Form["orderNo"]);
                        break;
                    case "SaveRec":  //新增收貨單
                        SaveRec(context.Request.Form["RecJson"], context.Request.Form["VendorID"], context.Request.Form["VendorName"]);
                        break;
                    case "UpdateRec":  //修改
                        UpdateRec(context.Request.Form["RecJson"], context.Request.Form["VendorID"], context.Request.Form["VendorName"], context.Request.Form["orderNo"]);
                        break;
                    //取回V14已開出的委外單
                    case "OrderSV14":
                        OrderSV14(context.Request.Form["ordertype"], context.Request.Form["moniter"]);
                        break;
                    case "getOrderDetailSV14":
                        getOrderDetailSV14(context.Request.Form["rec_nbr"]);
                        break;

                }

            }
            catch (System.Threading.ThreadAbortException)
            {
                // The Response.End calls above and below raise this on purpose; rethrowing it
                // keeps normal request endings out of the error log and away from the 500
                // conversion.
                throw;
            }
            catch (Exception ex)
            {
                // Only the message is logged, and the same message is sent back as the HTTP 500
                // status text.
                dorteRo.M.BO.Table.log("DirectstorageSub.ashx", ex.Message);
                throw new HttpException(500, ex.Message);
            }
            // Reached after every handled case, so each helper only writes its body and never ends
            // the response itself.
            context.Response.End();
        }
        /// <summary>
        /// Loads the detail of an order picked from the OrderSV14 list and renders it as a grid in
        /// the fixed tbRec table. The olddata flag is true, so endIndex "" is passed through
        /// unchanged instead of being parsed as a row counter.
        /// </summary>
        private void getOrderDetailSV14(string rec_nbr)
        {
            DataTable dt = DirectstorageSubPO.getOrderDetailOrderSV14(rec_nbr);
            // With no rows nothing is written, and the client receives an empty body rather than a
            // Data object.
            if (dt != null && dt.Rows.Count > 0)
            {
                Data d = new Data();
                // The {0} in the checkbox and button handler strings is a placeholder that
                // CreateTable fills in.
                contextShow(ref d, dt, "tbRec", "checkBoxSub(\"{0}\")", "buttonSub(\"{0}\")", "",true);
                d.json = JsonConvert.SerializeObject(dt);

                cont.Response.ContentType = "text/plain";
                cont.Response.Write(JsonConvert.SerializeObject(d));
            }
        }
        /// <summary>
        /// The moniter value only picks the list layout: "7" uses the three-column layout and "47"
        /// the two-column one. Any other value writes nothing, even when rows were found.
        /// </summary>
        private void OrderSV14(string ordertype, string moniter)
        {
            DataTable dt = DirectstorageSubPO.GetNotoERPOrder(ordertype);
            if (moniter == "7")
            {
                WriteOrderList7(dt);

            }
            if (moniter == "47")
            {
                WriteOrderList47(dt);
            }
        }
        //委外
        private void WriteOrderList7(DataTable dt)
        {

            // A null or empty table writes nothing, so the client cannot tell "no orders" apart
            // from an unmatched moniter.
            if (dt != null && dt.Rows.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("       <li data-role=\"list-divider\"> ");
                sb.Append("         <table style='width:100%'><tr><td>");
                sb.Append("              <table style='width:100%'><tr>");
                sb.Append("                 <td style='width:30%'>單據號碼</td> ");
                sb.Append("                 <td style='width:30%'>修改者</td> ");
                sb.Append("                 <td style='width:40%'>修改日期</td> ");
                sb.Append("              </tr></table> ");
                sb.Append("          </td></tr><tr><td> ");
                sb.Append("              <table style='width:100%'><tr>");
                sb.Append("                 <td style='width:30%'>輸入日期</td> ");
                sb.Append("                 <td style='width:30%'>供應商代號</td> ");
                sb.Append("                 <td style='width:40%'>供應商簡稱</td> ");
                sb.Append("               </tr></table> ");
                sb.Append("          </td></tr></table></li> ");
                foreach (DataRow dr in dt.Rows)
                {
                    sb.Append("<li>");
                    sb.AppendFormat("<a onclick=\"GetDetail('{0}');\" data-rel='back' href='#'>", dr["rec_nbr"].ToString().Trim());
                    sb.Append("<table style='width:100%'><tr><td>");
                    sb.Append("   <table style='width:100%'><tr>");
                    sb.AppendFormat("<td style='width:30%'>{0}</td>", dr["rec_nbr"].ToString().Trim());
                    sb.AppendFormat("<td style='width:30%'>{0}</td>", dr["modifier"].ToString().Trim());
                    // modify_date and keyin_date go through DateTime.Parse and then yyyy-MM-dd. A
                    // DBNull or non-date value makes Parse throw, and the whole list is lost to
                    // the 500 path.
                    sb.AppendFormat("<td style='width:40%'>{0}</td>", DateTime.Parse(dr["modify_date"].ToString()).ToString("yyyy-MM-dd"));
                    sb.Append("   </tr></table> ");
                    sb.Append("  </td></tr><tr><td> ");
                    sb.Append("   <table style='width:100%'><tr>");
                    sb.AppendFormat("<td style='width:30%'>{0}</td>", DateTime.Parse(dr["keyin_date"].ToString()).ToString("yyyy-MM-dd"));
                    sb.AppendFormat("<td style='width:30%'>{0}</td>", dr["vendor_id"].ToString().Trim());
                    sb.AppendFormat("<td style='width:40%'>{0}</td>", dr["vendor_name"].ToString().Trim());
                    sb.Append("   </tr></table> ");
                    sb.Append("</td></tr></table></a></li>");
                }
                cont.Response.ContentType = "text/plain";
                cont.Response.Write(sb.ToString());
            }
        }

        //出貨
        private void WriteOrderList47(DataTable dt)
        {

            if (dt != null && dt.Rows.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("       <li data-role=\"list-divider\"> ");
                sb.Append("         <table style='width:100%'><tr>");
                sb.Append("                 <td style='width:50%'>單據號碼</td> ");
                sb.Append("                 <td style='width:50%'>修改者</td> ");
                sb.Append("          </tr><tr> ");
                sb.Append("                 <td style='width:50%'>修改日期</td> ");
                sb.Append("                 <td style='width:50%'>輸入日期</td> ");
                sb.Append("          </tr><tr> ");
                sb.Append("                 <td style='width:50%'>供應商代號</td> ");
                sb.Append("                 <td style='width:50%'>供應商簡稱</td> ");
                sb.Append("          </tr></table></li> ");
                foreach (DataRow dr in dt.Rows)
                {
                    sb.Append("<li>");
                    sb.AppendFormat("<a onclick=\"GetDetail('{0}');\" data-rel='back' href='#'>", dr["rec_nbr"].ToString().Trim());
                    sb.Append("<table style='width:100%'><tr>");
                    sb.AppendFormat("<td style='width:50%'>{0}</td>", dr["rec_nbr"].ToString().Trim());
                    sb.AppendFormat("<td style='width:50%'>{0}</td>", dr["modifier"].ToString().Trim());
                    sb.Append("  </tr><tr> ");
                    sb.AppendFormat("<td style='width:50%'>{0}</td>", DateTime.Parse(dr["modify_date"].ToString()).ToString("yyyy-MM-dd"));
                    sb.AppendFormat("<td style='width:50%'>{0}</td>", DateTime.Parse(dr["keyin_date"].ToString()).ToString("yyyy-MM-dd"));
                    sb.Append("  </tr><tr> ");
                    sb.AppendFormat("<td style='width:50%'>{0}</td>", dr["vendor_id"].ToString().Trim());
                    sb.AppendFormat("<td style='width:50%'>{0}</td>", dr["vendor_name"].ToString().Trim());
                    sb.Append(" </tr></table></a></li>");
                }
                cont.Response.ContentType = "text/plain";
                cont.Response.Write(sb.ToString());
            }
        }


        //修改委外直接入庫
        private void UpdateRec(string recJson, string vendorid, string vendorName, string orderNo)
        {
            DataTable dt = Newtonsoft.Json.JsonConvert.DeserializeObject<DataTable>(recJson);


            cont.Response.ContentType = "text/plain";
            cont.Response.Write(JsonConvert.SerializeObject(DirectstorageSubPO.UpdateRec(dt, vendorid, vendorName, (string)cont.Session["Acunt"], orderNo)));
        }

        //新增委外直接入庫資料檔
        private void SaveRec(string recJson, string vendorId, string vendorName)
        {
            DataTable dt = Newtonsoft.Json.JsonConvert.DeserializeObject<DataTable>(recJson);
            string returnString = DirectstorageSubPO.SaveRec(dt, vendorId, vendorName, (string)cont.Session["Acunt"]);


            cont.Response.ContentType = "text/plain";
            cont.Response.Write(returnString);
        }

        //刪除暫存檔
        private void deleteRec(string orderNo)
        {
            cont.Response.ContentType = "text/plain";
            cont.Response.Write(JsonConvert.SerializeObject(DirectstorageSubPO.DeleteRec(orderNo)));
        }



        //訊息檢核
        //sub_ctl noissue_extend_qty
        //sub_ctl noissue_inv_yn
        private void fw_check_noissue(decimal cde_wait_qty, string so_nbr, string so_nbr_step)
        {
            StringBuilder returnString = new StringBuilder();

            //  檢查
            DataTable dtctl = DirectstorageSubPO.sub_ctl();
            // The check runs only when sub_ctl returns at least one row and that first row's
            // noissue_inv_yn is "N"; any other value skips it completely.
            if (dtctl.Rows.Count > 0 && dtctl.Rows[0]["noissue_inv_yn"].ToString().Trim() == "N")
            {
                // These are reused across the rows; each TryParse resets its target to 0 when
                // parsing fails, so a bad or null value counts as zero rather than keeping the
                // previous row's value.
                decimal rec_qty = 0, rec_reject_qty = 0, issue_qty = 0, noissue_extend_qty = 0, qty_per = 0, sum_pur = 0;
                decimal.TryParse(dtctl.Rows[0]["noissue_extend_qty"].ToString(), out noissue_extend_qty);
                DataTable dt = DirectstorageSubPO.check_bom(so_nbr, so_nbr_step);
                foreach (DataRow dr in dt.Rows)
                {
                    // Only component rows whose issure_type is "D" are checked; all others are
                    // ignored.
                    if (dr["issure_type"].ToString().Trim() == "D")
                    {
                        decimal.TryParse(dr["rec_qty"].ToString(), out rec_qty);
                        decimal.TryParse(dr["rec_reject_qty"].ToString(), out rec_reject_qty);
                        decimal.TryParse(dr["issue_qty"].ToString(), out issue_qty);
                        decimal.TryParse(dr["qty_per"].ToString(), out qty_per);
                        // When qty_per is zero or unparsable, so_qty is used as the per-unit
                        // multiplier instead.
                        if (qty_per == 0) decimal.TryParse(dr["so_qty"].ToString(), out qty_per);
                        // Example: cde_wait_qty 10, rec_qty 5, rec_reject_qty 1, qty_per 2 gives
                        // (10 + 5 − 1) × 2 = 28. With issue_qty 20 and noissue_extend_qty 5, 28 >
                        // 25, so this component is reported.
                        sum_pur = (cde_wait_qty + rec_qty - rec_reject_qty) * qty_per;
                        if (sum_pur > issue_qty + noissue_extend_qty)
                        {
                            // The header with order number and step is added once, before the
                            // first failing component only.
                            if (returnString.Length == 0)
                            {
                                returnString.AppendFormat("處理函數fw_check_noissue() \n 委外單號({0})項次({1}) \n", so_nbr, so_nbr_step);
                            }
                            // "0.###" keeps up to three decimals and drops trailing zeros, so
                            // 28.000 prints as 28 and 25.50 as 25.5.
                            returnString.AppendFormat("子件({0})需求量({1})不能大於領料量+寬限({2})! \n", dr["item_nos"].ToString().Trim(), sum_pur.ToString("0.###"), (issue_qty + noissue_extend_qty).ToString("0.###"));
                        }
                    }
                }
            }



            cont.Response.ContentType = "text/plain";
            cont.Response.Write(returnString.ToString());
        }
        //新增確認
        private void AddConfirm(string item, string tableId, string checkboxFun, string buttonFun, string endIndex)
        {
            DataTable dt = Newtonsoft.Json.JsonConvert.DeserializeObject<DataTable>(string.Format("[{0}]", item));
            Data d = new Data();
            contextShow(ref d, dt, tableId, checkboxFun, buttonFun, endIndex);
            d.json = JsonConvert.SerializeObject(dt);

            cont.Response.ContentType = "text/plain";
            cont.Response.Write(JsonConvert.SerializeObject(d));
        }
        /// <summary>
        /// Same lookup as Queryso_nbr but also passes so_nbr to GetSub, and renders the result with
        /// the same picker HTML.
        /// </summary>
        private void Queryso_nbrsub(string vendorID, DateTime planRecvDate, string keyList, string toso_nbr, string so_nbr_step, string so_nbr)
        {
            DataTable dt = DirectstorageSubPO.GetSub(vendorID, planRecvDate, keyList, so_nbr);
            returnQueryso_nbrHtml(dt, toso_nbr, so_nbr_step);
        }
        private void Queryso_nbr(string vendorID, DateTime planRecvDate, string keyList, string toso_nbr, string so_nbr_step)
        {
            DataTable dt = DirectstorageSubPO.GetSub(vendorID, planRecvDate, keyList);
            returnQueryso_nbrHtml(dt, toso_nbr, so_nbr_step);
        }
        /// <summary>
        /// Renders a pick list of order lines. Tapping an item writes so_nbr into the input whose
        /// id is toso_nbr and the step into the input whose id is so_nbr_step, then fires change on
        /// the first input so the page reacts to the new selection. Nothing is written for a null
        /// or empty table.
        /// </summary>
        private void returnQueryso_nbrHtml(DataTable dt, string toso_nbr, string so_nbr_step)
        {
            //GridVIew 顯示
            decimal decimalValue = 0;
            string cde_wait_qty = "";
            string so_qty = "";
            if (dt != null && dt.Rows.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (DataRow dr in dt.Rows)
                {
                    // Row values are inserted into the onclick script and the markup as they are,
                    // so the ids and values must not contain quote characters.
                    sb.Append("<li><a style='white-space: pre-wrap;' " +
                            " onclick='")
                        .AppendFormat("$(\"#{0}\").val(\"{1}\"); $(\"#{2}\").val(\"{3}\"); $(\"#{0}\").change(); ", toso_nbr, dr["so_nbr"].ToString().Trim(), so_nbr_step, dr["so_nbr_step"].ToString().Trim())
                        .Append("' data-rel='back' href='#'>")
                        .Append("     <table border='0' cellpadding='5' cellspacing='0' style='width:100%'><tr>")
                        .AppendFormat("       <td style='width:50%'><span style='border:1px solid #000000; white-space: nowrap;'>單號</span>&nbsp;{0}</td> ", dr["so_nbr"].ToString().Trim())
                        .AppendFormat("       <td style='width:50%'><span style='border:1px solid #000000; white-space: nowrap;'>項次</span>&nbsp;{0}</td> ", dr["so_nbr_step"].ToString().Trim())
                        .Append("          </tr><tr> ")
                        .AppendFormat("       <td style='width:50%'><span style='border:1px solid #000000; white-space: nowrap;'>料號</span>&nbsp;{0}</td> ", dr["item_no"].ToString().Trim())
                        .AppendFormat("       <td style='width:50%'><span style='border:1px solid #000000; white-space: nowrap;'>單位</span>&nbsp;{0}</td> ", dr["rec_unit"].ToString().Trim())
                        .Append("          </tr><tr> ")
                        .AppendFormat("       <td style='width:100%' colspan='2'><span style='border:1px solid #000000; white-space: nowrap;'>名稱</span>&nbsp;{0}</td> ", dr["item_name"].ToString().Trim())
                        .Append("          </tr><tr> ")
                        .AppendFormat("       <td style='width:100%' colspan='2'><span style='border:1px solid #000000; white-space: nowrap;'>規格</span>&nbsp;{0}</td> ", dr["item_spk"].ToString().Trim())
                        .Append("          </tr><tr> ")
                        ;
                    // Numeric quantities are shortened with "0.###", for example 12.5000 shows as
                    // 12.5. A value that does not parse is shown trimmed as is.
                    if (decimal.TryParse(dr["cde_wait_qty"].ToString().Trim(), out decimalValue)) { cde_wait_qty = decimalValue.ToString("0.###"); }
                    else { cde_wait_qty = dr["cde_wait_qty"].ToString().Trim(); }
                    if (decimal.TryParse(dr["so_qty"].ToString().Trim(), out decimalValue)) { so_qty = decimalValue.ToString("0.###"); }
                    else { so_qty = dr["so_qty"].ToString().Trim(); }


                    sb.AppendFormat("       <td style='width:50%'><span style='border:1px solid #000000; white-space: nowrap;'>待入</span>&nbsp;{0}</td> ", cde_wait_qty)
                        .AppendFormat("       <td style='width:50%'><span style='border:1px solid #000000; white-space: nowrap;'>委外</span>&nbsp;{0}</td> ", so_qty)
                        .Append("       </tr></table></a></li>");

                }
                cont.Response.ContentType = "text/plain";
                cont.Response.Write(sb.ToString());

            }
        }

        /// <summary>
        /// Builds the shared grid for matching order lines. Each string[n,4] in colSet is one
        /// display row of n cells, each giving a caption, a DataTable column name, a width and a
        /// fourth value that is "0" in every cell here. so_nbr and so_nbr_step are passed as the
        /// row keys.
        /// </summary>
        private void QuerySub(string vendorID, DateTime planRecvDate, string tableId, string keyList)
        {
            DataTable dt = DirectstorageSubPO.GetSub(vendorID, planRecvDate, keyList);
            if (dt != null && dt.Rows.Count > 0)
            {
                List<string[,]> colSet = new List<string[,]>();
                #region
                string[,] t1 = new string[2, 4];
                t1[0, 0] = "單號"; t1[0, 1] = "so_nbr"; t1[0, 2] = "70%"; t1[0, 3] = "0";
                t1[1, 0] = "項次"; t1[1, 1] = "so_nbr_step"; t1[1, 2] = "30%"; t1[1, 3] = "0";
                colSet.Add(t1);
                string[,] t2 = new string[2, 4];
                t2[0, 0] = "料號"; t2[0, 1] = "item_no"; t2[0, 2] = "70%"; t2[0, 3] = "0";
                t2[1, 0] = "單位"; t2[1, 1] = "rec_unit"; t2[1, 2] = "30%"; t2[1, 3] = "0";
                colSet.Add(t2);
                string[,] t3 = new string[1, 4];
                t3[0, 0] = "名稱"; t3[0, 1] = "item_name"; t3[0, 2] = "100%"; t3[0, 3] = "0";
                colSet.Add(t3);
                string[,] t4 = new string[1, 4];
                t4[0, 0] = "規格"; t4[0, 1] = "item_spk"; t4[0, 2] = "100%"; t4[0, 3] = "0";
                colSet.Add(t4);
                string[,] t5 = new string[2, 4];
                t5[0, 0] = "待入"; t5[0, 1] = "cde_wait_qty"; t5[0, 2] = "70%"; t5[0, 3] = "0";
                t5[1, 0] = "委外"; t5[1, 1] = "so_qty"; t5[1, 2] = "30%"; t5[1, 3] = "0";
                colSet.Add(t5);
                string[] keys ={ "so_nbr", "so_nbr_step" };

                // The checkbox entry pairs a caption with an empty handler; no button list is
                // passed, since the last argument is null.
                string[] checkBoxListFun = new string[2] { "&nbsp;&nbsp;", "" };

                #endregion
                cont.Response.ContentType = "text/plain";
                // Nothing is written when no rows match.
                cont.Response.Write(dorteRo.M.BO.Table.CreateTable(ref dt, colSet, keys, tableId, "", checkBoxListFun, null));
            }
        }


        /// <summary>
        /// Loads rows for the posted ids and returns both the grid HTML and the row JSON, numbering
        /// the new rows after endIndex through contextShow.
        /// </summary>
        private void GetRec(string id, string tableId, string checkboxFun, string buttonFun, string endIndex)
        {
            DataTable dt = DirectstorageSubPO.GetRec(id);
            if (dt != null && dt.Rows.Count > 0)
            {
                Data d = new Data();
                contextShow(ref d, dt, tableId, checkboxFun, buttonFun, endIndex);
                d.json = JsonConvert.SerializeObject(dt);

                cont.Response.ContentType = "text/plain";
                cont.Response.Write(JsonConvert.SerializeObject(d));
            }
        }

        //直接取Json出來 新增採購單用
        private void GetRec(string id)
        {
            DataTable dt = DirectstorageSubPO.GetRec(id);
            if (dt != null && dt.Rows.Count > 0)
            {
                cont.Response.ContentType = "text/plain";
                cont.Response.Write(JsonConvert.SerializeObject(dt));
            }
        }



        /// <summary>
        /// Validates a scanned barcode and, if it passes, loads the matching line and stamps the
        /// barcode and batch number on every returned row. Each outcome still writes a Data object,
        /// with Message holding the reason for any failure.
        /// </summary>
        private void BarCode(string Barcode, string tableId, string checkboxFun, string buttonFun, string endIndex, string vendorId)
        {
            bool checkOK = true;
            DataTable dtCheckBarcode = DirectstorageSubPO.checkBarcode(Barcode.Trim());
            Data d = new Data();
            // The Rows.Count test runs first and clears checkOK, so the next test never reads
            // Rows[0] of an empty table.
            if (checkOK && dtCheckBarcode.Rows.Count < 1)
            {
                checkOK = false;
                d.Message = "BarCode  不存在生產規劃排程輔助明細表中!";
            }
            // A first-column value of "Y" in the check result makes the barcode count as already
            // received.
            if (checkOK && dtCheckBarcode.Rows[0][0].ToString().Trim() == "Y")
            {
                checkOK = false;
                d.Message = "此BarCode已做過收料,不可再收料!";
            }

            if (checkOK)
            {
                // The lookup id is characters 0–9 plus 12–13 of the barcode, wrapped in single
                // quotes. A barcode shorter than 18 characters makes Substring throw here or
                // below, which ends in the 500 path.
                DataTable dt = DirectstorageSubPO.GetRec(string.Format("'{0}{1}'", Barcode.Substring(0, 10), Barcode.Substring(12, 2)));
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        dr["BarCode"] = Barcode;
                        // Characters 14–17 become BatchNo, which contextShow shows in the first
                        // grid row.
                        dr["BatchNo"] = Barcode.Substring(14, 4);
                    }
                    contextShow(ref d, dt, tableId, checkboxFun, buttonFun, endIndex);
                    d.json = JsonConvert.SerializeObject(dt);
                    d.Message = "";
                }
                else
                {
                    d.Message = "BarCode資料不存在";
                }
            }
            cont.Response.ContentType = "text/plain";
            cont.Response.Write(JsonConvert.SerializeObject(d));
        }

        /// <summary>
        /// Convenience overload for new rows: olddata is false, so endIndex must be an integer
        /// string.
        /// </summary>
        private void contextShow(ref Data d, DataTable dt, string tableId, string checkboxFun, string buttonFun, string endIndex)
        {
            contextShow(ref d, dt, tableId, checkboxFun, buttonFun, endIndex, false);
        }
        /// <summary>
        /// Shared grid layout for received lines, with six display rows and so_nbr, so_nbr_step and
        /// index as row keys. With olddata set, endIndex is passed trimmed as is and CreateTable
        /// gets the olddata flag. Otherwise endIndex is parsed as the last used row number: 0
        /// builds a new table and any other value builds rows to append to an existing table.
        /// </summary>
        private void contextShow(ref Data d, DataTable dt, string tableId, string checkboxFun, string buttonFun, string endIndex,bool olddata)
        {
            List<string[,]> colSet = new List<string[,]>();
            #region
            string[,] t1 = new string[3, 4];
            t1[0, 0] = "單號"; t1[0, 1] = "so_nbr"; t1[0, 2] = "50%"; t1[0, 3] = "0";
            t1[1, 0] = "項次"; t1[1, 1] = "so_nbr_step"; t1[1, 2] = "25%"; t1[1, 3] = "0";
            t1[2, 0] = "籠號"; t1[2, 1] = "BatchNo"; t1[2, 2] = "25%"; t1[2, 3] = "0";
            colSet.Add(t1);
            string[,] t2 = new string[2, 4];
            t2[0, 0] = "料號"; t2[0, 1] = "item_no"; t2[0, 2] = "75%"; t2[0, 3] = "0";
            t2[1, 0] = "單位"; t2[1, 1] = "rec_unit"; t2[1, 2] = "25%"; t2[1, 3] = "0";
            colSet.Add(t2);
            string[,] t3 = new string[1, 4];
            t3[0, 0] = "名稱"; t3[0, 1] = "item_name"; t3[0, 2] = "100%"; t3[0, 3] = "0";
            colSet.Add(t3);
            string[,] t4 = new string[1, 4];
            t4[0, 0] = "規格"; t4[0, 1] = "item_spk"; t4[0, 2] = "100%"; t4[0, 3] = "0";
            colSet.Add(t4);
            string[,] t5 = new string[3, 4];
            t5[0, 0] = "批號"; t5[0, 1] = "lot_nbr"; t5[0, 2] = "50%"; t5[0, 3] = "0";
            t5[1, 0] = "廠庫"; t5[1, 1] = "fin_ware"; t5[1, 2] = "25%"; t5[1, 3] = "0";
            t5[2, 0] = "儲位"; t5[2, 1] = "loc_no"; t5[2, 2] = "25%"; t5[2, 3] = "0";
            colSet.Add(t5);
            string[,] t6 = new string[3, 4];
            // The column captioned with the first label here is bound to cde_wait_qty, and the one
            // captioned with the second label is bound to wait_qty.
            t6[0, 0] = "驗收"; t6[0, 1] = "cde_wait_qty"; t6[0, 2] = "50%"; t6[0, 3] = "0";
            t6[1, 0] = "待入"; t6[1, 1] = "wait_qty"; t6[1, 2] = "25%"; t6[1, 3] = "0";
            t6[2, 0] = "委外"; t6[2, 1] = "so_qty"; t6[2, 2] = "25%"; t6[2, 3] = "0";
            colSet.Add(t6);
            string[] keys ={ "so_nbr", "so_nbr_step", "index" };

            string[] checkBoxListFun = new string[2] { "&nbsp;&nbsp;", checkboxFun };
            string[] buttonListFun = new string[2] { "更改", buttonFun };
            #endregion
            if (olddata)
            {
                d.html = dorteRo.M.BO.Table.CreateTable(ref dt, colSet, keys, tableId, endIndex.Trim(), checkBoxListFun, buttonListFun, olddata);
            }
            else
            {
                // int.Parse throws on an empty or non-numeric endIndex, so callers on this path
                // must always send a number.
                int index = int.Parse(endIndex);
                // The next number keeps the width of endIndex, for example "005" becomes "006" and
                // "0" becomes "1". A width increase such as "99" to "100" is not truncated.
                d.html = index == 0 ?
                dorteRo.M.BO.Table.CreateTable(ref dt, colSet, keys, tableId, (index + 1).ToString().PadLeft(endIndex.Length, '0'), checkBoxListFun, buttonListFun) :
                dorteRo.M.BO.Table.CreateRows(ref dt, colSet, keys, tableId, (index + 1).ToString().PadLeft(endIndex.Length, '0'), checkBoxListFun, buttonListFun);
            }
        }

        /// <summary>
        /// Returning false makes ASP.NET create a fresh handler for each request, so the cont field
        /// is never shared between requests.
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
