<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" AutoEventWireup="true" Inherits="CPRestartService" Title="Restart the customer portal" %>
<asp:Content ID="RestartContent" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Image ID="imgHeader" runat="server" />
    <h1><asp:Label ID="lblHeader" runat="server" /></h1>
    <p><asp:Label ID="lblInformation" runat="server" /></p>
    <asp:Label ID="lblError" runat="server" />
    <asp:Label ID="lblInfo" runat="server" />
    <div><a href="javascript:ASMasterAction('restart')"><asp:Label ID="lblRestart" runat="server" /></a></div>
</asp:Content>
