/*
 * Shows the logged-in account's user name by passing the session value to Table.GetUserName on
 * load.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Transactions;
using System.Data.SqlClient;
using dorteRo.M.BO;

namespace LanveNo.M.Pur
{
    public class Site_Part_rec_ret_inv : System.Web.UI.Page
    {
        protected Label lbluser;

        protected void Page_Load(object sender, EventArgs e)
        {
            // There is no IsPostBack check, so the lookup repeats on every request, not just the
            // first.
            lbluser.Text = dorteRo.M.BO.Table.GetUserName(Session["Acunt"].ToString().Trim());
        }
    }
}
