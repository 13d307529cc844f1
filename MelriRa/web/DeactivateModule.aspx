<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" AutoEventWireup="true" Inherits="SelvaLix.DeactivateModule" Title="Deactivate licence or module" %>
<%@ Register TagPrefix="lp" TagName="DropDownMultiBox" Src="~/DropDownMultiBox.ascx" %>
<asp:Content ID="DeactivateModuleContent" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Image ID="imgHeader" runat="server" />
    <h2><asp:Label ID="lblHeader" runat="server" /></h2>
    <p><asp:Label ID="lblSubHeader" runat="server" /><br /><asp:Label ID="lblInformation" runat="server" /></p>
    <asp:Label ID="lblError" runat="server" CssClass="error" />
    <asp:Label ID="lblInfo" runat="server" />
    <div><asp:Label ID="lblEntrykey" runat="server" /> <asp:TextBox ID="tbEntrykey" runat="server" ReadOnly="true" />
        <asp:Image ID="imgSearchKey" runat="server" ImageUrl="pagecontent/img/pseudo.png" />
        <asp:RequiredFieldValidator ID="rfvEntrykey" runat="server" ControlToValidate="tbEntrykey" /></div>
    <div><asp:Label ID="lblProjectname" runat="server" /> <asp:Label ID="lblProjectTxt" runat="server" /></div>
    <div><asp:Label ID="lblModuleID" runat="server" /> <asp:Label ID="lblModuleIDTxt" runat="server" /></div>
    <div><asp:Label ID="lblCustomer" runat="server" /> <asp:Label ID="lblCustomerTxt" runat="server" /></div>
    <div><asp:Label ID="lblReseller" runat="server" /> <asp:Label ID="lblResellerTxt" runat="server" /></div>
    <div><asp:Label ID="lblToken" runat="server" /> <asp:TextBox ID="tbToken" runat="server" /></div>
    <div><asp:Label ID="lblInstCode" runat="server" /> <asp:Label ID="lblInstCodeDescription" runat="server" /> <asp:Label ID="lblReactivationDescription" runat="server" />
        <lp:DropDownMultiBox ID="ddmbInstCodes_DM" runat="server" /></div>
    <div><asp:Label ID="lblKeyHeader" runat="server" /> <asp:Label ID="lblKeys" runat="server" /></div>
    <div>
        <a href="javascript:ASMasterAction('save')"><asp:Label ID="lblSave" runat="server" /></a>
        <a href="javascript:ASMasterAction('cancel')"><asp:Label ID="lblCancel" runat="server" /></a>
    </div>
    <asp:HiddenField ID="hfInstCodeInfo" runat="server" />
    <asp:HiddenField ID="hfInstCodeTypeInfo" runat="server" />
    <asp:HiddenField ID="hfInstCodes2Check" runat="server" />
    <asp:HiddenField ID="hfIdWASActivation" runat="server" />
    <script type="text/javascript">
        (function () {
            var hf = document.getElementById('<%= hfIdWASActivation.ClientID %>');
            if (hf.value === '') hf.value = '<%= HttpUtility.JavaScriptStringEncode(Request.QueryString["idWasActivation"] ?? "") %>';
        })();
    </script>
</asp:Content>
