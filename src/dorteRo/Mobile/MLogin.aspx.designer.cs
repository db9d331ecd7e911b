namespace dorteRo.Mobile
{
    public partial class MLogin
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.Label lblheader;
        protected global::System.Web.UI.ScriptManager ScriptManager1;
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.CustomValidator cvErr;
        protected global::System.Web.UI.WebControls.TextBox txtAccount;
        protected global::System.Web.UI.WebControls.TextBox txtPwd;
        protected global::System.Web.UI.WebControls.Button btnLogin;
        protected global::System.Web.UI.WebControls.Label lblMsg;
        protected global::System.Web.UI.WebControls.Label lblAccountErr;
        protected global::System.Web.UI.WebControls.Label lblPwdErr;
        protected global::System.Web.UI.WebControls.Label lblDBErr;
        protected global::System.Web.UI.WebControls.Label lblAuntNO;
        protected global::System.Web.UI.WebControls.Label lblOverTimeInterval;
        protected global::System.Web.UI.WebControls.Label lblKey;
        protected global::System.Web.UI.WebControls.Label lblfooter;
    }
}
