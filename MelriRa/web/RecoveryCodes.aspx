<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" AutoEventWireup="true" Inherits="RecoveryCodes" Title="Recovery codes" %>
<asp:Content ID="RecoveryCodesContent" ContentPlaceHolderID="MainContent" runat="server">
    <h1><asp:Image ID="imgHeader" runat="server" Visible="false" /><asp:Label ID="lblHeader" runat="server" /></h1>
    <div><asp:Label ID="lblError" runat="server" CssClass="Error" /><asp:Label ID="lblInfo" runat="server" CssClass="Info" /></div>
    <div><asp:Label ID="lblInformation" runat="server" /></div>
    <div>
        <a href="javascript:ASMasterAction('recoverycodes')"><asp:Label ID="lblRecoveryCodes" runat="server" /></a>
        <a href="javascript:ASMasterAction('next')"><asp:Label ID="lblNext" runat="server" /></a>
    </div>
</asp:Content>
