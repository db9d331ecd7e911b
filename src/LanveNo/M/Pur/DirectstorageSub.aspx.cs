/*
 * Puts the current user's name into a label, looking it up from the session account on every
 * request.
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
    public class DirectstorageSub : System.Web.UI.Page
    {
        protected Label lbluser;
        protected DropDownList ddlprint;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Needs Session["Acunt"] to be set; if the entry is missing, ToString throws.
            lbluser.Text = dorteRo.M.BO.Table.GetUserName(Session["Acunt"].ToString().Trim());
        }
    }
}
