/*
 * Master page for the mobile pages. Before any content runs, it sends visitors without a session
 * user to the mobile index page and remembers the requested page in Session NextPage. For
 * logged-in users it records a page-visit track entry when tracking is on for them. On load it
 * fills the header labels from configuration and shows the user name for the session account.
 */
using System;
using System.Data;
using System.IO.IsolatedStorage;
using dorteRo.BO;
using dorteRo.BO.PO;
using dorteRo.M.BO;

namespace dorteRo.Mobile
{
    public partial class Mobile : System.Web.UI.MasterPage
    {
        /// <summary>
        /// Looks up the user's rights for the current page path with the leading ~ removed, e.g.
        /// ~/M/Pur/X.aspx becomes /M/Pur/X.aspx. It returns null when there is no session user, the
        /// table is null or it has no rows.
        /// </summary>
        private dorteRo.BO.MUserInfo User
        {
            get
            {
                if (Session["User"] != null)
                {
                    AuthPO authPO = new AuthPO();
                    DataTable dt = authPO.GetMobileUserAuth((string)Session["User"], Request.AppRelativeCurrentExecutionFilePath.Replace("~", ""));

                    if (dt != null)
                    {
                        if (dt.Rows.Count > 0)
                        {
                            return new dorteRo.BO.MUserInfo(dt);
                        }
                    }
                }

                return null;
            }
        }

        protected void Page_Init(object sender, EventArgs e)
        {
            dorteRo.BO.UserAuth.KeepSessionLife();

            if (Session["User"] == null)
            {
                Session["NextPage"] = Request.AppRelativeCurrentExecutionFilePath.Replace("~", "");
                // Response.Redirect ends the response, so Page_Load never runs without a user and
                // its read of Session Acunt is not reached.
                Response.Redirect("~/M/index.html");
            }
            else
            {
                AuthPO authPO = new AuthPO();

                string mPage = (Request.AppRelativeCurrentExecutionFilePath.Replace("~", ""));

                if (authPO.IsTrack(Session["User"].ToString()) && !IsPostBack)
                    authPO.Track(mPage + "(" + sysUserTrackPO.GetFunctionPath(mPage, System.Threading.Thread.CurrentThread.CurrentCulture.Name) + ")");

            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            Panelhead.Text = dorteRo.BO.DBAccess.GetConfigValue("Head");
            lblmenu.Text = dorteRo.BO.DBAccess.GetConfigValue("Head");

            lbluser.Text = dorteRo.M.BO.Table.GetUserName(Session["Acunt"].ToString().Trim());
        }
    }
}
