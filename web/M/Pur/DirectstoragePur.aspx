<%@ Page Language="C#" MasterPageFile="~/M/Mobile.master" Inherits="dorteRo.M.Pur.DirectstoragePur" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
  <asp:Label ID="lbluser" runat="server" />
  <asp:DropDownList ID="ddlprint" runat="server" />
</asp:Content>
