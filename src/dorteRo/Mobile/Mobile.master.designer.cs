namespace dorteRo.Mobile
{
    public partial class Mobile
    {
        protected global::System.Web.UI.WebControls.ContentPlaceHolder Script;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.Label Panelhead;
        protected global::System.Web.UI.WebControls.Label lblmenu;
        protected global::System.Web.UI.WebControls.Label lbluser;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder MainHeader;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder MainContent;
        protected global::System.Web.UI.WebControls.Label lblfooter;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder MainFooter;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder OtherPage;
    }
}
