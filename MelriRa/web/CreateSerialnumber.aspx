<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" AutoEventWireup="true" EnableEventValidation="false" Inherits="CreateSerialnumber" Title="Create serial numbers" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<asp:Content ID="CreateSerialnumberContent" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Image ID="imgHeader" runat="server" />
    <h2><asp:Label ID="lblHeader" runat="server" /></h2>
    <p><asp:Label ID="lblSubHeader" runat="server" /><br /><asp:Label ID="lblInformation" runat="server" /></p>
    <asp:Label ID="lblError" runat="server" CssClass="error" />
    <asp:Label ID="lblInfo" runat="server" />
    <div id="divCreatedKey" runat="server">
        <asp:Label ID="lblCreatedKey" runat="server" /> <asp:HyperLink ID="lblKeys" runat="server" />
        <asp:Label ID="lblCopyKeyText" runat="server" />
    </div>
    <asp:HyperLink ID="hlKeyFile" runat="server" />
    <div><asp:Label ID="lblProjectname" runat="server" /> <asp:DropDownList ID="ddlProjects" runat="server" onchange="csProjectChanged(this.value)" /></div>
    <div id="divModule" runat="server"><asp:Label ID="lblModuleID" runat="server" /> <asp:DropDownList ID="ddlModules" runat="server" onchange="csModuleChanged(this.value)" /></div>
    <div>
        <asp:Label ID="lblCustomer" runat="server" />
        <asp:TextBox ID="tbCustomer" runat="server" ReadOnly="true" /><asp:TextBox ID="tbCustomernameActTxt" runat="server" onclick="csLookup('Customer')" />
        <asp:Image ID="imgSearch" runat="server" ImageUrl="pagecontent/img/pseudo.png" onclick="csLookup('Customer')" />
        <asp:Image ID="imgClearCustomer" runat="server" ImageUrl="pagecontent/img/pseudo.png" onclick="csClear('Customer')" />
        <asp:HiddenField ID="hfCustomerResult" runat="server" />
    </div>
    <div>
        <asp:Label ID="lblReseller" runat="server" />
        <asp:TextBox ID="tbReseller" runat="server" ReadOnly="true" /><asp:TextBox ID="tbResellerActTxt" runat="server" onclick="csLookup('Reseller')" />
        <asp:Image ID="imgSearchReseller" runat="server" ImageUrl="pagecontent/img/pseudo.png" onclick="csLookup('Reseller')" />
        <asp:Image ID="imgClearReseller" runat="server" ImageUrl="pagecontent/img/pseudo.png" onclick="csClear('Reseller')" />
        <asp:HiddenField ID="hfResellerResult" runat="server" />
    </div>
    <div id="divAdditionalDays" runat="server"><asp:Label ID="lblAdditionalDays" runat="server" /> <asp:TextBox ID="tbAdditionalDays" runat="server" /></div>
    <div id="divExpiration" runat="server">
        <asp:Label ID="lblExpiryDate" runat="server" /> <asp:TextBox ID="tbExpiryDate" runat="server" />
        <ajaxToolkit:CalendarExtender ID="ceExpiryDate" runat="server" TargetControlID="tbExpiryDate" />
    </div>
    <div id="divAmount" runat="server"><asp:Label ID="lblAmount" runat="server" /> <asp:TextBox ID="tbAmount" runat="server" /></div>
    <div id="divLicenceInfo" runat="server"><asp:Label ID="lblLicenceInfo" runat="server" /> <asp:TextBox ID="tbLicenceInfo" runat="server" /></div>
    <div id="divExpiresAfterDays" runat="server"><asp:Label ID="lblExpiresAfterDays" runat="server" /> <asp:TextBox ID="tbExpiresAfterDays" runat="server" /></div>
    <div id="divMaxVersion" runat="server"><asp:Label ID="lblMaxVersion" runat="server" /> <asp:TextBox ID="tbMaxVersion" runat="server" /></div>
    <div><asp:Label ID="lblNumberOfSNs" runat="server" /> <asp:TextBox ID="tbNumberOfSNs" runat="server" /></div>
    <h3><asp:Label ID="lblActivationHeader" runat="server" /></h3>
    <div><asp:Label ID="lblIsLocked" runat="server" /> <asp:CheckBox ID="chkIsLocked" runat="server" /></div>
    <div><asp:Label ID="lblMaxTries" runat="server" /> <asp:TextBox ID="tbMaxTries" runat="server" />
        <asp:RegularExpressionValidator ID="revMaxTries" runat="server" ControlToValidate="tbMaxTries" ValidationExpression="\d*" /></div>
    <div><asp:Label ID="lblExternalGroup" runat="server" /> <asp:TextBox ID="tbExternalGroup" runat="server" /></div>
    <div><asp:Label ID="lblExternalID" runat="server" /> <asp:TextBox ID="tbExternalID" runat="server" /></div>
    <div><asp:Label ID="lblNotice" runat="server" /> <asp:TextBox ID="tbNotice" runat="server" TextMode="MultiLine" /></div>
    <div><asp:Label ID="lblKeyDetails" runat="server" /> <asp:CheckBox ID="chkKeyDetails" runat="server" /></div>
    <asp:HiddenField ID="hfRowCount" runat="server" />
    <div>
        <a href="javascript:ASMasterAction('save')"><asp:Label ID="lblSave" runat="server" /></a>
        <a href="javascript:ASMasterAction('createList')"><asp:Label ID="lblCreateList" runat="server" /></a>
        <a href="javascript:ASMasterAction('cancel')"><asp:Label ID="lblCancel" runat="server" /></a>
        <asp:Label ID="lblGenerating" runat="server" style="display:none" />
    </div>
    <script type="text/javascript">
        function csEl(id) { return document.getElementById(id); }
        function csFillModules(list) {
            var ddl = csEl('<%= ddlModules.ClientID %>');
            ddl.options.length = 0;
            var items = list.split(';');
            for (var i = 0; i < items.length; i++) {
                if (items[i] === '') continue;
                var p = items[i].split('_?_');
                ddl.options.add(new Option(p[0], p[1]));
            }
        }
        function csShowAmount(amount, label) {
            csEl('<%= divAmount.ClientID %>').style.display = amount === 'none' ? 'none' : '';
            csEl('<%= lblAmount.ClientID %>').innerHTML = label;
        }
        function csProjectChanged(project) {
            CreateSerialnumber.DetermineModules(project, function (res) {
                if (!res.value) return;
                var f = res.value.split('#');
                csFillModules(f[0]);
                csShowAmount(f[1], f[2]);
                csEl('<%= lblAdditionalDays.ClientID %>').innerHTML = f[3];
                csEl('<%= tbMaxTries.ClientID %>').value = f[4];
                csEl('<%= tbLicenceInfo.ClientID %>').value = f[7];
                csEl('<%= tbExpiresAfterDays.ClientID %>').value = f[8];
                csEl('<%= tbMaxVersion.ClientID %>').value = f[9];
                csEl('<%= hfResellerResult.ClientID %>').value = f[10];
                csEl('<%= tbReseller.ClientID %>').value = f[11];
            });
        }
        function csModuleChanged(module) {
            var project = csEl('<%= ddlProjects.ClientID %>').value;
            CreateSerialnumber.ModuleChange(project, module, function (res) {
                if (!res.value) return;
                var f = res.value.split('#');
                csShowAmount(f[0], f[1]);
                csEl('<%= lblAdditionalDays.ClientID %>').innerHTML = f[2];
            });
        }
        function csLookup(field) {
            CreateSerialnumber.PrepareLookup(field, function () {
                var w = window.open('Lookup.aspx', 'lookup', 'width=800,height=600');
                var t = setInterval(function () {
                    if (!w.closed) return;
                    clearInterval(t);
                    CreateSerialnumber.GetLookupResult(field, function (res) {
                        if (!res.value) return;
                        var p = res.value.split('#');
                        csEl(field === 'Customer' ? '<%= hfCustomerResult.ClientID %>' : '<%= hfResellerResult.ClientID %>').value = p[0];
                        csEl(field === 'Customer' ? '<%= tbCustomer.ClientID %>' : '<%= tbReseller.ClientID %>').value = p[1];
                    });
                }, 500);
            });
        }
        function csClear(field) {
            csEl(field === 'Customer' ? '<%= hfCustomerResult.ClientID %>' : '<%= hfResellerResult.ClientID %>').value = '';
            csEl(field === 'Customer' ? '<%= tbCustomer.ClientID %>' : '<%= tbReseller.ClientID %>').value = '';
        }
    </script>
</asp:Content>
