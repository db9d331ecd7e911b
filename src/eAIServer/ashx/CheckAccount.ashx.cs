/*
 * Answers a login post with JSON holding Auth and, when Auth is true, Menu. Menu is the result of
 * MenuPO.GetMenuList, already serialized, so it sits inside the reply as a JSON string.
 */
using System.Web;
using dorteRo.BO;
using eAIServer.PO;
using Newtonsoft.Json;

namespace eAIServer.ashx
{
    /// <summary>
    /// CheckAccount 的摘要描述
    /// </summary>
    public class CheckAccount : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            string Account = context.Request.Form["Account"];
            string Password = context.Request.Form["Password"];

            Result r = new Result();
            r.Auth = UserPO.Check(Account, Password);
            if (r.Auth)
                r.Menu = JsonConvert.SerializeObject(MenuPO.GetMenuList());

            context.Response.ContentType = "text/plain";
            context.Response.Write(JsonConvert.SerializeObject(r));
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Menu stays null when Auth is false.
        /// </summary>
        private class Result
        {
            public bool Auth;
            public string Menu;
        }
    }
}
