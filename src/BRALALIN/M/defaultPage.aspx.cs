/*
 * Page code-behind whose load handler is empty, so only the markup renders.
 */
using System;
using dorteRo.BO;

namespace BRALALIN.M
{
    public partial class defaultPage : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
