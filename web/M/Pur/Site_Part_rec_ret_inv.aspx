<%@ Page Language="C#" MasterPageFile="~/M/Mobile.master" Inherits="LanveNo.M.Pur.Site_Part_rec_ret_inv" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
  <asp:Label ID="lbluser" runat="server" />
</asp:Content>
