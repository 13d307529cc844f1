<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" AutoEventWireup="true" Inherits="ChangePassword" Title="Change password" %>
<asp:Content ID="ChangePasswordContent" ContentPlaceHolderID="MainContent" runat="server">
    <h1><asp:Image ID="imgHeader" runat="server" Visible="false" /><asp:Label ID="lblHeader" runat="server" /></h1>
    <div><asp:Label ID="lblSubHeader" runat="server" /></div>
    <div><asp:Label ID="lblInformation" runat="server" /></div>
    <div><asp:Label ID="lblError" runat="server" CssClass="Error" /><asp:Label ID="lblInfo" runat="server" CssClass="Info" /></div>
    <div><asp:Label ID="lblUsername" runat="server" /> <asp:Label ID="lblUsernameTxt" runat="server" /></div>
    <div id="divOldPwd" runat="server"><asp:Label ID="LabelOldPwd" runat="server" /> <asp:TextBox ID="tbOldPassword" runat="server" TextMode="Password" /></div>
    <div><asp:Label ID="LabelNewPwd" runat="server" /> <asp:TextBox ID="tbNewPassword" runat="server" TextMode="Password" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidatorNewPassword" runat="server" ControlToValidate="tbNewPassword" Display="Dynamic" /></div>
    <div><asp:Label ID="LabelRep" runat="server" /> <asp:TextBox ID="tbRepetition" runat="server" TextMode="Password" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidatorRepetition" runat="server" ControlToValidate="tbRepetition" Display="Dynamic" /></div>
    <div>
        <a href="javascript:ASMasterAction('save')"><asp:Label ID="lblSave" runat="server" /></a>
        <a href="javascript:ASMasterAction('cancel')"><asp:Label ID="lblCancel" runat="server" /></a>
    </div>
    <div><asp:HyperLink ID="hlUserSettings2" runat="server" /> <asp:HyperLink ID="hlCustomizeViewAndModifyScreen" runat="server" /></div>
</asp:Content>
