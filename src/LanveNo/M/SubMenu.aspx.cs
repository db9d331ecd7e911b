/*
 * Page code-behind with an empty load handler; the page is markup only.
 */
using dorteRo.BO;
using System;

namespace LanveNo.M
{
    public partial class MSubMenu : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

    }
}
