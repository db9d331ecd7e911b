<%@ Page Language="C#" Inherits="dorteRo.Mobile.MLogin" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
  <meta charset="utf-8" />
  <meta name="viewport" content="width=device-width, initial-scale=1" />
  <title>登入</title>
</head>
<body>
  <form id="form1" runat="server">
    <h1><asp:Label ID="lblheader" runat="server" /></h1>
    <asp:ScriptManager ID="ScriptManager1" runat="server" />
    <asp:UpdatePanel ID="UpdatePanel1" runat="server">
      <ContentTemplate>
        <asp:CustomValidator ID="cvErr" runat="server" Display="Dynamic" ForeColor="Red" />
        <p>帳號 <asp:TextBox ID="txtAccount" runat="server" /></p>
        <p>密碼 <asp:TextBox ID="txtPwd" runat="server" TextMode="Password" /></p>
        <p><asp:Button ID="btnLogin" runat="server" Text="登入" OnClick="btnLogin_Click" /></p>
        <asp:Label ID="lblMsg" runat="server" Visible="false" ForeColor="Red" />
      </ContentTemplate>
    </asp:UpdatePanel>
    <asp:Label ID="lblAccountErr" runat="server" Visible="false" Text="帳號不存在" />
    <asp:Label ID="lblPwdErr" runat="server" Visible="false" Text="密碼錯誤" />
    <asp:Label ID="lblDBErr" runat="server" Visible="false" Text="資料庫連線失敗" />
    <asp:Label ID="lblAuntNO" runat="server" Visible="false" Text="帳號已停用" />
    <asp:Label ID="lblOverTimeInterval" runat="server" Visible="false" Text="試用期限已過，請聯絡系統廠商" />
    <asp:Label ID="lblKey" runat="server" Visible="false" Text="系統尚未授權，請聯絡系統廠商" />
    <p><asp:Label ID="lblfooter" runat="server" /></p>
  </form>
</body>
</html>
