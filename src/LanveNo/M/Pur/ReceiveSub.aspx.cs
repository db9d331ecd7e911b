/*
 * Fills the user label from the session account each time the page loads, postbacks included.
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
    public class ReceiveSub : System.Web.UI.Page
    {
        protected Label lbluser;
        protected DropDownList ddlprint;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Without an "Acunt" session value, the call to ToString throws before any lookup
            // runs.
            lbluser.Text = dorteRo.M.BO.Table.GetUserName(Session["Acunt"].ToString().Trim());
        }
    }
}
