/*
 * Signs users in to the mobile site. On first load it shows the configured header and blocks the
 * form when no license exists or a limited license is past its time interval. It can also sign a
 * user in directly from Account and Password request values. The login button checks the account
 * and shows one of several label-held messages on failure. Both paths end in LoginAction, which
 * adds the user to the application-wide online list, fills the session, sets the cookie, logs a
 * track entry when tracking is on, and redirects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using dorteRo.BO;

namespace dorteRo.Mobile
{
    public partial class MLogin : BO.BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // This is registered on every load, postbacks included, so that jQuery Mobile builds
            // its widgets again for newly rendered markup.
            System.Web.UI.ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "bind", " $(document).trigger('create');", true);

            if (!IsPostBack)
            {
                lblheader.Text = BO.DBAccess.GetConfigValue("Head");

                BO.SysSetInfo.SysSet sysSet = BO.SysSetInfo.GetSysSet();

                string closeMsg = "";
                BO.LicenseInfo.License license = BO.LicenseInfo.GetLicense();

                if (license == null)
                {
                    // The message texts come from labels in the page markup.
                    closeMsg = lblKey.Text;
                }
                else if (license.IsLimitVersion && license.IsOverTimeInterval())
                {
                    closeMsg = lblOverTimeInterval.Text;
                }

                if (closeMsg.Length > 0)
                {
                    lblMsg.Visible = true;
                    lblMsg.Text = closeMsg;
                    txtAccount.Enabled = false;
                    txtPwd.Enabled = false;
                    btnLogin.Enabled = false;
                }

                // Direct sign-in needs both values, an existing account with a true On_Work_Flag
                // and a matching decrypted password; any failure leaves a normal login form with
                // no message.
                if (!(string.IsNullOrEmpty(Request["Account"])) && !string.IsNullOrEmpty(Request["Password"]))
                {
                    BO.PO.AuthPO authPO = new BO.PO.AuthPO();
                    DataTable dt = authPO.GetUserByAcunt(Request["Account"]);

                    if (dt != null && dt.Rows.Count > 0)
                    {
                        if (bool.Parse(dt.Rows[0]["On_Work_Flag"].ToString().Trim()) && Security.Decryptor(dt.Rows[0]["Password"].ToString()) == Request["Password"])
                        {
                            // Marks a direct sign-in, so that LoginAction sends the user to
                            // defaultPage.aspx instead of Mdefault.aspx.
                            Session["App"] = true;
                            LoginAction(dt);
                        }
                    }
                }
            }
        }

        protected void btnLogin_Click(object sender, EventArgs e)
        {
            cvErr.ErrorMessage = "";
            BO.PO.AuthPO authPO = new BO.PO.AuthPO();

            DataTable dt = authPO.GetUserByAcunt(txtAccount.Text);

            // A null table is treated as a database failure, and zero rows as an unknown account.
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    // bool.Parse accepts only True or False text, in any letter case; any other
                    // stored value throws FormatException.
                    if (bool.Parse(dt.Rows[0]["On_Work_Flag"].ToString().Trim()))
                    {
                        if (Security.Decryptor(dt.Rows[0]["Password"].ToString()) == txtPwd.Text)
                        {
                            LoginAction(dt);
                        }
                        else
                        {
                            cvErr.ErrorMessage = lblPwdErr.Text;
                        }
                    }
                    else {
                        cvErr.ErrorMessage = lblAuntNO.Text;
                    }
                }
                else
                {
                    cvErr.ErrorMessage = lblAccountErr.Text;
                }
            }
            else
            {
                cvErr.ErrorMessage = lblDBErr.Text;
            }

            // Only failures reach this point with a message, because a successful LoginAction
            // calls Response.Redirect, which ends the response.
            if (cvErr.ErrorMessage.Length > 0)
            {
                cvErr.IsValid = false;
                cvErr.Visible = true;
            }
        }

        private void LoginAction(DataTable dt)
        {
            // The lock serializes the read-modify-write of the shared online list, so concurrent
            // logins cannot drop each other's IDs; each ID is added only once.
            Application.Lock();
            List<string> onlineList;

            if (Application["Online"] != null)
            {
                onlineList = (List<string>)Application["Online"];
            }
            else
            {
                onlineList = new List<string>();
            }

            if (!onlineList.Contains(dt.Rows[0]["ID"].ToString()))
            {
                onlineList.Add(dt.Rows[0]["ID"].ToString());
            }

            Application["Online"] = onlineList;
            Application.UnLock();

            // User and Acunt are the session keys that the handlers and the master page read to
            // tell whether someone is logged in and who is acting.
            Session["User"] = dt.Rows[0]["ID"].ToString();
            Session["Acunt"] = dt.Rows[0]["Acunt"].ToString();

            UserAuth.SetCookie(dt.Rows[0]["Acunt"].ToString(), dt.Rows[0]["Password"].ToString());

            BO.PO.AuthPO authPO = new BO.PO.AuthPO();

            if (authPO.IsTrack(Session["User"].ToString()))
                authPO.Track("登入");

            // Session App is set only by the direct sign-in in Page_Load, so a button login goes
            // to Mdefault.aspx.
            if (Session["App"] == null)
                Response.Redirect("~/M/Mdefault.aspx");
            else
                Response.Redirect("~/M/defaultPage.aspx");
        }
    }
}
