/*
 * Keeps a user logged in across session timeouts. At login the account and password are stored in
 * a cookie. Later, when the session has no user, the account is looked up again and the session
 * values are restored if the stored password matches the cookie's.
 */
using System;
using System.Data;
using System.Web;

namespace dorteRo.BO
{
    public class UserAuth
    {
        private const string CookieName = "LoginInfo";

        /// <summary> 登入資訊寫入 cookie (密碼為加密後的字串) </summary>
        public static void SetCookie(string acunt, string password)
        {
            HttpCookie cookie = new HttpCookie(CookieName);
            cookie.Values["Acunt"] = acunt;
            cookie.Values["Password"] = password;
            // HttpOnly hides the cookie from page scripts. No expiry is set, so the cookie lasts
            // only for the browser session.
            cookie.HttpOnly = true;
            HttpContext.Current.Response.Cookies.Add(cookie);
        }

        /// <summary> Session 逾時時以 cookie 的登入資訊還原 User 與 Acunt; 未登入者不處理 </summary>
        public static void KeepSessionLife()
        {
            HttpContext context = HttpContext.Current;
            if (context.Session["User"] != null)
                return;

            HttpCookie cookie = context.Request.Cookies[CookieName];
            if (cookie == null || string.IsNullOrEmpty(cookie.Values["Acunt"]))
                return;

            DataTable dt = new PO.AuthPO().GetUserByAcunt(cookie.Values["Acunt"]);
            // The cookie's password must equal the sysUser Password column exactly as a string, so
            // the cookie has to hold the value in the same form the table stores. A database error
            // (null table) or an unknown account leaves the session empty.
            if (dt != null && dt.Rows.Count > 0 && dt.Rows[0]["Password"].ToString() == cookie.Values["Password"])
            {
                context.Session["User"] = dt.Rows[0]["ID"].ToString();
                context.Session["Acunt"] = dt.Rows[0]["Acunt"].ToString();
            }
        }
    }
}
