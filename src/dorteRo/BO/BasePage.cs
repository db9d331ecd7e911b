/*
 * An empty base class for ASP.NET pages that adds no behavior of its own.
 */
namespace dorteRo.BO
{
    public class BasePage : System.Web.UI.Page
    {
    }
}
