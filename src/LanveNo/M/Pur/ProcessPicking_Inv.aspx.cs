/*
 * Shows the user name for the account held in session state, refreshing it each time the page
 * loads.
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
    public class ProcessPicking_Inv : System.Web.UI.Page
    {
        protected Label lbluser;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Whitespace around the stored account is trimmed before the name is looked up.
            lbluser.Text = dorteRo.M.BO.Table.GetUserName(Session["Acunt"].ToString().Trim());
        }
    }
}
