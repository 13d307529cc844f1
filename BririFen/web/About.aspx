<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="BririFen.About" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
  <h2>About</h2>
</asp:Content>
