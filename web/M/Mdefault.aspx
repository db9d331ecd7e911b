<%@ Page Language="C#" MasterPageFile="~/M/Mobile.master" Inherits="dorteRo.Mobile.Mdefault" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
  <div data-menu="MainMenu"></div>
</asp:Content>
