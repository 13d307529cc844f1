<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" AutoEventWireup="true" Inherits="ActivationServer.Admin.Import" Title="Import keys" %>
<asp:Content ID="ImportContent" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Image ID="imgHeader" runat="server" />
    <h2><asp:Label ID="lblHeader" runat="server" /></h2>
    <p><asp:Label ID="lblSubHeader" runat="server" /></p>
    <asp:Label ID="lblError" runat="server" CssClass="error" />
    <div><asp:Label ID="LabelProject" runat="server" /> <asp:DropDownList ID="ddlProjects" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlProjects_SelectedIndexChanged" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidatorProject" runat="server" ControlToValidate="ddlProjects" /></div>
    <div><asp:Label ID="LabelImporttype" runat="server" /> <asp:DropDownList ID="ddlImporttype" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlImporttype_SelectedIndexChanged" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidatorImportType" runat="server" ControlToValidate="ddlImporttype" /></div>
    <p><asp:Label ID="lblInformation" runat="server" /></p>
    <div><input type="file" id="uploadCSV" runat="server" /> <asp:Label ID="lblSelect" runat="server" /></div>
    <h3><asp:Label ID="lblSameValues" runat="server" /></h3>
    <div><asp:Label ID="lblSVModule" runat="server" /> <asp:DropDownList ID="ddlSVModules" runat="server" /></div>
    <div><asp:Label ID="lblSVIsLocked" runat="server" /> <asp:DropDownList ID="ddlSVIsLocked" runat="server" /></div>
    <div><asp:Label ID="lblSVMaxTries" runat="server" /> <asp:TextBox ID="tbSVMaxTries" runat="server" />
        <asp:RegularExpressionValidator ID="revSVMaxTries" runat="server" ControlToValidate="tbSVMaxTries" ValidationExpression="\d{0,4}" /></div>
    <div><asp:Label ID="lblSVCheckLicenceDays" runat="server" /> <asp:TextBox ID="tbSVCheckLicenceDays" runat="server" />
        <asp:RegularExpressionValidator ID="revSVCheckLicenceDays" runat="server" ControlToValidate="tbSVCheckLicenceDays" ValidationExpression="\d{0,4}" /></div>
    <div><asp:Label ID="lblSVExternalGroup" runat="server" /> <asp:TextBox ID="tbSVExternalGroup" runat="server" /></div>
    <div><asp:Label ID="lblSVExternalID" runat="server" /> <asp:TextBox ID="tbSVExternalID" runat="server" /></div>
    <div><asp:Label ID="lblSVReseller" runat="server" /> <asp:TextBox ID="tbSVReseller" runat="server" ReadOnly="true" /><asp:TextBox ID="tbResellerActTxt" runat="server" onclick="imLookup()" />
        <asp:Image ID="imgSearchReseller" runat="server" ImageUrl="pagecontent/img/pseudo.png" onclick="imLookup()" />
        <asp:Image ID="imgClearReseller" runat="server" ImageUrl="pagecontent/img/pseudo.png" onclick="imClear()" />
        <asp:HiddenField ID="hfResellerResult" runat="server" /></div>
    <div><asp:Label ID="lblSVNotice" runat="server" /> <asp:TextBox ID="tbSVNotice" runat="server" TextMode="MultiLine" /></div>
    <div>
        <a href="javascript:ASMasterAction('start')"><asp:Label ID="lblStart" runat="server" /></a>
        <a href="javascript:ASMasterAction('cancel')"><asp:Label ID="lblCancel" runat="server" /></a>
    </div>
    <div id="divSum" runat="server">
        <h3><asp:Label ID="lblSummaryHead" runat="server" /></h3>
        <p id="pSumLine" runat="server"><asp:Label ID="lblSummary" runat="server" /></p>
        <asp:HyperLink ID="hlErrors" runat="server" />
    </div>
    <script type="text/javascript">
        document.forms[0].enctype = 'multipart/form-data';
        function imLookup() {
            ActivationServer.Admin.Import.PrepareLookup('Reseller', function () {
                var w = window.open('Lookup.aspx', 'lookup', 'width=800,height=600');
                var t = setInterval(function () {
                    if (!w.closed) return;
                    clearInterval(t);
                    ActivationServer.Admin.Import.GetLookupResult('Reseller', function (res) {
                        if (!res.value) return;
                        var p = res.value.split('#');
                        document.getElementById('<%= hfResellerResult.ClientID %>').value = p[0];
                        document.getElementById('<%= tbSVReseller.ClientID %>').value = p[1];
                    });
                }, 500);
            });
        }
        function imClear() {
            document.getElementById('<%= hfResellerResult.ClientID %>').value = '';
            document.getElementById('<%= tbSVReseller.ClientID %>').value = '';
        }
    </script>
</asp:Content>
