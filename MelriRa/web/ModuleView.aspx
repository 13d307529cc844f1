<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" AutoEventWireup="true" Inherits="ModuleView" Title="Module values" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<asp:Content ID="ModuleViewContent" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Image ID="imgHeader" runat="server" />
    <h2><asp:Label ID="lblHeader" runat="server" /></h2>
    <p><asp:Label ID="lblSubHeader" runat="server" /><br /><asp:Label ID="lblInformation" runat="server" /></p>
    <asp:Label ID="lblError" runat="server" CssClass="error" />
    <asp:Label ID="lblInfo" runat="server" />
    <div><asp:Label ID="lblModuleId" runat="server" /> <asp:DropDownList ID="ddlModuleId" runat="server" onchange="mvModuleChanged(this.value)" /></div>
    <div><asp:Label ID="lblModuleName" runat="server" /> <asp:TextBox ID="tbModuleName" runat="server" /></div>
    <div><asp:Label ID="lblModuleType" runat="server" /> <asp:TextBox ID="tbModuleType" runat="server" /></div>
    <div><asp:Label ID="lblNumberOfLicenses" runat="server" /> <asp:TextBox ID="tbNumberOfLicenses" runat="server" /> <asp:DropDownList ID="ddlValue" runat="server" /></div>
    <div><asp:Label ID="lblValidUntilDay" runat="server" /> <asp:TextBox ID="tbValidUntilDay" runat="server" />
        <ajaxToolkit:CalendarExtender ID="ceValidUntilDay" runat="server" TargetControlID="tbValidUntilDay" /></div>
    <div><asp:Label ID="lblValidUntil" runat="server" /> <asp:TextBox ID="tbValidUntil" runat="server" /></div>
    <div><asp:CheckBox ID="chkDemo" runat="server" /></div>
    <div><asp:Label ID="lblInternalFlag" runat="server" /> <asp:TextBox ID="tbInternalFlag" runat="server" /></div>
    <div><asp:Label ID="lblActivationState" runat="server" /> <asp:DropDownList ID="ddlActivationState" runat="server" /></div>
    <div>
        <a href="javascript:ASMasterAction('save')"><asp:Label ID="lblSave" runat="server" /></a>
        <a href="javascript:ASMasterAction('activate')"><asp:Label ID="lblSaveAndActivate" runat="server" /></a>
        <a href="javascript:ASMasterAction('cancel')"><asp:Label ID="lblCancel" runat="server" /></a>
    </div>
    <asp:HiddenField ID="hfPartID" runat="server" />
    <asp:HiddenField ID="hfModuleId" runat="server" />
    <asp:HiddenField ID="hfIdLicValueSet" runat="server" />
    <asp:HiddenField ID="hfProjectname" runat="server" />
    <asp:HiddenField ID="hfModuleType" runat="server" />
    <script type="text/javascript">
        function mvModuleChanged(module) {
            ModuleView.ModuleChanged(document.getElementById('<%= hfProjectname.ClientID %>').value, module, function (res) {
                if (!res.value) return;
                var f = res.value.split('#_#');
                document.getElementById('<%= tbModuleName.ClientID %>').value = f[0];
                document.getElementById('<%= tbModuleType.ClientID %>').value = f[1];
                document.getElementById('<%= hfModuleType.ClientID %>').value = f[2];
                document.getElementById('<%= ddlValue.ClientID %>').style.display = f[2] === 'yn' ? '' : 'none';
                document.getElementById('<%= tbNumberOfLicenses.ClientID %>').style.display = f[2] === 'yn' ? 'none' : '';
                document.getElementById('<%= lblNumberOfLicenses.ClientID %>').innerHTML = f[3];
            });
        }
    </script>
</asp:Content>
