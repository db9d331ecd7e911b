/*
 * Answers the AJAX calls of a jQuery Mobile page for receiving purchase-order lines, one POST per
 * call, with the FunType form field choosing a private method. ProcessRequest ends the response
 * when FunType is missing or the session has no User. Otherwise it stores the HttpContext in cont
 * and dispatches. Each handler queries ReceivePurPO or deserializes posted JSON, then writes
 * through cont one of: plain text, a JSON value, list items whose onclick fills inputs on the
 * calling page, or a Data object pairing Table-built HTML with the rows as JSON. Client-supplied
 * element ids pass through JsAttr before they go into onclick scripts. List and table builders
 * that read the database write nothing when no rows come back.
 */
using dorteRo.M.Pur.BO;
using dorteRo.M.BO;
using dorteRo.BO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Web;

namespace dorteRo.M.Pur.ashx
{
  /// <summary>
  /// Implements IRequiresSessionState so that context.Session is populated. Without it, Session
  /// would be null, the User check would throw, and every call would end as a logged 500.
  /// </summary>
  public class ReceivePur : IHttpHandler, System.Web.SessionState.IRequiresSessionState
  {
    /// <summary>
    /// Set for each request in ProcessRequest before dispatch, and every helper writes its reply
    /// through it. IsReusable returns false, so ASP.NET does not hand this instance to a second
    /// request, and the field is never shared between concurrent calls.
    /// </summary>
    private HttpContext cont;

    public void ProcessRequest(HttpContext context)
    {
      try
      {
        // Response.End throws ThreadAbortException in this pipeline, so a missing FunType stops
        // here with an empty body. The first catch below rethrows that exception untouched, so it
        // is neither logged nor turned into a 500.
        if (context.Request.Form["FunType"] == null)
        {
          context.Response.End();
        }
        // Runs before the User check, so it is called even for sessions that have no logged-in
        // User.
        UserAuth.KeepSessionLife();
        // A request without a logged-in User ends here with an empty body and never reaches the
        // switch.
        if (context.Session["User"] == null)
        {
          context.Response.End();
        }
        // Stored only after both guards pass, so the helpers can rely on an authenticated session.
        cont = context;
        // A FunType that matches no case falls through to the final Response.End and returns an
        // empty body with the default 200 status.
        switch (context.Request.Form["FunType"])
        {
          case "IsExistPurNbr":
            IsExistPurNbr(context.Request.Form["PurNbr"]);
            break;
          case "IsExistStockroom":
            IsExistStockroom(context.Request.Form["Stockroom"]);
            break;
          case "IsExistUnit":
            IsExistUnit(context.Request.Form["PurNbr"],context.Request.Form["PurSeq"],
              context.Request.Form["ItemNo"],context.Request.Form["Unit"]);
            break;
          case "IsExistLocNo":
            IsExistLocNo(context.Request.Form["Stockroom"], context.Request.Form["ItemNo"], context.Request.Form["LocNo"]);
            break;
          case "IsExistLocNo2":
            IsExistLocNo2(context.Request.Form["LocNo"]);
            break;
          case "GetOneRec":
            GetOneRec(context.Request.Form["VendorID"], context.Request.Form["PurNbr"], context.Request.Form["PurSeq"]);
            break;
          // IsVendor and QueryVendor call methods with the same name. The argument count picks the
          // overload: one writes the existence result, the other the picker list.
          case "IsVendor":
            QueryVendor(context.Request.Form["VendorID"]);
            break;
          case "QueryVendor":
            QueryVendor(context.Request.Form["Filter"],context.Request.Form["ToVendorID"],context.Request.Form["ToVendorName"]);
            break;
          case "QueryPurSeq":
            // DateTime.Parse throws on a missing or malformed PlanRecvDate before any query runs.
            // The general catch then logs the error and answers 500.
            QueryPurSeq(context.Request.Form["ToPurSeq"],context.Request.Form["VendorID"], context.Request.Form["PurNbr"],
              DateTime.Parse(context.Request.Form["PlanRecvDate"]), context.Request.Form["KeyList"]);
            break;
          case "Queryrec_nbr":
            Queryrec_nbr(context.Request.Form["VendorID"], DateTime.Parse(context.Request.Form["PlanRecvDate"]),
              context.Request.Form["KeyList"]);
            break;
          case "QueryStockroom":
            QueryStockroom(context.Request.Form["ToStockroom"],context.Request.Form["ToLocNo"],context.Request.Form["ToSLocNo"]);
            break;
          case "QueryUnit":
            QueryUnit(context.Request.Form["ToUnit"]);
            break;
          case "QueryPur":
            QueryPur(context.Request.Form["VendorID"], DateTime.Parse(context.Request.Form["PlanRecvDate"]), context.Request.Form["TableID"],
              context.Request.Form["KeyList"]);
            break;
          case "QueryPur3Day":
            QueryPur3Day(context.Request.Form["VendorID"], DateTime.Parse(context.Request.Form["PlanRecvDate"]), context.Request.Form["TableID"],
              context.Request.Form["KeyList"], context.Request.Form["checkAll"], context.Request.Form["checkeach"]);
            break;
          // Calls the same method as QueryPur3Day with three extra filters. The plain QueryPur3Day
          // case ends up sending empty strings for them.
          case "QueryPur3DayQS":
            QueryPur3Day(context.Request.Form["VendorID"], DateTime.Parse(context.Request.Form["PlanRecvDate"]), context.Request.Form["TableID"],
              context.Request.Form["KeyList"], context.Request.Form["checkAll"], context.Request.Form["checkeach"],
              context.Request.Form["pur_nbr"], context.Request.Form["item_no"], context.Request.Form["data_sort"]);
            break;
          case "GetRec":
            GetRec(context.Request.Form["PurIDs"],context.Request.Form["TableID"],context.Request.Form["CheckBoxFun"],
              context.Request.Form["ButtonFun"], context.Request.Form["EndIndex"]);
            break;
          // Differs from GetRec only by passing the Sort field, which the six-argument overload
          // turns into a SQL CASE fragment.
          case "GetRecSort":
              GetRec(context.Request.Form["PurIDs"],context.Request.Form["TableID"],context.Request.Form["CheckBoxFun"],
                  context.Request.Form["ButtonFun"],context.Request.Form["EndIndex"],context.Request.Form["Sort"]);
              break;
          case "AddConfirm":
            AddConfirm(context.Request.Form["Item"],context.Request.Form["TableID"],context.Request.Form["CheckBoxFun"],
              context.Request.Form["ButtonFun"], context.Request.Form["EndIndex"]);
            break;
          case "SaveRec":
            SaveRec(context.Request.Form["RecJson"],context.Request.Form["VendorID"],context.Request.Form["VendorName"]);
            break;
          case "UpdateRec":
            UpdateRec(context.Request.Form["RecJson"], context.Request.Form["VendorID"], context.Request.Form["VendorName"],context.Request.Form["orderNo"]);
            break;
          case "deleteRec":
            deleteRec(context.Request.Form["orderNo"]);
            break;
          case "QueryLocNo":
            QueryLocNo(context.Request.Form["itemName"],context.Request.Form["Stockroom"],context.Request.Form["item_no"]);
            break;
          case "checkRecQty":
            checkRecQty(context.Request.Form["PurNbr"], context.Request.Form["PurSeq"],
                  context.Request.Form["RecQty"]);
            break;
          case "getOldRecQty":
            getOldRecQty(context.Request.Form["vendorId"], context.Request.Form["PurNbr"], context.Request.Form["PurSeq"]);
            break;
          case "checkLocNo":
            checkLocNo(context.Request.Form["stockroom"],context.Request.Form["loc_no"]);
            break;
          case "OrderRV11":
            OrderRV11();
            break;
          case "OrderRV14":
            OrderRV14(); 
            break;
          case "OrderRV13":
            OrderRV13();
            break;
          case "getOrderDetailRV11":
            getOrderDetailRV11(context.Request.Form["rec_nbr"]);
            break;
          case "getOrderDetailRV14":
            getOrderDetailRV14(context.Request.Form["rec_nbr"]);
            break;
          case "getOrderDetailRV13":
            getOrderDetailRV13(context.Request.Form["rec_nbr"]);
            break;
          case "getplan_recv_date":
            getplan_recv_date(context.Request.Form["ID"]);
            break;
        }
       }
      catch (System.Threading.ThreadAbortException)
      {
        // Rethrown as is, so the Response.End calls above and below are not logged or converted
        // into 500 errors by the general catch.
        throw;
      }
      catch (Exception err)
      {
        // Only the exception message is logged and passed to the HttpException; the stack trace is
        // not kept.
        Table.log("ReceivePur.ashx", err.Message);
        throw new HttpException(500, err.Message);
      }
      // Reached after every handled FunType. The handlers only write, so the response is completed
      // here.
      context.Response.End();
    }

    /// <summary>
    /// Returns the plan_recv_date of the first matching row as yyyy-MM-dd, or an empty body when no
    /// row matches or the value does not parse. The ID is wrapped in single quotes with any
    /// embedded quotes doubled before ReceivePurPO.GetRec sees it, e.g. A'1 becomes 'A''1' and a
    /// null ID becomes ''.
    /// </summary>
    private void getplan_recv_date(string ID)
    {
      DataTable dt = ReceivePurPO.GetRec(string.Format("'{0}'", (ID ?? "").Replace("'", "''")));
      string ret = "";
      DateTime tempDate;
      if (dt != null && dt.Rows.Count > 0)
      {
        if (DateTime.TryParse(dt.Rows[0]["plan_recv_date"].ToString(), out tempDate))
          ret = tempDate.ToString("yyyy-MM-dd");
      }
      cont.Response.ContentType = "text/plain";
      cont.Response.Write(ret);
    }
    /// <summary>
    /// Whatever ReceivePurPO.IsExistPurNbr returns is written as text by Response.Write, with no
    /// JSON encoding.
    /// </summary>
    private void IsExistPurNbr(string purNbr)
    {
      cont.Response.ContentType = "text/plain";
      cont.Response.Write(ReceivePurPO.IsExistPurNbr(purNbr));
    }
    
    /// <summary>
    /// Replies with JSON {isExist, enableLocNo}. A found stockroom enables location entry only when
    /// the first cell of the first row is exactly "Y", with no trimming. A stockroom that is not
    /// found reports isExist false and leaves enableLocNo at its default of false.
    /// </summary>
    private void IsExistStockroom(string stockroom)
    {
      Stockroom s = new Stockroom();
      DataTable dt = ReceivePurPO.IsExistStockroom(stockroom);
      if (dt != null && dt.Rows.Count > 0)
      {
        s.isExist = true;
          if (dt.Rows[0][0].ToString()=="Y")
            s.enableLocNo = true;
          else
            s.enableLocNo = false;
      }
      else
      {
        s.isExist = false;
      }
      cont.Response.ContentType = "text/plain";
      cont.Response.Write(JsonConvert.SerializeObject(s));
    }
    
    /// <summary>
    /// Checks whether unit may be used to receive the purchase line. If it equals the line's
    /// purchase unit, the reply is msg "" and recQty -1. Otherwise recQty takes the first cell from
    /// GetUnitRate for itemNo and unit; if that lookup finds nothing, msg explains that no
    /// conversion is set up and recQty stays -1. So -1 with an empty msg means same unit, -1 with a
    /// message means rejected, and any other value is the stored rate.
    /// </summary>
    private void IsExistUnit(string purNbr,string purSeq,string itemNo, string unit)
    {
      Unit u = new Unit();
      u.msg = "";
      u.recQty = -1;
      string purUnit = ReceivePurPO.GetUnit(purNbr, purSeq);
      // Ordinal, case-sensitive comparison, so any difference in case or spacing sends the request
      // into the conversion lookup.
      if (purUnit != unit)
      {
        // decimal.Parse below throws on a non-numeric rate, which surfaces as a 500 from
        // ProcessRequest.
        DataTable dt = ReceivePurPO.GetUnitRate(itemNo, unit);
        if (dt != null && dt.Rows.Count > 0)
          u.recQty = decimal.Parse(dt.Rows[0][0].ToString());
        else
          u.msg = string.Format("單位{0}與採購單位pur_purchase_detail.pur_unit未設定轉換比例，{0}無法作為收料單位 !",unit);
      }
      cont.Response.ContentType = "text/plain";
      cont.Response.Write(JsonConvert.SerializeObject(u));
    }
    private void IsExistLocNo(string stockroom, string itemNo, string locNo)
    {
      cont.Response.ContentType = "text/plain";
      cont.Response.Write(ReceivePurPO.IsExistLocNo(stockroom, itemNo, locNo));
    }
    private void IsExistLocNo2(string locNo)
    {
      cont.Response.ContentType = "text/plain";
      cont.Response.Write(ReceivePurPO.IsExistLocNo2(locNo));
    }
    /// <summary>
    /// Checks a proposed receive quantity against the purchase line and writes a JSON-encoded
    /// string: "True" when it fits, otherwise a message. Because the value is serialized, the
    /// client receives the quotes as well. checkLocNo, by contrast, writes bare True or False.
    /// </summary>
    private void checkRecQty(string PurNbr,string PurSeq,string RecQty)
    {
      string tmpStr = "True";

      DataTable tmpdt = ReceivePurPO.checkRecQtyPO(PurNbr, PurSeq);
      decimal deRecQty = 0;
      // Parsed after the query but before any row is examined, so a blank or non-numeric RecQty
      // throws and becomes a 500.
      deRecQty = decimal.Parse(RecQty);
      // Only the first row is read. With no rows, the reply is a not-found message asking the user
      // to check the order number and sequence, not "True".
      if (tmpdt.Rows.Count > 0)
      {
        string category = tmpdt.Rows[0]["type"].ToString().Trim();

        //前期收料量
        decimal oldRecQty = 0;
        //前期IQC驗退量
        decimal oldIqcRejectQty = 0;
        //前期驗退量
        decimal oldRecRejectQty = 0;
        //採購量
        decimal pur_qty = 0;
        //超收比
        decimal allow_rate = 0;
        // TryParse leaves 0 for blank or non-numeric cells. A missing reject column therefore
        // counts as no rejects, and a missing X makes any positive net quantity exceed the limit.
        decimal.TryParse(tmpdt.Rows[0]["A"].ToString().Trim(), out oldRecQty);
        decimal.TryParse(tmpdt.Rows[0]["B"].ToString().Trim(), out oldIqcRejectQty);
        decimal.TryParse(tmpdt.Rows[0]["C"].ToString().Trim(), out oldRecRejectQty);
        decimal.TryParse(tmpdt.Rows[0]["X"].ToString().Trim(), out pur_qty);
        decimal.TryParse(tmpdt.Rows[0]["overage_allow"].ToString().Trim(), out allow_rate);

        // The overage allowance applies only when type is "Y". For other types the limit is the
        // plain purchase quantity, although allow_rate still appears in the error text.
        if (category.Trim() == "Y")
        {
          //採購量加成算採購超收
          pur_qty = pur_qty * (1 + (allow_rate / 100));
        }
        // Net received is this receipt plus earlier receipts, minus IQC rejects and other rejects.
        // Example: type Y, X 100 and overage_allow 10 give a limit of 110. RecQty 30 with A 90, B
        // 5, C 0 nets 115, which exceeds 110 and produces the error. RecQty 25 nets exactly 110
        // and passes, because equality is allowed.
        if ((deRecQty + oldRecQty - oldIqcRejectQty - oldRecRejectQty) > pur_qty)
        {
          // The 0.### format rounds to three decimals and drops trailing zeros, so 115.0000 shows
          // as 115.
          tmpStr = string.Format("*錯誤* 實收數量({0})>採購允收數量({1}) 允收{2}%!!",
  (deRecQty + oldRecQty - oldIqcRejectQty - oldRecRejectQty).ToString("0.###"), pur_qty.ToString("0.###"), allow_rate);
        }
      }
      else
        tmpStr = "檢查資料不存在，請確認採購單號和採購序號是否正確!";

      cont.Response.ContentType = "text/plain";
      cont.Response.Write(JsonConvert.SerializeObject(tmpStr));
    }
    /// <summary>
    /// Returns the same lookup as GetOneRec: the ReceivePurPO.GetRec rows for the vendor, order and
    /// sequence. Json.NET serializes them as an array of objects keyed by column name.
    /// </summary>
    private void getOldRecQty(string vendorId,string PurNbr, string PurSeq)
    {
      DataTable tmpdt = ReceivePurPO.GetRec(vendorId,PurNbr, PurSeq);
      cont.Response.ContentType = "text/plain";
      cont.Response.Write(JsonConvert.SerializeObject(tmpdt));
    }
    /// <summary>
    /// Same output as getOldRecQty: an empty table serializes as [] and a null table as null.
    /// </summary>
    private void GetOneRec(string vendorId,string purNbr, string purSeq)
    {
      DataTable dt = ReceivePurPO.GetRec(vendorId, purNbr, purSeq);
      cont.Response.ContentType = "text/plain";
      cont.Response.Write(JsonConvert.SerializeObject(dt));
    }
    /// <summary>
    /// Serves the IsVendor FunType and writes IsExistVendor's result as text.
    /// </summary>
    private void QueryVendor(string vendorId)
    {
      cont.Response.ContentType = "text/plain";
      cont.Response.Write(ReceivePurPO.IsExistVendor(vendorId));
    }
    /// <summary>
    /// Builds a vendor picker for filter. Each item's onclick sets the value of element toVendorId
    /// to vendor_id and the text of element toVendorName to vendor_name_brief. data-rel='back'
    /// makes jQuery Mobile navigate back after the tap. No matches means nothing is written.
    /// </summary>
    private void QueryVendor(string filter,string toVendorId, string toVendorName)
    {
      DataTable dt = ReceivePurPO.GetVendor(filter);
      if (dt != null && dt.Rows.Count > 0)
      {
        StringBuilder html = new StringBuilder();

        html.Append("       <li data-role=\"list-divider\"> ");
        html.Append("         <table style='width:100%'>");
        html.Append("          <tr>");
        html.Append("            <td style='width:25%'>供應商代碼</td> ");
        html.Append("            <td style='width:25%'>供應商簡稱</td> ");
        html.Append("            <td style='width:50%'>供應商名稱</td> ");
        html.Append("          </tr> ");
        html.Append("         </table> ");
        html.Append("       </li> ");
        foreach (DataRow dr in dt.Rows)
        {
          // Placeholders {0} to {2} are the trimmed row values, and {3} and {4} are the encoded
          // target ids. The name target is filled with .text, not .val, so it receives element
          // content rather than an input value.
          html.AppendFormat("<li><a onclick='$(\"#{3}\").val(\"{0}\");$(\"#{4}\").text(\"{1}\");' data-rel='back' href='#'>"
            + "<table style='width:100%'><tr><td style='width:25%'>{0}</td><td style='width:25%'>{1}</td><td style='width:50%'>{2}</td></tr></table></a></li>",
            dr["vendor_id"].ToString().Trim(),dr["vendor_name_brief"].ToString().Trim(),dr["vendor_name"].ToString().Trim(),
            JsAttr(toVendorId),JsAttr(toVendorName)
          );
        }
        cont.Response.ContentType = "text/plain";
        cont.Response.Write(html.ToString());
      }
    }
    /// <summary>
    /// Lists the purchase lines of one order for the vendor and plan date. Picking a line writes
    /// its pur_seq into toPurSeq and fires change(), so any change handler bound to that field
    /// runs.
    /// </summary>
    private void QueryPurSeq(string toPurSeq,string vendorId,string purNbr,DateTime planRecvDate,string keyList)
    {
      DataTable dt = ReceivePurPO.GetRec(vendorId, purNbr, planRecvDate, keyList);
      if (dt != null && dt.Rows.Count > 0)
      {
        StringBuilder html = new StringBuilder();

        html.Append("       <li data-role=\"list-divider\"> ");
        html.Append("         <table style='width:100%'>");
        html.Append("          <tr><td>");
        html.Append("            <table style='width:100%'><tr>");
        html.Append("              <td style='width:10%'>序號</td> ");
        html.Append("              <td style='width:30%'>料號代號</td> ");
        html.Append("              <td style='width:60%'>料品名稱</td> ");
        html.Append("            </tr></table> ");
        html.Append("          </td></tr><tr><td>");
        html.Append("            <table style='width:100%'><tr>");
        html.Append("              <td style='width:20%'>廠庫代碼</td> ");
        html.Append("              <td style='width:20%'>單位</td> ");
        html.Append("              <td style='width:20%'>採購數量</td> ");
        html.Append("              <td style='width:20%'>待入量</td> ");
        html.Append("              <td style='width:20%'>預交日期</td> ");
        html.Append("            </tr></table> ");
        html.Append("         </tr></table></li> ");
        foreach (DataRow dr in dt.Rows)
        {
          html.AppendFormat("<li><a onclick='$(\"#{0}\").val(\"{1}\");$(\"#{0}\").change();' data-rel='back' href='#'> ", JsAttr(toPurSeq), dr["pur_seq"].ToString().Trim());
          html.Append("    <table style='width:100%'><tr><td>");
          html.Append("            <table style='width:100%'><tr>");
          html.AppendFormat("    <td style='width:10%'>{0}</td> ", dr["pur_seq"].ToString().Trim());
          html.AppendFormat("    <td style='width:30%'>{0}</td> ", dr["item_no"].ToString().Trim());
          html.AppendFormat("    <td style='width:60%'>{0}</td> ", dr["item_name"].ToString().Trim());
          html.Append("            </tr></table> ");
          html.Append("          </td></tr><tr><td>");
          html.Append("            <table style='width:100%'><tr>");
          html.AppendFormat("    <td style='width:20%'>{0}</td> ", dr["stockroom"].ToString().Trim());
          html.AppendFormat("    <td style='width:20%'>{0}</td> ", dr["pur_unit"].ToString().Trim());
          html.AppendFormat("    <td style='width:20%'>{0}</td> ", dr["pur_qty"].ToString().Trim());
          html.AppendFormat("    <td style='width:20%'>{0}</td> ", dr["rec_qty"].ToString().Trim());
          // DateTime.Parse throws on an empty or invalid plan_recv_date, which aborts the whole
          // list with a 500.
          html.AppendFormat("    <td style='width:20%'>{0}</td> ", DateTime.Parse(dr["plan_recv_date"].ToString()).ToString("yyyy-MM-dd").Trim());
          html.Append("            </tr></table> ");
          html.Append("      </tr></table></a></li>");
        }
        cont.Response.ContentType = "text/plain";
        cont.Response.Write(html.ToString());
      }
    }
    /// <summary>
    /// Lists purchase lines across orders for the vendor and date. The target ids txtPurNbr and
    /// txtPurSeq are fixed here rather than posted. Both fields are filled, but change() fires only
    /// on txtPurSeq, after txtPurNbr has already been set.
    /// </summary>
    private void Queryrec_nbr(string vendorId, DateTime planRecvDate, string keyList)
    {
      DataTable dt = ReceivePurPO.GetRec(vendorId, planRecvDate, keyList);
      if (dt != null && dt.Rows.Count > 0)
      {
        StringBuilder html = new StringBuilder();

        html.Append("       <li data-role=\"list-divider\"> ");
        html.Append("         <table style='width:100%'>");
        html.Append("          <tr><td>");
        html.Append("            <table style='width:100%'><tr>");
        html.Append("              <td style='width:20%'>採購單號</td> ");
        html.Append("              <td style='width:20%'>料品代號</td> ");
        html.Append("              <td style='width:50%'>料品名稱</td> ");
        html.Append("              <td style='width:10%'>待入量</td> ");
        html.Append("            </tr></table> ");
        html.Append("          </td></tr><tr><td>");
        html.Append("            <table style='width:100%'><tr>");
        html.Append("              <td style='width:20%'>採購序號</td> ");
        html.Append("              <td style='width:20%'>採購單位</td> ");
        html.Append("              <td style='width:50%'>料品規格</td> ");
        html.Append("              <td style='width:10%'>採購量</td> ");
        html.Append("            </tr></table> ");
        html.Append("         </tr></table></li> ");
        foreach (DataRow dr in dt.Rows)
        {
          html.AppendFormat("<li><a onclick='$(\"#txtPurNbr\").val(\"{0}\");", dr["pur_nbr"].ToString().Trim());
          html.AppendFormat(" $(\"#txtPurSeq\").val(\"{0}\");$(\"#txtPurSeq\").change();' data-rel='back' href='#'> ", dr["pur_seq"].ToString().Trim());
          html.Append("    <table style='width:100%'><tr><td>");
          html.Append("            <table style='width:100%'><tr>");
          html.AppendFormat("    <td style='width:20%'>{0}</td> ", dr["pur_nbr"].ToString().Trim());
          html.AppendFormat("    <td style='width:20%'>{0}</td> ", dr["item_no"].ToString().Trim());
          html.AppendFormat("    <td style='width:50%'>{0}</td> ", dr["item_name"].ToString().Trim());
          html.AppendFormat("    <td style='width:10%'>{0}</td> ", dr["rec_qty"].ToString().Trim());
          html.Append("            </tr></table> ");
          html.Append("          </td></tr><tr><td>");
          html.Append("            <table style='width:100%'><tr>");
          html.AppendFormat("    <td style='width:20%'>{0}</td> ", dr["pur_seq"].ToString().Trim());
          html.AppendFormat("    <td style='width:20%'>{0}</td> ", dr["pur_unit"].ToString().Trim());
          html.AppendFormat("    <td style='width:50%'>{0}</td> ", dr["item_spk"].ToString().Trim());
          html.AppendFormat("    <td style='width:10%'>{0}</td> ", dr["pur_qty"].ToString().Trim());
          html.Append("            </tr></table> ");
          html.Append("      </tr></table></a></li>");
        }
        cont.Response.ContentType = "text/plain";
        cont.Response.Write(html.ToString());
      }
    }
    /// <summary>
    /// Stockroom picker. Besides setting toStockroom, each item's onclick enables or disables the
    /// jQuery Mobile text input toLocNo, and removes or adds the ui-disabled class on ToSLocNo,
    /// depending on whether loc_ctl is exactly "Y".
    /// </summary>
    private void QueryStockroom(string toStockroom,string toLocNo,string ToSLocNo)
    {
      DataTable dt = ReceivePurPO.GetStockroom();
      if (dt != null && dt.Rows.Count > 0)
      {
        StringBuilder html = new StringBuilder();

        html.Append("       <li data-role=\"list-divider\"> ");
        html.Append("         <table style='width:100%'>");
        html.Append("          <tr>");
        html.Append("            <td style='width:50%'>廠庫代碼</td> ");
        html.Append("            <td style='width:50%'>廠庫名稱</td> ");
        html.Append("          </tr> ");
        html.Append("         </table> ");
        html.Append("       </li> ");
        foreach (DataRow dr in dt.Rows)
        {
          html.Append("<li><a onclick='")
            .AppendFormat("$(\"#{0}\").val(\"{1}\");", JsAttr(toStockroom), dr["stockroom"].ToString().Trim())
            .AppendFormat("$(\"#{0}\").textinput(\"{1}\");", JsAttr(toLocNo), (dr["loc_ctl"].ToString() == "Y" ? "enable" : "disable"))
            .AppendFormat("{0}", (dr["loc_ctl"].ToString()=="Y")? string.Format("$(\"#{0}\").removeClass(\"ui-disabled\");",JsAttr(ToSLocNo)): string.Format(" $(\"#{0}\").addClass(\"ui-disabled\");",JsAttr(ToSLocNo)))
            .Append("' data-rel='back' href='#'>")
            .AppendFormat("     <table style='width:100%'><tr>")
            .AppendFormat("       <td style='width:50%'>{0}</td> ", dr["stockroom"].ToString().Trim())
            .AppendFormat("       <td style='width:50%'>{0}</td> ", dr["stockroom_name"].ToString().Trim())
            .Append("       </tr></table></a></li>");
        }
        cont.Response.ContentType = "text/plain";
        cont.Response.Write(html.ToString());
      }
    }
    /// <summary>
    /// Unit picker: the chosen item_unit goes into toUnit and change() fires on that field.
    /// </summary>
    private void QueryUnit(string toUnit)
    {
      DataTable dt = ReceivePurPO.GetUnit();
      if (dt != null && dt.Rows.Count > 0)
      {
        StringBuilder html = new StringBuilder();

        html.Append("       <li data-role=\"list-divider\"> ");
        html.Append("         <table style='width:100%'>");
        html.Append("          <tr>");
        html.Append("            <td style='width:50%'>單位代碼</td> ");
        html.Append("            <td style='width:50%'>單位名稱</td> ");
        html.Append("          </tr> ");
        html.Append("         </table> ");
        html.Append("       </li> ");
        foreach (DataRow dr in dt.Rows)
        {
          html.AppendFormat("<li><a onclick='$(\"#{2}\").val(\"{0}\"); $(\"#{2}\").change();' data-rel='back' href='#'>"
            + "<table style='width:100%'><tr><td style='width:50%'>{0}</td><td style='width:50%'>{1}</td></tr></table></a></li>",
            dr["item_unit"].ToString().Trim(),dr["item_unit_name"].ToString().Trim(),JsAttr(toUnit)
          );
        }
        cont.Response.ContentType = "text/plain";
        cont.Response.Write(html.ToString());
      }
    }
    /// <summary>
    /// Renders open purchase lines through Table.CreateTable. Each row of head and subhead is a
    /// label, a column and a width. columnKey makes pur_nbr and pur_seq the row key. The checkbox
    /// entry has an empty second element, and null is passed for the buttons.
    /// </summary>
    private void QueryPur(string vendorID, DateTime planRecvDate,string tableId,string keyList)
    {
      DataTable dt = ReceivePurPO.GetPur(vendorID, planRecvDate,keyList);
      if (dt != null && dt.Rows.Count > 0)
      {
        string[,] head = {
                  {"採購單號","pur_nbr","25%"}, {"序號","pur_seq","15%"}, {"料品名稱","item_name","45%"},{"待入量","wait_qty","15%"}
                };   
        string[,] subhead = {
                  {"料品代號","item_no","25%"},   
                  {"單位","pur_unit","15%"},
                  {"料品規格","item_spk","45%"},
                  {"採購量","pur_qty","15%"}
                };
        string[] columnKey = { "pur_nbr", "pur_seq" };
        string[] checkBoxFun = { "&nbsp;&nbsp;", "" };
        cont.Response.ContentType = "text/plain";
        cont.Response.Write(Table.CreateTable(dt, head, subhead, columnKey, tableId, "", checkBoxFun, null));
      }
    }
    /// <summary>
    /// Entry point without filters: pur_nbr, item_no and data_sort are passed as empty strings.
    /// </summary>
    private void QueryPur3Day(string vendorID, DateTime planRecvDate, string tableId, string keyList,string checkAll,string checkeach)
    {
      QueryPur3Day(vendorID, planRecvDate, tableId, keyList,checkAll,checkeach, "","","");
    }
    /// <summary>
    /// Loads purchase lines, may mark some as not receivable, then renders a three-level table with
    /// a select-all box. Each row keeps the checkRec value that GetPur returned, except in the
    /// future-plan-date case below.
    /// </summary>
    private void QueryPur3Day(string vendorID, DateTime planRecvDate, string tableId, string keyList, string checkAll, string checkeach,string pur_nbr,string item_no,string data_sort)
    {
      DataTable dt = ReceivePurPO.GetPur(vendorID, planRecvDate, keyList,pur_nbr,item_no,data_sort);
      DateTime now = DateTime.Now;
      DateTime linePlanRecvDate = planRecvDate;
      // Rows whose own plan date falls after this cutoff from ReceivePurPO.GetBeforeDay are the
      // candidates for blocking.
      DateTime beforeThreeDay = ReceivePurPO.GetBeforeDay(3,now);
      // now includes the time of day, while a date-only PlanRecvDate parses to midnight. So a plan
      // date equal to today is already past, and no row is changed.
      if (now < planRecvDate)
      {
        foreach (DataRow dr in dt.Rows)
        {
          // All three conditions must hold: required_operater exactly "R", a plan_recv_date that
          // parses, and that date after the cutoff. Each TryParse overwrites linePlanRecvDate, and
          // the comparison is skipped when parsing fails, so the initial value is never compared.
          if (dr["required_operater"].ToString().Equals("R") &&
            DateTime.TryParse(dr["plan_recv_date"].ToString(), out linePlanRecvDate) &&
            linePlanRecvDate > beforeThreeDay)
          {
            dr["checkRec"] = "false";
          }
        }
      }
      // Commits the checkRec edits, so every row is back in the Unchanged state before rendering.
      dt.AcceptChanges();
      // One header array per level of each rendered row. The widths on each level add up to 100%.
      List<string[,]> head2 = new List<string[,]> { 
          new string[,] {{"採購單號","pur_nbr","25%"}, {"序號","pur_seq","15%"}, {"料品名稱","item_name","45%"},{"待入量","wait_qty","15%"}},
          new string[,] {{"料品代號","item_no","25%"},{"單位","pur_unit","15%"},{"料品規格","item_spk","45%"},{"採購量","pur_qty","15%"}},
          new string[,] {{"可否收料","checkRec","40%"},{"預計到廠日","plan_recv_date","60%"}}
      };
      string[] columnKey = { "pur_nbr", "pur_seq" };
      // checkeach and checkAll are posted by the client and passed through unchanged as the
      // per-row and select-all entries.
      string[] checkBoxFun = { "&nbsp;&nbsp;", checkeach };
      string[] checkAllBoxFun = { "全選", checkAll };
      // An empty result writes nothing.
      if (dt != null && dt.Rows.Count > 0)
      {
        cont.Response.ContentType = "text/plain";
        cont.Response.Write(Table.CreateTable(dt, head2, columnKey, tableId, "", checkBoxFun, checkAllBoxFun, null, false));
      }
    }
    /// <summary>
    /// Plain GetRec passes an empty sort, so no CASE fragment is built.
    /// </summary>
    private void GetRec(string id, string tableId,string checkboxFun,string buttonFun, string endIndex)
    {
        GetRec(id,tableId,checkboxFun,buttonFun,endIndex,"");
    }
    /// <summary>
    /// Renders selected lines for the receipt list. id goes to ReceivePurPO.GetRec together with an
    /// optional sort fragment. The reply is JSON {html, json}, where json holds the raw rows.
    /// </summary>
    private void GetRec(string id,string tableId,string checkboxFun,string buttonFun, string endIndex,string sort)
    {
        endIndex = endIndex.Trim();
        StringBuilder sortSql = new StringBuilder();

        //有資料的話，將陣列轉成String GROUP位置
        if (sort != "null" && sort != "")
        {
            // Sort must deserialize to a table with a Key column, each key matching the
            // concatenation pur_nbr + pur_seq of a line.
            DataTable tmp1 = JsonConvert.DeserializeObject<DataTable>(sort);

            sortSql.Append(" CASE pur_nbr + pur_seq ");
            int i = 0;
            foreach (DataRow dr in tmp1.Rows)
            {
                // For keys K1 and K2 the fragment becomes CASE pur_nbr + pur_seq WHEN 'K1' THEN 0
                // WHEN 'K2' THEN 1 ELSE 999 END. Listed lines get their list position and all
                // other lines get 999. Single quotes in keys are doubled so they stay inside the
                // SQL literal.
                sortSql.AppendFormat(" WHEN '{0}' THEN {1}", dr["Key"].ToString().Replace("'", "''"), i);
                i++;
            }
            sortSql.Append(" ELSE 999 END ");
        }

        DataTable dt = ReceivePurPO.GetRec(id,sortSql.ToString());
        if (dt != null && dt.Rows.Count > 0)
        {
            string[,] head = {
                      {"採購單號","pur_nbr","20%"}, {"序號","pur_seq","15%"}, {"料品名稱","item_name","40%"},
                          {"廠庫","stockroom","10%"},{"收料量","rec_qty","15%"}
                    };
            string[,] subhead = {
                      {"料品代號","item_no","20%"},   
                      {"單位","pur_unit","15%"},
                      {"料品規格","item_spk","40%"},
                      {"儲位","loc_no","10%"},
                      {"採購量","pur_qty","15%"}
                    };
            string[] columnKey = { "pur_nbr", "pur_seq" };
            string[] checkBoxFun = { "&nbsp;&nbsp;", checkboxFun };
            string[] buttonFuns = { "更改", buttonFun };
            Data d = new Data();
            // endIndex must be an integer. It is trimmed first, and its length sets the padding of
            // the next index.
            int i = int.Parse(endIndex);
            // Example: "0" builds a full table with CreateTable and start index "1", while "007"
            // appends rows only, through CreateRows, starting at "008".
            d.html =  i == 0 ? Table.CreateTable(dt, head, subhead, columnKey, tableId, (i + 1).ToString().PadLeft(endIndex.Length, '0'), checkBoxFun, buttonFuns)
                          : Table.CreateRows(dt, head, subhead, columnKey, tableId, (i + 1).ToString().PadLeft(endIndex.Length, '0'), checkBoxFun, buttonFuns);
            d.json = JsonConvert.SerializeObject(dt);
            cont.Response.ContentType = "text/plain";
            cont.Response.Write(JsonConvert.SerializeObject(d));
        }
    }

    /// <summary>
    /// Renders posted line data without touching the database. item is one JSON object, or several
    /// separated by commas, wrapped in [] so Json.NET reads it as a table. Layout and index
    /// handling match GetRec, so rows added here look like rows loaded there.
    /// </summary>
    private void AddConfirm(string item, string tableId, string checkboxFun, string buttonFun,string endIndex)
    {
      DataTable dt = JsonConvert.DeserializeObject<DataTable>(string.Format("[{0}]", item));
      string[,] head = {
                  {"採購單號","pur_nbr","20%"}, {"序號","pur_seq","15%"}, {"料品名稱","item_name","40%"},
                      {"廠庫","stockroom","10%"},{"收料量","rec_qty","15%"}
                };
      string[,] subhead = {
                  {"料品代號","item_no","20%"},   
                  {"單位","pur_unit","15%"},
                  {"料品規格","item_spk","40%"},
                  {"儲位","loc_no","10%"},
                  {"採購量","pur_qty","15%"}
                };
      string[] columnKey = { "pur_nbr", "pur_seq" };
      string[] checkBoxFun = { "&nbsp;&nbsp;", checkboxFun };
      string[] buttonFun2 = { "更改", buttonFun };
      Data d = new Data();
      int i= int.Parse(endIndex);
      d.html = i == 0 ? Table.CreateTable(dt, head, subhead, columnKey, tableId, (i + 1).ToString().PadLeft(endIndex.Length, '0'), checkBoxFun, buttonFun2)
                        :Table.CreateRows(dt, head, subhead, columnKey, tableId, (i + 1).ToString().PadLeft(endIndex.Length, '0'), checkBoxFun, buttonFun2);

      
      d.json = JsonConvert.SerializeObject(dt);
      cont.Response.ContentType = "text/plain";
      cont.Response.Write(JsonConvert.SerializeObject(d));
    }
    /// <summary>
    /// Creates a receipt from the RecJson rows, passing the session's Acunt value as the user.
    /// SaveRec's return is written as text, while UpdateRec and deleteRec serialize their results
    /// as JSON.
    /// </summary>
    private void SaveRec(string recJson,string vendorId, string vendorName)
    {
      DataTable dt = JsonConvert.DeserializeObject<DataTable>(recJson);
      cont.Response.ContentType = "text/plain";
      cont.Response.Write(ReceivePurPO.SaveRec(dt, vendorId, vendorName, (string)cont.Session["Acunt"]));
    }
    /// <summary>
    /// orderNo selects the receipt to update, and the same Acunt session value is passed as the
    /// user.
    /// </summary>
    private void UpdateRec(string recJson, string vendorid, string vendorName,string orderNo)
    {
      DataTable dt = JsonConvert.DeserializeObject<DataTable>(recJson);
      cont.Response.ContentType = "text/plain";
      cont.Response.Write(JsonConvert.SerializeObject(ReceivePurPO.UpdateRec(dt, vendorid, vendorName,(string)cont.Session["Acunt"],orderNo)));
    }
    /// <summary>
    /// Passes orderNo straight to ReceivePurPO.DeleteRec and returns its result as JSON.
    /// </summary>
    private void deleteRec(string orderNo)
    {
      cont.Response.ContentType = "text/plain";
      cont.Response.Write(JsonConvert.SerializeObject(ReceivePurPO.DeleteRec(orderNo)));
    }
    /// <summary>
    /// Location picker for one item in one stockroom. The itemName argument is used as the id of
    /// the element that receives the chosen loc_no, not as an item name.
    /// </summary>
    private void QueryLocNo(string itemName, string Stockroom,string item_no)
    {
      DataTable dt = ReceivePurPO.GetLocNo(Stockroom,item_no);
      if (dt != null && dt.Rows.Count > 0)
      {
        StringBuilder html = new StringBuilder();

        html.Append("       <li data-role=\"list-divider\"> ");
        html.Append("         <table style='width:100%'>");
        html.Append("          <tr>");
        html.Append("            <td style='width:80%' colspan ='2' >料品</td> ");
        html.Append("            <td style='width:20%'>廠庫代號</td> ");
        html.Append("          </tr> ");
        html.Append("          <tr>");
        html.Append("            <td style='width:40%'>儲位代號</td> ");
        html.Append("            <td style='width:40%'>儲位說明</td> ");
        html.Append("            <td style='width:20%'>預設值</td> ");
        html.Append("          </tr> ");
        html.Append("         </table> ");
        html.Append("       </li> ");
        foreach (DataRow dr in dt.Rows)
        {
          html.AppendFormat("<li><a onclick='$(\"#{0}\").val(\"{1}\");'"
            + " data-rel='back' href='#'>", JsAttr(itemName), dr["loc_no"].ToString().Trim())
            .Append("     <table style='width:100%'><tr>")
            .AppendFormat("          <td style='width:80%' colspan ='2'>{0}</td>", dr["item_no"].ToString().Trim())
            .AppendFormat("          <td style='width:20%'>{0}</td>", dr["stockroom"].ToString().Trim())
            .Append("       </tr><tr>")
            .AppendFormat("          <td style='width:40%'>{0}</td>", dr["loc_no"].ToString().Trim())
            .AppendFormat("          <td style='width:40%'>{0}</td>", dr["loc_desc"].ToString().Trim())
            .AppendFormat("          <td style='width:20%'>{0}</td>", dr["loc_default"].ToString().Trim())
            .Append("</tr></table></a></li>");
        }
        cont.Response.ContentType = "text/plain";
        cont.Response.Write(html.ToString());
      }
    }
    /// <summary>
    /// Writes bare True or False text: True when ReceivePurPO.checkLocNo returns at least one row.
    /// </summary>
    private void checkLocNo(string stockroom,string loc_no)
    {
      string ret = "False";
      DataTable dt = ReceivePurPO.checkLocNo(stockroom, loc_no);
      if (dt != null && dt.Rows.Count > 0)
        ret = "True";
      cont.Response.ContentType = "text/plain";
      cont.Response.Write(ret);
    }

    /// <summary>
    /// Only the RV11 list passes keyin_date to GetDetail; RV14 and RV13 pass the receipt number
    /// alone.
    /// </summary>
    private void OrderRV11()
    {
      DataTable dt = ReceivePurPO.OrderRV11();
      WriteOrderList(dt, true);
    }
    private void OrderRV14()
    {
      DataTable dt = ReceivePurPO.OrderRV14();
      WriteOrderList(dt);
    }
    private void OrderRV13()
    {
      DataTable dt = ReceivePurPO.OrderRV13();
      WriteOrderList(dt);
    }
    private void WriteOrderList(DataTable dt)
    {
        WriteOrderList(dt, false);        
    }

    /// <summary>
    /// Writes a jQuery Mobile list of receipts, two lines per item. Each item calls the page's
    /// GetDetail with rec_nbr, plus keyin_date as yyyy-MM-dd when showOrderDate is set. modify_date
    /// and keyin_date go through DateTime.Parse, so an empty or invalid value on any row aborts the
    /// list with a 500.
    /// </summary>
    private void WriteOrderList(DataTable dt,bool showOrderDate)
    {
      
      if (dt != null && dt.Rows.Count > 0)
      {
        StringBuilder html = new StringBuilder();

        html.Append("       <li data-role=\"list-divider\"> ");
        html.Append("         <table style='width:100%'><tr><td>");
        html.Append("              <table style='width:100%'><tr>");
        html.Append("                 <td style='width:30%'>單據號碼</td> ");
        html.Append("                 <td style='width:30%'>修改者</td> ");
        html.Append("                 <td style='width:40%'>修改日期</td> ");
        html.Append("              </tr></table> ");
        html.Append("          </td></tr><tr><td> ");
        html.Append("              <table style='width:100%'><tr>");
        html.Append("                 <td style='width:30%'>輸入日期</td> ");
        html.Append("                 <td style='width:30%'>供應商代號</td> ");
        html.Append("                 <td style='width:40%'>供應商簡稱</td> ");
        html.Append("               </tr></table> ");
        html.Append("          </td></tr></table></li> ");
        foreach (DataRow dr in dt.Rows)
        {
          html.Append("<li>");
          if (showOrderDate)
          {
            html.AppendFormat("<a onclick=\"GetDetail('{0}','{1}');\" data-rel='back' href='#'>", dr["rec_nbr"].ToString().Trim(),
              DateTime.Parse(dr["keyin_date"].ToString()).ToString("yyyy-MM-dd"));
          }
          else
          {
            html.AppendFormat("<a onclick=\"GetDetail('{0}');\" data-rel='back' href='#'>", dr["rec_nbr"].ToString().Trim());
          }
          html.Append("<table style='width:100%'><tr><td>")
              .Append("   <table style='width:100%'><tr>")
              .AppendFormat("<td style='width:30%'>{0}</td>", dr["rec_nbr"].ToString().Trim())
              .AppendFormat("<td style='width:30%'>{0}</td>", dr["modifier"].ToString().Trim())
              .AppendFormat("<td style='width:40%'>{0}</td>", DateTime.Parse(dr["modify_date"].ToString()).ToString("yyyy-MM-dd"))
              .Append("   </tr></table> ")
              .Append("  </td></tr><tr><td> ")
              .Append("   <table style='width:100%'><tr>")
              .AppendFormat("<td style='width:30%'>{0}</td>", DateTime.Parse(dr["keyin_date"].ToString()).ToString("yyyy-MM-dd"))
              .AppendFormat("<td style='width:30%'>{0}</td>", dr["vendor_id"].ToString().Trim())
              .AppendFormat("<td style='width:40%'>{0}</td>", dr["vendor_name"].ToString().Trim())
              .Append("   </tr></table> ")
              .Append("</td></tr></table></a></li>");
        }
        cont.Response.ContentType = "text/plain";
        cont.Response.Write(html.ToString());
      }
    }

    /// <summary>
    /// Reloads the lines of one RV11 receipt into the tbRec table. The checkbox and button entries
    /// carry templates with a {0} placeholder. This CreateTable overload takes no start index,
    /// unlike the one GetRec uses. The reply is the same {html, json} pair.
    /// </summary>
    private void getOrderDetailRV11(string rec_nbr)
    {
      DataTable dt = ReceivePurPO.getOrderDetailOrderRV11(rec_nbr);
      if (dt != null && dt.Rows.Count > 0)
      {
        string[,] head = {
                  {"採購單號","pur_nbr","20%"}, {"序號","pur_seq","15%"}, {"料品名稱","item_name","40%"},
                      {"廠庫","stockroom","10%"},{"收料量","rec_qty","15%"}
                    };
        string[,] subhead = {
                  {"料品代號","item_no","20%"},   
                  {"單位","pur_unit","15%"},
                  {"料品規格","item_spk","40%"},
                  {"儲位","loc_no","10%"},
                  {"採購量","pur_qty","15%"}
                };
        string[] columnKey = { "pur_nbr", "pur_seq" };
        string[] checkBoxFun = { "&nbsp;&nbsp;", "checkBoxPur(\"{0}\")" };
        string[] buttonFuns = { "更改", "buttonPur(\"{0}\")" };
        Data d = new Data();
        d.html = Table.CreateTable(dt, head, subhead, columnKey, "tbRec", checkBoxFun, buttonFuns);
        d.json = JsonConvert.SerializeObject(dt);
        cont.Response.ContentType = "text/plain";
        cont.Response.Write(JsonConvert.SerializeObject(d));
      }
    }
    private void getOrderDetailRV14(string rec_nbr)
    {
      DataTable dt = ReceivePurPO.getOrderDetailOrderRV14(rec_nbr);
      if (dt != null && dt.Rows.Count > 0)
      {
        // RV14 uses a six-column subhead under a five-column head to fit lot_nbr; the widths on
        // each level still total 100%.
        string[,] head = {
                  {"採購單號","pur_nbr","20%"}, {"料品代號","item_no","20%"}, {"料品名稱","item_name","35%"},
                      {"廠庫","stockroom","10%"},{"驗收量","rec_qty","15%"}
                    };
        string[,] subhead = {
                  {"批號","lot_nbr","20%"},   
                  {"序號","pur_seq","10%"},
                  {"單位","pur_unit","10%"},
                  {"料品規格","item_spk","35%"},
                  {"儲位","loc_no","10%"},
                  {"採購量","pur_qty","15%"}
                };
        string[] columnKey = { "pur_nbr", "pur_seq" };
        string[] checkBoxFun = { "&nbsp;&nbsp;", "checkBoxPur(\"{0}\")" };
        string[] buttonFuns = { "更改", "buttonPur(\"{0}\")" };
        Data d = new Data();
        d.html = Table.CreateTable(dt, head, subhead, columnKey, "tbRec", checkBoxFun, buttonFuns);
        d.json = JsonConvert.SerializeObject(dt);
        cont.Response.ContentType = "text/plain";
        cont.Response.Write(JsonConvert.SerializeObject(d));
      }
    }
    private void getOrderDetailRV13(string rec_nbr)
    {
      DataTable dt = ReceivePurPO.getOrderDetailOrderRV13(rec_nbr);
      if (dt != null && dt.Rows.Count > 0)
      {
        string[,] head = {
                  {"收料單號","rec_nbr","20%"}, {"序號","rec_seq","15%"}, {"料品名稱","item_name","40%"},
                      {"廠庫","stockroom","10%"},{"驗退量","return_qty","15%"}
                    };
        string[,] subhead = {
                  {"料品代號","item_no","20%"},   
                  {"單位","rec_unit","15%"},
                  {"料品規格","item_spk","40%"},
                  {"儲位","loc_no","10%"},
                  {"待檢量","check_qty","15%"}
                };
        // RV13 rows are keyed by rec_nbr and rec_seq instead of the purchase keys, and they show
        // return and check quantities.
        string[] columnKey = { "rec_nbr", "rec_seq" };
        string[] checkBoxFun = { "&nbsp;&nbsp;", "checkBoxPur(\"{0}\")" };
        string[] buttonFuns = { "修改", "buttonPur(\"{0}\")" };
        Data d = new Data();
        d.html = Table.CreateTable(dt, head, subhead, columnKey, "tbRec", checkBoxFun, buttonFuns);
        d.json = JsonConvert.SerializeObject(dt);
        cont.Response.ContentType = "text/plain";
        cont.Response.Write(JsonConvert.SerializeObject(d));
      }
    }
    /// <summary>
    /// Encodes a client-supplied element id for use in a JavaScript string literal that sits inside
    /// a single-quoted HTML attribute. The order matters: JavaScript escaping first, then attribute
    /// encoding, so the browser strips the attribute layer before the script sees the escapes.
    /// Example: a"b becomes a\"b, then a\&amp;quot;b. A null value yields an empty string.
    /// </summary>
    private static string JsAttr(string value)
    {
      return HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(value ?? ""));
    }
    public bool IsReusable
    {
      get
      {
        return false;
      }
    }
    /// <summary>
    /// Reply shape for the table builders: html holds the rendered markup and json the same rows
    /// serialized. Json.NET keeps these exact field names in the output.
    /// </summary>
    class Data
    {
      public string json;
      public string html;
    }
    /// <summary>
    /// JSON reply of IsExistStockroom.
    /// </summary>
    class Stockroom
    {
      public bool isExist;
      public bool enableLocNo;
    }
    /// <summary>
    /// JSON reply of IsExistUnit. recQty carries the unit conversion rate or -1, not a quantity.
    /// </summary>
    class Unit
    {
      public string msg;
      public decimal recQty;
    }
  }
}
