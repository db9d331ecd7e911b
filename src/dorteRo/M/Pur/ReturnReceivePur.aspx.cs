/*
 * Looks up the user name for the account stored in session and shows it in a label on each load.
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

namespace dorteRo.M.Pur
{
    public class ReturnReceivePur : System.Web.UI.Page
    {
        protected Label lbluser;
        protected DropDownList ddlprint;

        protected void Page_Load(object sender, EventArgs e)
        {
            // A null "Acunt" session entry throws at ToString before the lookup runs.
            lbluser.Text = dorteRo.M.BO.Table.GetUserName(Session["Acunt"].ToString().Trim());
        }
    }
}
