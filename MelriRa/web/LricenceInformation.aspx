<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" AutoEventWireup="true" Inherits="LicenceInformation" Title="Analyse key" %>
<asp:Content ID="LicenceInformationContent" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Image ID="imgHeader" runat="server" />
    <h2><asp:Label ID="lblHeader" runat="server" /></h2>
    <p><asp:Label ID="lblSubHeader" runat="server" /><br /><asp:Label ID="lblInformation" runat="server" /></p>
    <asp:Label ID="lblError" runat="server" CssClass="error" />
    <p><asp:Label ID="lblReqInfo" runat="server" /></p>
    <div><asp:Label ID="lblKey" runat="server" /> <asp:TextBox ID="tbKey" runat="server" />
        <asp:RequiredFieldValidator ID="rfvKey" runat="server" ControlToValidate="tbKey" /></div>
    <div><asp:Button ID="btnAnalyseKey" runat="server" OnClick="btnAnalyseKey_Click" />
        <asp:Button ID="btnCancel" runat="server" OnClick="btnCancel_Click" CausesValidation="false" /></div>
    <asp:Label ID="lblResult" runat="server" />
</asp:Content>
