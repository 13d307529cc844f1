<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" AutoEventWireup="true" Inherits="DisplayFields" Title="Display configuration" %>
<asp:Content ID="DisplayFieldsContent" ContentPlaceHolderID="MainContent" runat="server">
    <h1><asp:Image ID="imgHeader" runat="server" Visible="false" /><asp:Label ID="lblHeader" runat="server" /></h1>
    <div><asp:HyperLink ID="hlUserSettings" runat="server" />
        <asp:DropDownList ID="ddlUsers" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlUsers_SelectedIndexChanged" /></div>
    <div><asp:Label ID="lblError" runat="server" CssClass="Error" /><asp:Label ID="lblInfo" runat="server" CssClass="Info" /></div>
    <fieldset>
        <legend><asp:Label ID="lblHeaderAct" runat="server" /></legend>
        <div><asp:Label ID="lblInformation" runat="server" /></div>
        <asp:CheckBox ID="chkEntrykey" runat="server" /> <asp:CheckBox ID="chkProjectnameAct" runat="server" /> <asp:CheckBox ID="chkModuleIDAct" runat="server" />
        <asp:CheckBox ID="chkKeytype" runat="server" /> <asp:CheckBox ID="chkIsLocked" runat="server" /> <asp:CheckBox ID="chkTries" runat="server" />
        <asp:CheckBox ID="chkMaxTries" runat="server" /> <asp:CheckBox ID="chkCheckLicenceDays" runat="server" /> <asp:CheckBox ID="chkExternalGroup" runat="server" />
        <asp:CheckBox ID="chkExternalID" runat="server" /> <asp:CheckBox ID="chkCustomerNameAct" runat="server" /> <asp:CheckBox ID="chkEmailAct" runat="server" />
        <asp:CheckBox ID="chkCreated" runat="server" /> <asp:CheckBox ID="chkResellerAct" runat="server" /> <asp:CheckBox ID="chkCountry" runat="server" />
    </fieldset>
    <fieldset>
        <legend><asp:Label ID="lblSubHeader" runat="server" /></legend>
        <asp:CheckBox ID="chkRequestTime" runat="server" /> <asp:CheckBox ID="chkProjectname" runat="server" /> <asp:CheckBox ID="chkModuleID" runat="server" />
        <asp:CheckBox ID="chkTheKey" runat="server" /> <asp:CheckBox ID="chkCustomername" runat="server" /> <asp:CheckBox ID="chkEMail" runat="server" />
        <asp:CheckBox ID="chkIPAddress" runat="server" /> <asp:CheckBox ID="chkLicenceID" runat="server" /> <asp:CheckBox ID="chkRequesttype" runat="server" />
        <asp:CheckBox ID="chkResult" runat="server" /> <asp:CheckBox ID="chkFileDate" runat="server" /> <asp:CheckBox ID="chkFileVersion" runat="server" />
        <asp:CheckBox ID="chkLPVersion" runat="server" /> <asp:CheckBox ID="chkOEMname" runat="server" /> <asp:CheckBox ID="chkRunNo" runat="server" />
        <asp:CheckBox ID="chkReseller" runat="server" /> <asp:CheckBox ID="chkVersion" runat="server" /> <asp:CheckBox ID="chkCallerType" runat="server" />
    </fieldset>
    <fieldset>
        <legend><asp:Label ID="lblGeneralHeader" runat="server" /></legend>
        <asp:CheckBox ID="chkShowModulename" runat="server" />
    </fieldset>
    <div>
        <a href="javascript:ASMasterAction('save')"><asp:Label ID="lblSave" runat="server" /></a>
        <a href="javascript:ASMasterAction('cancel')"><asp:Label ID="lblCancel" runat="server" /></a>
    </div>
</asp:Content>
