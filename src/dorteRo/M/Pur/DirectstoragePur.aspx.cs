/*
 * Shows the current user's name by passing the trimmed session account to Table.GetUserName
 * whenever the page loads.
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
    public class DirectstoragePur : System.Web.UI.Page
    {
        protected Label lbluser;
        protected DropDownList ddlprint;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Relies on Session["Acunt"] being set earlier; if it is absent, ToString throws.
            lbluser.Text = dorteRo.M.BO.Table.GetUserName(Session["Acunt"].ToString().Trim());

        }
    }
}
