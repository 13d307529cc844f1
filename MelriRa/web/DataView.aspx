<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" AutoEventWireup="true" Inherits="DataView" Title="Licence data value" %>
<asp:Content ID="DataViewContent" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Image ID="imgHeader" runat="server" />
    <h2><asp:Label ID="lblHeader" runat="server" /></h2>
    <p><asp:Label ID="lblSubHeader" runat="server" /><br /><asp:Label ID="lblInformation" runat="server" /></p>
    <asp:Label ID="lblError" runat="server" CssClass="error" />
    <asp:Label ID="lblInfo" runat="server" />
    <div><asp:Label ID="lblParameter" runat="server" /> <asp:TextBox ID="tbParameter" runat="server" /></div>
    <div><asp:Label ID="lblValue" runat="server" /> <asp:TextBox ID="tbValue" runat="server" /></div>
    <div><asp:CheckBox ID="chkVisibleInLicenseViewer" runat="server" /></div>
    <div>
        <a href="javascript:ASMasterAction('save')"><asp:Label ID="lblSave" runat="server" /></a>
        <a href="javascript:ASMasterAction('cancel')"><asp:Label ID="lblCancel" runat="server" /></a>
    </div>
    <asp:HiddenField ID="hfIdLicVal" runat="server" />
    <asp:HiddenField ID="hfIdLicValueSet" runat="server" />
</asp:Content>
