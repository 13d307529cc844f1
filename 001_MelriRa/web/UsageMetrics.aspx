<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" AutoEventWireup="true" Inherits="UsageMetrics" Title="Usage metrics" %>
<asp:Content ID="MetricsContent" ContentPlaceHolderID="MainContent" runat="server">
    <h1><asp:Label ID="lblHeader" runat="server" /></h1>
    <asp:Label ID="lblError" runat="server" Visible="false" />
    <asp:Label ID="lblInfo" runat="server" />
    <asp:Image ID="imgPageLoading" runat="server" />
    <asp:HiddenField ID="hfLanguage" runat="server" />
    <asp:HiddenField ID="hfUserId" runat="server" />
    <div>
        <asp:DropDownList ID="ddlProject" runat="server" onchange="umProjectChanged()" />
        <select id="ddlModule" onchange="umStore()"></select>
        <select id="ddlVersion" onchange="umStore()"></select>
        <asp:DropDownList ID="ddlDuration" runat="server" onchange="umStore()" />
    </div>
    <h2><asp:Label ID="lblAnalyticsHeader" runat="server" /></h2>
    <asp:DropDownList ID="ddlSignals" runat="server" onchange="umStore()" />
    <table>
        <tr><th><asp:Label ID="headOS" runat="server" /></th><th><asp:Label ID="headPT" runat="server" /></th><th><asp:Label ID="headMEM" runat="server" /></th></tr>
        <tr><th><asp:Label ID="headSR" runat="server" /></th><th><asp:Label ID="headUL" runat="server" /></th><th><asp:Label ID="headHL" runat="server" /></th></tr>
    </table>
    <h2><asp:Label ID="lblCustomMetrics" runat="server" /></h2>
    <select id="ddlCustomMetrics" onchange="umStore()"></select>
    <asp:Label ID="lblNoData" runat="server" />
    <script type="text/javascript">
        // the page methods of UsageMetrics.aspx (JSON in, {"d": result} out)
        function umCall(method, args, done) {
            var x = new XMLHttpRequest();
            x.open('POST', 'UsageMetrics.aspx/' + method, true);
            x.setRequestHeader('Content-Type', 'application/json; charset=utf-8');
            x.onload = function () { if (done) done(JSON.parse(x.responseText).d); };
            x.send(JSON.stringify(args));
        }
        function umFill(id, json, key) {
            var sel = document.getElementById(id), o = JSON.parse(json || '{}');
            sel.options.length = 0;
            (o[key] || []).forEach(function (e) { sel.add(new Option(e.text, e.value, false, e.value == o['default'])); });
        }
        function umVal(id) { var e = document.getElementById(id); return e.value; }
        function umProjectChanged() {
            var p = { project: umVal('<%= ddlProject.ClientID %>') };
            umCall('DetermineModules', p, function (r) { umFill('ddlModule', r, 'modules'); });
            umCall('DetermineVersions', p, function (r) { umFill('ddlVersion', r, 'versions'); });
            umCall('DetermineCustomMetricsOption', p, function (r) { umFill('ddlCustomMetrics', r, 'versions'); });
        }
        function umStore() {
            umCall('StoreSelection', { project: umVal('<%= ddlProject.ClientID %>'), module: umVal('ddlModule'), version: umVal('ddlVersion'),
                duration: umVal('<%= ddlDuration.ClientID %>'), entry: umVal('<%= ddlSignals.ClientID %>'), userId: umVal('<%= hfUserId.ClientID %>') });
        }
        umProjectChanged();
    </script>
</asp:Content>
