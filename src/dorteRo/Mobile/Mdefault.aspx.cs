/*
 * Code-behind for a markup-only page; the load handler does nothing.
 */
using System;
using dorteRo.BO;

namespace dorteRo.Mobile
{
    public partial class Mdefault : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
