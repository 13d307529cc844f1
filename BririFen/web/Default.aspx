<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="System.Web.UI.Page" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
</asp:Content>
