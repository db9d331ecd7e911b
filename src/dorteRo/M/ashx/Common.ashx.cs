/*
 * Serves the mobile pages' utility calls, chosen by the FunType form field: date arithmetic, the
 * user's printers, posting one ERP order, ERP printing, batch posting and logout. ProcessRequest
 * stops early when FunType or the session User is missing. Otherwise it stores the context in cont
 * for the action methods and ends the response after the action writes. ERP calls use
 * DorteRoFWKServiceSoapClient with the ERPDB app setting and credentials from Table.getUserInfo. A
 * non-empty error string from the service is thrown, logged through Table.log and turned into HTTP
 * 500.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.SessionState;
using dorteRo.BO;
using System.Data.SqlClient;
using System.Configuration;
using LanveNo.M.Pur.BO;
using LanveNo.ERP;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading;
using dorteRo.M.BO;
using dorteRo.BO.PO;

namespace dorteRo.M.ashx
{
    /// <summary>
    /// Common 的摘要描述
    /// </summary>
    public class Common : IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// Set in ProcessRequest before any action runs, and every action writes through it.
        /// Keeping it in a field works because IsReusable is false, so an instance is not shared
        /// between requests.
        /// </summary>
        private HttpContext cont;

        public void ProcessRequest(HttpContext context)
        {
            try
            {
                // A request without FunType gets an empty response.
                if (context.Request.Form["FunType"] == null)
                {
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
                    case "GetDateTime":
                        string addType = context.Request.Form["AddType"];
                        // A missing or empty AddNum means no shift. A non-numeric value makes
                        // int.Parse throw, which ends as HTTP 500.
                        int addNum = !string.IsNullOrEmpty(context.Request.Form["AddNum"]) ? int.Parse(context.Request.Form["AddNum"]) : 0;
                        GetDateTime(addType, addNum, context.Request.Form["Format"]);
                        break;
                    case "Getprint":
                        Getprint(context);
                        break;
                    case "CallERP"://呼叫ERP
                        CallERP(context.Request.Form["OrderType"], context.Request.Form["OrderNo"]);
                        break;
                    case "CallERPPrint"://呼叫ERP列印
                        CallERPPrint(context.Request.Form["PrintNo"], context.Request.Form["OrderType"], context.Request.Form["orderNo"]);
                        break;
                    case "batchpostingProcess":
                        batchpostingProcess(context.Request.Form["kind"],
                                context.Request.Form["SDate"],
                                context.Request.Form["EDate"],
                                context.Request.Form["OrderSNo"],
                                context.Request.Form["OrderENo"]);
                        break;
                    case "Logout":
                        Logout();
                        break;
                }

            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Table.log("Common.ashx", ex.Message);
                throw new HttpException(500, ex.Message);
            }

            context.Response.End();
        }

        //批次過帳作業
        private void batchpostingProcess(string kind, string SDate, string EDate, string OrderSNo, string OrderENo)
        {
            // Posts each order from GetOrderList for the given kind, date range and order-number
            // range, one ERP call per row. It then appends the ERP error messages for each
            // modifier and kind in GetOrderUserList and writes them as plain text. The first
            // non-empty error from the service throws, so later orders are not posted and nothing
            // is written.
            DataTable dt = null;
            DataTable dtU = null;

            //取得要傳送的資料
            dt = BatchpostingprocessPO.GetOrderList(kind, SDate, EDate, OrderSNo, OrderENo);
            dtU = BatchpostingprocessPO.GetOrderUserList(kind, SDate, EDate, OrderSNo, OrderENo);

            StringBuilder errorMessages = new StringBuilder();
            string _User = "";
            string _Password = "";
            string _ErrMsg = "";

            string _EDBName = ConfigurationManager.AppSettings["ERPDB"].ToString();//ERP的資料組合庫

            foreach (DataRow dr in dt.Rows)
            {
                // admin and systemadmin post as pcadmin. When getUserInfo finds the account, its
                // user_id and password are sent. Otherwise the modifier name goes out with an
                // empty password, which is reset each row so an earlier row's password is not
                // reused.
                _User = dr["modifier"].ToString().Trim();
                _Password = "";
                if (_User == "admin" || _User == "systemadmin")
                    _User = "pcadmin";
                DataTable dtERPUser = Table.getUserInfo(_User);
                if (dtERPUser.Rows.Count > 0)
                {
 
                   _User = dtERPUser.Rows[0]["user_id"].ToString().Trim();
                    _Password = dtERPUser.Rows[0]["password"].ToString().Trim();

                }
                //呼叫ERP過帳
                DorteRoFWKServiceSoapClient erpClient = new DorteRoFWKServiceSoapClient();
                _ErrMsg = erpClient.CallERP(_EDBName, _User, _Password, dr["kind"].ToString().Trim(), dr["rec_nbr"].ToString().Trim());
                erpClient.Close();

                if (!string.IsNullOrEmpty(_ErrMsg))
                {
                    throw new Exception(_ErrMsg);
                }

            }


            foreach (DataRow dr in dtU.Rows)
            {
                // The same admin mapping applies here, so pcadmin's messages are read. Messages
                // are joined with no separator.
                _User = dr["modifier"].ToString().Trim();

                if (_User == "admin" || _User == "systemadmin")
                    _User = "pcadmin";



                errorMessages.Append(Table.getERP_Error_Message(_User, dr["kind"].ToString().Trim()));

            }


            cont.Response.ContentType = "text/plain";
            cont.Response.Write(errorMessages.ToString());
            return;

        }

        /// <summary>
        /// 呼叫列印
        /// </summary>
        /// <param name="PrintNo"></param>
        /// <param name="OrderType"></param>
        /// <param name="orderNo"></param>
        private void CallERPPrint(string PrintNo, string OrderType, string orderNo)
        {
            // Asks the ERP service to print one order on printer PrintNo, using the ERP account
            // tied to the session's Acunt, and writes OK on success. If no account is found, empty
            // credentials are sent.
            string _ErrMsg = "";
            string _User = "";
            string _Password = "";


            string _EDBName = ConfigurationManager.AppSettings["ERPDB"].ToString();//ERP的資料組合庫


            DataTable dt = Table.getUserInfo((string)cont.Session["Acunt"]);
            if (dt.Rows.Count > 0)
            {
                _User = dt.Rows[0]["user_id"].ToString();
                _Password = dt.Rows[0]["password"].ToString();

            }
            //呼叫ERP列印
            DorteRoFWKServiceSoapClient erpClient = new DorteRoFWKServiceSoapClient();
            _ErrMsg = erpClient.CallERPPrint(_EDBName, _User, _Password, PrintNo, OrderType, orderNo);
            erpClient.Close();
            if (!string.IsNullOrEmpty(_ErrMsg))
            {
                throw new Exception(_ErrMsg);
            }

            cont.Response.ContentType = "text/plain";
            cont.Response.Write("OK");

        }

        /// <summary>
        /// 呼叫ERP
        /// </summary>
        /// <param name="OrderType"></param>
        /// <param name="OrderNo"></param>
        private void CallERP(string OrderType, string OrderNo)
        {
            // Posts one order, then reads the outcome back through Table.checkWebToErp.
            // posted_flag P gives Result True and anything else gives False. Message holds the ERP
            // error messages for the session account and the row's kind, and ERP holds the row's
            // ERP value. With no row, Result is False, Message is a fixed text and ERP is left
            // unset, so it serializes as null. The reply is a one-row table that Json.NET writes
            // as an array holding one object.
            string _ErrMsg = "";
            string _User = "";
            string _Password = "";

            string _EDBName = ConfigurationManager.AppSettings["ERPDB"].ToString();//ERP的資料組合庫
            OrderNo = OrderNo.Trim();

            DataTable dt = Table.getUserInfo((string)cont.Session["Acunt"]);
            if (dt.Rows.Count > 0)
            {
                _User = dt.Rows[0]["user_id"].ToString().Trim();
                _Password = dt.Rows[0]["password"].ToString().Trim();
            }
            //呼叫ERP過帳
            DorteRoFWKServiceSoapClient erpClient = new DorteRoFWKServiceSoapClient();
            _ErrMsg = erpClient.CallERP(_EDBName.Trim(), _User.Trim(), _Password.Trim(), OrderType.Trim(), OrderNo);
            erpClient.Close();
            // An error string that is only whitespace counts as success.
            if (!string.IsNullOrEmpty(_ErrMsg.Trim()))
            {
                throw new Exception(_ErrMsg.Trim());
            }


            DataTable dtResult = new DataTable();
            dtResult.Columns.Add("Result");
            dtResult.Columns.Add("Message");
            dtResult.Columns.Add("ERP");
            DataRow row = dtResult.NewRow();
            //去出錯誤訊息
            DataTable dtPosting = Table.checkWebToErp(OrderNo, OrderType.Trim());
            cont.Response.ContentType = "text/plain";
            if (dtPosting.Rows.Count > 0)
            {
                //如果 EDR Post_Flag=P表示過帳成功,回傳True,否則失敗,回傳False
                if (dtPosting.Rows[0]["posted_flag"].ToString() == "P")//過帳成功
                {
                    row["Result"] = "True";
                }
                else
                {
                    row["Result"] = "False";
                }
                row["Message"] = Table.getERP_Error_Message((string)cont.Session["Acunt"], dtPosting.Rows[0]["kind"].ToString());
                row["ERP"] = dtPosting.Rows[0]["ERP"].ToString();
            }
            else
            {
                row["Result"] = "False";
                row["Message"] = "資料異常";
            }

            dtResult.Rows.Add(row);

            cont.Response.ContentType = "text/plain";
            cont.Response.Write(JsonConvert.SerializeObject(dtResult));

        }

        /// <summary>
        /// 取得印表機資訊
        /// </summary>
        /// <param name="context"></param>
        private void Getprint(HttpContext context)
        {
            // Writes the printer rows for the session's Acunt as a JSON array of row objects. Here
            // the context parameter and cont are the same object.
            DataTable dt = Table.GetPrint((string)context.Session["Acunt"]);

            cont.Response.ContentType = "text/plain";
            cont.Response.Write(JsonConvert.SerializeObject(dt));
        }

        /// <summary>
        /// Shifts the server's local time by addNum days, months or years when addType is d, m or y
        /// in either case. Any other addType leaves the time unshifted. The result is written with
        /// the .NET format string, and a null format gives the general pattern. AddMonths clamps
        /// the day, so from the 31st, addType m with addNum -1 lands on the last day of the shorter
        /// month.
        /// </summary>
        private void GetDateTime(string addType, int addNum, string format)
        {
            DateTime now = DateTime.Now;
            switch (addType.ToLower())
            {
                case "d":
                    now = now.AddDays(addNum);
                    break;
                case "m":
                    now = now.AddMonths(addNum);
                    break;
                case "y":
                    now = now.AddYears(addNum);
                    break;
            }

            cont.Response.ContentType = "text/plain";
            cont.Response.Write(now.ToString(format));
        }

        /// <summary>
        /// Under Application.Lock, removes the session's User from the application-wide Online list
        /// so that concurrent updates do not interleave. It logs a tracked logout when
        /// AuthPO.IsTrack says so. It then clears User from the session, blanks the LoginInfo
        /// cookie's value and writes True.
        /// </summary>
        private void Logout()
        {
            bool result = false;
            cont.Application.Lock();
            List<string> Online;
            if (cont.Application["Online"] != null)
                Online = (List<string>)cont.Application["Online"];
            else
                Online = new List<string>();
            // List.Remove drops only the first match, so a user listed twice stays listed once.
            if (Online.Contains(cont.Session["User"].ToString())) Online.Remove(cont.Session["User"].ToString());
            cont.Application["Online"] = Online;
            cont.Application.UnLock();

            AuthPO po = new AuthPO();
            if (po.IsTrack(cont.Session["User"].ToString()))
            {
                po.Track("登出:LogOut");
            }
            cont.Session.Contents.Remove("User");
            if (cont.Request.Cookies["LoginInfo"] != null)
            {
                HttpCookie aCookie = new HttpCookie("LoginInfo");
                aCookie.Value = "";
                cont.Response.Cookies.Add(aCookie);
            }
            cont.Session["User"] = null;
            result = true;

            cont.Response.ContentType = "text/plain";
            cont.Response.Write(result);
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
