/*
 * Writes the user name for the session's account into a label on every page load.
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
    public class ReceivePur : System.Web.UI.Page
    {
        protected Label lbluser;
        protected DropDownList ddlprint;

        protected void Page_Load(object sender, EventArgs e)
        {
            // The label is rewritten on postbacks too, because nothing checks IsPostBack.
            lbluser.Text = dorteRo.M.BO.Table.GetUserName(Session["Acunt"].ToString().Trim());

        }
    }
}
