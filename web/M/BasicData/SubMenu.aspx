<%@ Page Language="C#" MasterPageFile="~/M/Mobile.master" Inherits="LanveNo.M.MSubMenu" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
  <div data-menu="SubMenu" data-id="<%: Request.QueryString["ID"] %>"></div>
</asp:Content>
