/*
 * Replies to every request with the fixed text Hello World and reads no input or session.
 */
using System.Web;
using dorteRo.BO;
using Newtonsoft.Json;

namespace eAIServer.ashx
{
    /// <summary>
    /// Hello 的摘要描述
    /// </summary>
    public class Hello : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            context.Response.Write("Hello World");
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
