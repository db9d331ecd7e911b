/*
 * On each load, turns the session account into a user name and shows it in a label.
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
    public class StockQuery : System.Web.UI.Page
    {
        protected Label lbluser;

        protected void Page_Load(object sender, EventArgs e)
        {
            // The account value is trimmed first, so surrounding spaces never reach GetUserName.
            lbluser.Text = dorteRo.M.BO.Table.GetUserName(Session["Acunt"].ToString().Trim());
        }
    }
}
