/*
 * Shows, on every load, the user name found for the account id stored in Session["Acunt"]; that
 * session value must already exist.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using dorteRo.M.BO;

namespace LanveNo.M.Pur
{
    public class BatchpostingprocessSub : System.Web.UI.Page
    {
        protected Label lbluser;

        protected void Page_Load(object sender, EventArgs e)
        {
            lbluser.Text = dorteRo.M.BO.Table.GetUserName(Session["Acunt"].ToString().Trim());
        }
    }
}
