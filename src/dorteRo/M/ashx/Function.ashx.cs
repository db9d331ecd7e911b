/*
 * Builds the mobile menu HTML from the MMenu rows for the session's User and sends it as one JSON
 * string. FunType selects one of three views: the home grid of top-level entries, the buttons
 * under one parent, or the side-panel list. Links are prefixed with the application path, which is
 * left empty when that path is the root. An icon is used only when its Pic_Path file exists;
 * otherwise error.png is shown. A missing FunType gives an empty response, and a missing User
 * redirects to the mobile index page.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.Script.Serialization;
using dorteRo.BO;
using dorteRo.M.BO;

namespace dorteRo.M.ashx
{
    /// <summary>
    /// Function 的摘要描述
    /// </summary>
    public class Function : IHttpHandler, IRequiresSessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                if (context.Request.Form["FunType"] == null)
                {
                    context.Response.End();
                }

                UserAuth.KeepSessionLife();
                if (context.Session["User"] == null)
                {
                    // Redirect ends the response itself by throwing ThreadAbortException, which
                    // the catch rethrows, so the End after it is not reached.
                    context.Response.Redirect("~/M/index.html");
                    context.Response.End();
                }
                switch (context.Request.Form["FunType"])
                {
                    case "MainMenu":
                        MainMenu(context);
                        break;
                    case "SubMenu":
                        SubMenu(context);
                        break;
                    case "GetPanelMenu":
                        GetPanelMenu(context);
                        break;
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Table.log("Function.ashx", ex.Message);
                throw new HttpException(500, ex.Message);
            }

            context.Response.End();
        }

        /// <summary>
        /// Writes a fixed link to Mdefault.aspx first. Then each top-level row in Seq order gets a
        /// divider with its icon and name, followed by its children in Seq order, indented with
        /// non-breaking spaces. Children are filtered from the same DataTable with
        /// DataTable.Select, so one query serves both levels. Rows nested deeper than two levels
        /// are not shown.
        /// </summary>
        private void GetPanelMenu(HttpContext context)
        {
            DataTable dt = MMenu.GetPanelMenu(context.Session["User"].ToString().Trim());
            StringBuilder sb = new StringBuilder();
            // When the site is at the root, ApplicationPath is /, and using it would double the
            // slash. It is replaced by an empty string, so under /app the link is
            // /app/M/Mdefault.aspx and at the root it is /M/Mdefault.aspx.
            sb.AppendFormat(" <li data-theme=\"e\"><a href=\"{0}/M/Mdefault.aspx\" data-inset='true' class=\"ui-link-inherit\" data-ajax=\"false\">主選單</a></li> ", context.Request.ApplicationPath == "/" ? "" : context.Request.ApplicationPath);
            string url_ = "#";

            if (dt.Rows.Count > 0)
            {
                DataRow[] drs = dt.Select("Parent_ID IS NULL", "Seq ASC");
                foreach (DataRow dr in drs)
                {
                    sb.Append("<li data-theme=\"e\" data-role=\"list-divider\"> ");
                    sb.Append("   <a href='#' data-inset='true' class=\"ui-link-inherit\" data-ajax=\"false\" ><div>");

                    // The stored path is mapped as ~ followed by the path, so the file check
                    // happens under the site root.
                    if (File.Exists(HttpContext.Current.Server.MapPath(string.Format("~{0}", dr["Pic_Path"].ToString().Trim()))))
                    {
                        sb.AppendFormat("      <img src=\"{0}{1}\" alt=\"\"  style=\"width: 10%;\" /> {2}</div></a></li>", (context.Request.ApplicationPath == "/" ? "" : context.Request.ApplicationPath), dr["Pic_Path"].ToString().Trim(), dr["Name"].ToString().Trim());
                    } else
                    {
                        sb.AppendFormat("      <img src=\"../Image/error.png\" alt=\"\"  style=\"width: 10%;\" />{0}</div></a></li>",dr["Name"].ToString().Trim());
                    }
                    
                    DataRow[] drs2 = dt.Select("Parent_ID='" + dr["Function_ID"] + "'", "Seq ASC");
                    foreach (DataRow dr2 in drs2)
                    {
                        // A child whose Path file is missing still appears, but gotoUrl then gets
                        // the application path followed by #, for example /app#.
                        if (File.Exists(HttpContext.Current.Server.MapPath(string.Format("~{0}", dr2["Path"].ToString().Trim()))))
                        {
                            url_ = dr2["Path"].ToString().Trim();
                        }
                        else
                        {
                            url_ = "#";
                        }
                        sb.AppendFormat("  <li data-theme=\"e\"><a href='javascript: gotoUrl(\"{0}{1}\");' data-inset='true' class=\"ui-link-inherit\" data-ajax=\"false\">&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;{2}</a></li>", context.Request.ApplicationPath == "/" ? "" : context.Request.ApplicationPath, url_, dr2["Name"].ToString().Trim());
                    }

                }
            }

            // sb always holds at least the Mdefault link, so this panel is always written.
            if (sb.Length > 0)
            {
                htmlout(context, sb.ToString());
            }
        }

        private void MainMenu(HttpContext context)
        {
            // Lays out top-level entries three per table row: row counts cells and starts a new tr
            // after each third cell, so four entries give rows of three and one. An entry with a
            // null, empty or # Path calls SubMenu with its Function_ID. Otherwise it links to Path
            // without checking that the file exists. With no rows, nothing is written.
            DataTable dt = MMenu.GetMasterMenu(context.Session["User"].ToString().Trim());
            if (dt.Rows.Count > 0)
            {
                StringBuilder sb = new StringBuilder();

                sb.Append("<table style=\"width: 100%;\">");
                sb.Append("<tr>");

                int row = 0;
                foreach (DataRow dr in dt.Rows)
                {
                    row++;
                    sb.Append(" <td style=\"text-align: center;\">");
                    sb.Append("   <br /> ");
                    if (dr["Path"] == DBNull.Value || string.IsNullOrEmpty(dr["Path"].ToString()) || dr["Path"].ToString().Trim() == "#")
                    {
                        sb.AppendFormat("   <a href='javascript: SubMenu(\"{0}\");'  >", dr["Function_ID"].ToString().Trim());
                    }
                    else
                    {
                        sb.AppendFormat("   <a href='javascript: gotoUrl(\"{0}{1}\");' >", context.Request.ApplicationPath == "/" ? "" : context.Request.ApplicationPath, dr["Path"].ToString());
                    }
                    if (File.Exists(HttpContext.Current.Server.MapPath(string.Format("~{0}", dr["Pic_Path"].ToString().Trim()))))
                    {
                        sb.AppendFormat("      <img src=\"{0}{1}\" alt=\"\"  style=\"width: 50%;\" />", context.Request.ApplicationPath == "/" ? "" : context.Request.ApplicationPath, dr["Pic_Path"].ToString().Trim());
                    }
                    else
                    {
                        sb.Append("      <img src=\"../Image/error.png\" alt=\"\"  style=\"width: 33%;\" />");
                    }
                    sb.Append("</a>");
                    
                    sb.Append("   <br />");

                    sb.Append(dr["Name"].ToString().Trim());
                    sb.Append("   <br />");


                    sb.Append("</td> ");
                    if (row == 3)
                    {
                        row = 0;
                        sb.Append("</tr>");
                        sb.Append("<tr>");
                    }

                }
                sb.Append("</tr>");
                sb.Append("</table>");

                //序列化成json
                htmlout(context, sb.ToString());
            }
        }

        private void SubMenu(HttpContext context)
        {
            // The ID form field is the parent's Function_ID, as passed by the SubMenu calls that
            // MainMenu writes. Each child becomes a button that calls gotoUrl, and a child whose
            // Path file is missing links to #. With no children, nothing is written.
            DataTable dt = MMenu.GetSubMenu(context.Session["User"].ToString().Trim(), context.Request.Form["ID"]);
            if (dt.Rows.Count > 0)
            {
                StringBuilder sb = new StringBuilder();

                string url_ = "#";
                foreach (DataRow dr in dt.Rows)
                {
                    if (File.Exists(HttpContext.Current.Server.MapPath(string.Format("~{0}", dr["Path"].ToString().Trim()))))
                    {
                        url_ = dr["Path"].ToString().Trim();
                    }
                    else
                    {
                        url_ = "#";
                    }
                    sb.AppendFormat(" <div onclick=\"gotoUrl('{0}{1}');\" data-ajax= \"false\"  data-icon=\"arrow-r\"  data-iconpos=\"right\" data-role=\"button\" data-theme=\"d\"><div id = \"eaiMSubMenu\">{2}</div></div> ", (context.Request.ApplicationPath == "/" ? "" : context.Request.ApplicationPath), url_, dr["Name"].ToString().Trim());

                }

                htmlout(context, sb.ToString());
            }
        }

        /// <summary>
        /// JavaScriptSerializer turns the HTML into a single quoted and escaped JSON string, so the
        /// body is a string literal, not raw HTML.
        /// </summary>
        public void htmlout(HttpContext context, string outputHtml)
        {
            //序列化成json
            JavaScriptSerializer js = new JavaScriptSerializer();
            string json = js.Serialize(outputHtml);

            context.Response.ContentType = "text/plain";
            context.Response.Write(json);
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
