<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" AutoEventWireup="true" Inherits="TwoFactorAuth" Title="Two-factor authentication" %>
<asp:Content ID="TwoFactorAuthContent" ContentPlaceHolderID="MainContent" runat="server">
    <h1><asp:Image ID="imgHeader" runat="server" Visible="false" /><asp:Label ID="lblHeader" runat="server" /></h1>
    <div><asp:Label ID="lblError" runat="server" CssClass="Error" /><asp:Label ID="lblInfo" runat="server" CssClass="Info" /></div>
    <div><asp:Label ID="lblInformation" runat="server" /></div>
    <div><asp:Label ID="lblDwonloadlnk" runat="server" /> <asp:HyperLink ID="hlGoogleAuthDwnld" runat="server" Target="_blank" /></div>
    <div><asp:Label ID="lblSetupQRCode" runat="server" /><br /><asp:Image ID="imgQrCode" runat="server" /></div>
    <div><asp:Label ID="lblManualCode" runat="server" /> <asp:Label ID="lblManualSetupCode" runat="server" /></div>
    <div><asp:Label ID="lblValidateInformation" runat="server" /></div>
    <div><asp:Label ID="lblValidateCode" runat="server" /> <asp:TextBox ID="txtCode" runat="server" autocomplete="off" />
        <a href="javascript:ASMasterAction('validate')"><asp:Label ID="lblValidateButton" runat="server" /></a></div>
    <div><asp:Label ID="lblValidationResult" runat="server" /></div>
    <asp:HiddenField ID="hfSecretAccessKey" runat="server" />
</asp:Content>
