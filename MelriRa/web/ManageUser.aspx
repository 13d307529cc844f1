<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" AutoEventWireup="true" Inherits="ActivationServer.ManageUser" Title="User" %>
<%@ Register TagPrefix="ajaxToolkit" Namespace="AjaxControlToolkit" Assembly="AjaxControlToolkit" %>
<asp:Content ID="ManageUserContent" ContentPlaceHolderID="MainContent" runat="server">
    <h1><asp:Image ID="imgHeader" runat="server" Visible="false" /><asp:Label ID="lblHeader" runat="server" /></h1>
    <div><asp:Label ID="lblSubHeader" runat="server" /> <asp:Image ID="userImage" runat="server" /> <asp:HyperLink ID="hlChangeAvatar" runat="server" Target="_blank" /></div>
    <div>
        <button id="btnUS" runat="server" type="button"><asp:HyperLink ID="hlUserSettings2" runat="server" /></button>
        <button id="btnCVMS" runat="server" type="button"><asp:HyperLink ID="hlCustomizeViewAndModifyScreen" runat="server" /></button>
    </div>
    <div><asp:Label ID="lblInformation" runat="server" /> (*<asp:Label ID="lblReqInfo" runat="server" />)</div>
    <div><asp:Label ID="lblError" runat="server" CssClass="Error" /><asp:Label ID="lblInfo" runat="server" CssClass="Info" /></div>
    <fieldset>
        <legend><asp:Label ID="lblLoginData" runat="server" /></legend>
        <div><asp:Label ID="lblUsername" runat="server" />* <asp:TextBox ID="tbUsername" runat="server" /></div>
        <div><asp:Label ID="lblFirstName" runat="server" /> <asp:TextBox ID="tbFirstName" runat="server" /></div>
        <div><asp:Label ID="lblLastName" runat="server" />* <asp:TextBox ID="tbLastName" runat="server" /></div>
        <div><asp:Label ID="lblAlias" runat="server" />* <asp:TextBox ID="tbAlias" runat="server" /></div>
    </fieldset>
    <fieldset>
        <legend><asp:Label ID="lblOtherData" runat="server" /></legend>
        <div><asp:Label ID="lblEMail" runat="server" />* <asp:TextBox ID="tbEmail" runat="server" /></div>
        <div><asp:Label ID="lblIPAddress" runat="server" /> <asp:TextBox ID="tbIPAddress" runat="server" /></div>
        <div><asp:Label ID="lblSessionTimeout" runat="server" /> <asp:TextBox ID="tbSessionTimeout" runat="server" />
            <ajaxToolkit:FilteredTextBoxExtender ID="fteSessionTimeout" runat="server" TargetControlID="tbSessionTimeout" /></div>
        <div><asp:Label ID="lblLastLogin" runat="server" /> <asp:Label ID="lblLastLoginTxt" runat="server" /></div>
        <div><asp:Label ID="lblLanguage" runat="server" /> <asp:DropDownList ID="ddlLanguages" runat="server" /></div>
        <div><asp:Label ID="lblDefaultProject" runat="server" /> <asp:DropDownList ID="ddlDefaultProject" runat="server" /></div>
        <div><asp:Label ID="lblDefaultView" runat="server" /> <asp:DropDownList ID="ddlDefaultView" runat="server" /></div>
        <div><asp:Label ID="lblTimezone" runat="server" /> <asp:DropDownList ID="ddlTimezone" runat="server" /></div>
        <div><asp:Label ID="lblTheme" runat="server" /> <asp:DropDownList ID="ddlTheme" runat="server" /></div>
        <div><asp:Label ID="lblTwoFactorAuth" runat="server" /></div>
        <div><asp:Label ID="lblAgreementDate" runat="server" /></div>
    </fieldset>
    <fieldset>
        <legend><asp:Label ID="lblRights" runat="server" /></legend>
        <div><asp:CheckBox ID="chkActive" runat="server" /></div>
        <div><asp:CheckBox ID="chkHighLevelPermissions" runat="server" /></div>
        <div><asp:CheckBox ID="chkAdminUser" runat="server" /> <asp:CheckBox ID="chkViewAndModify" runat="server" /> <asp:CheckBox ID="chkCanTools" runat="server" />
            <asp:CheckBox ID="chkCreateKeys" runat="server" /> <asp:CheckBox ID="chkReports" runat="server" /> <asp:CheckBox ID="chkDashboard" runat="server" />
            <asp:CheckBox ID="chkManagePortalUsers" runat="server" /></div>
        <div><asp:Label ID="lblProjects" runat="server" /> <asp:CheckBox ID="chkAllProjects" runat="server" />
            <asp:LinkButton ID="lbProjects" runat="server" OnClientClick="openProjectSelection(); return false;" />
            <asp:Label ID="lblNoProjectsAssigned" runat="server" /></div>
        <div><asp:Label ID="lblPermissions" runat="server" /> <asp:CheckBox ID="chkAllAddresses" runat="server" />
            <asp:CheckBox ID="chkAddressesWithKey" runat="server" /> <asp:CheckBox ID="chkAddressesWithoutKey" runat="server" /></div>
        <div><asp:CheckBox ID="chkLowLevelPermissions" runat="server" /></div>
        <div><asp:CheckBox ID="chkManualProductActivation" runat="server" /> <asp:CheckBox ID="chkDeactivateLicenseUsage" runat="server" />
            <asp:CheckBox ID="chkModifyNotes" runat="server" /> <asp:CheckBox ID="chkModifyAutomatedNotes" runat="server" />
            <asp:CheckBox ID="chkCreateAddressOrReseller" runat="server" /> <asp:CheckBox ID="chkMetrics" runat="server" />
            <asp:CheckBox ID="chkModifyKey" runat="server" /> <asp:CheckBox ID="chkDeleteKeyAddressReseller" runat="server" />
            <asp:CheckBox ID="chkModifyLicenseFiles" runat="server" /></div>
    </fieldset>
    <div>
        <a href="javascript:ASMasterAction('save')"><asp:Label ID="lblSave" runat="server" /></a>
        <a href="javascript:ASMasterAction('cancel')"><asp:Label ID="lblCancel" runat="server" /></a>
        <button id="btnDelete" runat="server" type="button" onclick="if (confirm(document.getElementById(clientIdOf('hfDeleteQuestion')).value)) ASMasterAction('delete');"><asp:Label ID="lblDelete" runat="server" /></button>
        <button id="btnResetPassword" runat="server" type="button" onclick="if (confirm(document.getElementById(clientIdOf('hfResetQuestion')).value)) ASMasterAction('reset');"><asp:Label ID="lblResetPassword" runat="server" /></button>
        <button id="btnResetTwoFactorAuth" runat="server" type="button" onclick="if (confirm(document.getElementById(clientIdOf('hfResetAuthQuestion')).value)) ASMasterAction('resettwofactorauth');"><asp:Label ID="lblResetTwoFactorAuth" runat="server" /></button>
    </div>
    <asp:HiddenField ID="hfDeleteQuestion" runat="server" />
    <asp:HiddenField ID="hfResetQuestion" runat="server" />
    <asp:HiddenField ID="hfResetAuthQuestion" runat="server" />
    <asp:HiddenField ID="hfPageCount" runat="server" />
    <asp:HiddenField ID="hfUserId" runat="server" />
    <asp:HiddenField ID="hfProjects" runat="server" />
    <asp:HiddenField ID="hfProjectError" runat="server" />
    <asp:HiddenField ID="hfReloadProjects" runat="server" />
    <script type="text/javascript">
        // the ids as the controls render them (ClientID), e.g. ctl00_MainContent_hfUserId
        function clientIdOf(id) { return '<%= hfUserId.ClientID %>'.replace('hfUserId', id); }
        // the popup lists the projects; after its selection the projects are assigned and the page reloads its lists
        function openProjectSelection() {
            ActivationServer.ManageUser.PrepareMultipleSelection('Projects');
            window.open('FormMultipleSelection.aspx', 'MultipleSelection', 'width=400,height=500,scrollbars=yes');
        }
        function multipleSelectionDone() {
            var result = ActivationServer.ManageUser.GetMultipleSelectionResult('Projects').value;
            var res = ActivationServer.ManageUser.AssignProjects(document.getElementById(clientIdOf('hfUserId')).value, result).value;
            if (res == 'error') alert(document.getElementById(clientIdOf('hfProjectError')).value);
            document.getElementById(clientIdOf('hfReloadProjects')).value = 'true';
            document.forms[0].submit();
        }
    </script>
</asp:Content>
