<%@ Page Language="C#" MasterPageFile="~/M/Mobile.master" Inherits="LanveNo.M.Pur.Batchpostingprocess" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
  <asp:Label ID="lbluser" runat="server" />
</asp:Content>
