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
        <tr><td id="chart_os"></td><td id="chart_pt"></td><td id="chart_mem"></td></tr>
        <tr><th><asp:Label ID="headSR" runat="server" /></th><th><asp:Label ID="headUL" runat="server" /></th><th><asp:Label ID="headHL" runat="server" /></th></tr>
        <tr><td id="chart_sr"></td><td id="chart_ul"></td><td id="chart_hl"></td></tr>
    </table>
    <div id="chart_signals"></div>
    <h2><asp:Label ID="lblCustomMetrics" runat="server" /></h2>
    <select id="ddlCustomMetrics" onchange="umStore()"></select>
    <div id="chart_custom"></div>
    <asp:Label ID="lblNoData" runat="server" style="display:none" />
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
            var p = { project: umVal('<%= ddlProject.ClientID %>') }, pending = 3;
            var filled = function () { if (--pending == 0) umDraw(); };
            umCall('DetermineModules', p, function (r) { umFill('ddlModule', r, 'modules'); filled(); });
            umCall('DetermineVersions', p, function (r) { umFill('ddlVersion', r, 'versions'); filled(); });
            umCall('DetermineCustomMetricsOption', p, function (r) { umFill('ddlCustomMetrics', r, 'versions'); filled(); });
        }
        function umStore() {
            umCall('StoreSelection', { project: umVal('<%= ddlProject.ClientID %>'), module: umVal('ddlModule'), version: umVal('ddlVersion'),
                duration: umVal('<%= ddlDuration.ClientID %>'), entry: umVal('<%= ddlSignals.ClientID %>'), userId: umVal('<%= hfUserId.ClientID %>') });
            umDraw();
        }
        // The charts: the selection posted to ASChartData.asmx, each answer's data shown as a table (the loading image meanwhile).
        var umLoading = 0;
        function umEsc(v) { var d = document.createElement('div'); d.textContent = v == null ? '' : v; return d.innerHTML; }
        function umChart(method, entry, target) {
            var q = { durationType: umVal('<%= ddlDuration.ClientID %>'), entry: entry, project: umVal('<%= ddlProject.ClientID %>'),
                module: umVal('ddlModule') || 'null', version: umVal('ddlVersion') || 'null', language: umVal('<%= hfLanguage.ClientID %>') };
            var x = new XMLHttpRequest(), el = document.getElementById(target);
            x.open('POST', 'ASChartData.asmx/' + method, true);
            x.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
            x.onload = function () {
                var o = x.responseText ? JSON.parse(x.responseText) : {}, rows = o.data || [], texts = o.texts || {}, html = '';
                rows.forEach(function (r, i) {
                    if (i == 0) html += '<tr>' + Object.keys(r).map(function (k) { return '<th>' + umEsc(texts[k] || k) + '</th>'; }).join('') + '</tr>';
                    html += '<tr>' + Object.keys(r).map(function (k) { return '<td>' + umEsc(r[k]) + '</td>'; }).join('') + '</tr>';
                });
                el.innerHTML = rows.length ? (texts.title ? '<b>' + umEsc(texts.title) + '</b>' : '') + '<table>' + html + '</table>'
                    : document.getElementById('<%= lblNoData.ClientID %>').innerHTML;
                if (--umLoading == 0) document.getElementById('<%= imgPageLoading.ClientID %>').style.display = 'none';
            };
            umLoading++;
            document.getElementById('<%= imgPageLoading.ClientID %>').style.display = '';
            x.send(Object.keys(q).map(function (k) { return k + '=' + encodeURIComponent(q[k]); }).join('&'));
        }
        function umDraw() {
            ['os', 'pt', 'mem', 'sr', 'ul', 'hl'].forEach(function (e) { umChart('GeneralAnalytics', e, 'chart_' + e); });
            umChart('GeneralSignals', umVal('<%= ddlSignals.ClientID %>'), 'chart_signals');
            if (umVal('ddlCustomMetrics')) umChart('GeneralCustomeMetrics', umVal('ddlCustomMetrics'), 'chart_custom');
        }
        umProjectChanged();
    </script>
</asp:Content>
