/*
 * Serves a POST that, for a logged-in session, looks up orders by kind, date range and
 * order-number range and returns them as jQuery Mobile list items. ProcessRequest checks the
 * FunType form field and the session user, keeps the context in a field and dispatches on FunType.
 * GetOrderList fetches rows from BatchpostingprocessPO and writes the markup through that stored
 * context. Tapping an item copies its order number into the page input whose id the caller passed,
 * then goes back. Errors are logged and turned into an HTTP 500.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.SessionState;
using dorteRo.BO;
using LanveNo.M.Pur.BO;
using Newtonsoft.Json;
using dorteRo.M.BO;

namespace LanveNo.M.Pur.ashx
{
    public class Batchpostingprocess : IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// Set by ProcessRequest before dispatch and read by GetOrderList; because IsReusable
        /// returns false, each request gets its own instance, so this field is never shared between
        /// requests.
        /// </summary>
        private HttpContext cont;

        public void ProcessRequest(HttpContext context)
        {
            try
            {
                if (context.Request.Form["FunType"] == null)
                {
                    // With no FunType the request ends here with an empty body.
                    context.Response.End();
                }

                UserAuth.KeepSessionLife();

                if (context.Session["User"] == null)
                {
                    context.Response.End();
                }

                cont = context;


                switch (context.Request.Form["FunType"])
                {

                    case "GetOrderList":
                        // kind, the date pair and the order-number pair go to the query; TextBox
                        // is only used as the id of the input that a tapped row fills.
                        GetOrderList(context.Request.Form["kind"], context.Request.Form["SDate"], context.Request.Form["EDate"], context.Request.Form["OrderSNo"], context.Request.Form["OrderENo"], context.Request.Form["TextBox"]);
                        break;
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Response.End stops a request by throwing ThreadAbortException, so it is rethrown
                // untouched and normal early exits are not logged as errors.
                throw;
            }
            catch (Exception ex)
            {
                Table.log("Batchpostingprocess.ashx", ex.Message);
                // Any other failure, such as an unreadable date in GetOrderList, is logged under
                // the handler name and surfaces as HTTP 500 carrying the exception message.
                throw new HttpException(500, ex.Message);
            }

            // Reached after a handled FunType or an unknown one; an unknown FunType yields an
            // empty response.
            context.Response.End();
        }


        private void GetOrderList(string kind, string SDate, string EDate, string orderSNo, string orderENo, string textbox)
        {
            DataTable dt = BatchpostingprocessPO.GetOrderList(kind, SDate, EDate, orderSNo, orderENo);
            // Nothing is written when the query returns null or no rows, so the client then
            // receives an empty body.
            if (dt != null && dt.Rows.Count > 0)
            {
                StringBuilder sb = new StringBuilder();

                // The first item is a list divider with two header rows that match the two-row
                // layout of each order item below.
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
                    // Both the target id and the order number sit inside a JavaScript string
                    // inside an HTML attribute, so both go through ScriptAttr.
                    sb.AppendFormat("<a onclick=\"$(document.getElementById('{0}')).val('{1}');\" data-rel='back' href='#'>", ScriptAttr(textbox), ScriptAttr(dr["rec_nbr"].ToString().Trim()));
                    sb.Append("<table style='width:100%'><tr><td>");
                    sb.Append("   <table style='width:100%'><tr>");
                    sb.AppendFormat("<td style='width:30%'>{0}</td>", HttpUtility.HtmlEncode(dr["rec_nbr"].ToString().Trim()));
                    sb.AppendFormat("<td style='width:30%'>{0}</td>", HttpUtility.HtmlEncode(dr["modifier"].ToString().Trim()));
                    // DateTime.Parse throws on a value it cannot read, which abandons the whole
                    // list and ends in the HTTP 500 path.
                    sb.AppendFormat("<td style='width:40%'>{0}</td>", DateTime.Parse(dr["modify_date"].ToString()).ToString("yyyy-MM-dd"));
                    sb.Append("   </tr></table> ");
                    sb.Append("  </td></tr><tr><td> ");
                    sb.Append("   <table style='width:100%'><tr>");
                    sb.AppendFormat("<td style='width:30%'>{0}</td>", DateTime.Parse(dr["keyin_date"].ToString()).ToString("yyyy-MM-dd"));
                    sb.AppendFormat("<td style='width:30%'>{0}</td>", HttpUtility.HtmlEncode(dr["vendor_id"].ToString().Trim()));
                    sb.AppendFormat("<td style='width:40%'>{0}</td>", HttpUtility.HtmlEncode(dr["vendor_name"].ToString().Trim()));
                    sb.Append("   </tr></table> ");
                    sb.Append("</td></tr></table></a></li>");
                }
                cont.Response.ContentType = "text/plain";
                cont.Response.Write(sb.ToString());
            }
        }

        private static string ScriptAttr(string value)
        {
            // JavaScript-string encoding runs first and attribute encoding second, because the
            // browser decodes the attribute before it runs the script; a null value becomes an
            // empty string.
            return HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(value ?? ""));
        }

        public bool IsReusable
        {
            get { return false; }
        }
    }
}
