<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" AutoEventWireup="true" Inherits="ManageActivations" Title="Manage activations" %>
<asp:Content ID="ManageActivationsContent" ContentPlaceHolderID="MainContent" runat="server">
    <h2><asp:Label ID="lblHeader" runat="server" /></h2>
    <asp:Label ID="lblError" runat="server" CssClass="error" />
    <asp:Label ID="lblStatus" runat="server" />
    <asp:Button ID="btnGenExport" runat="server" OnClick="btnGenExport_Click" />
    <div id="divActivations" runat="server">
        <dx:ASPxPageControl ID="keyListTabPage" runat="server" AutoPostBack="true" OnTabClick="keyListTabPage_TabClick">
        <TabPages>
            <dx:TabPage Name="KeyDetails" Text="KeyDetails"><ContentCollection><dx:ContentControl runat="server">
                <dx:ASPxGridView ID="gvKeylist" runat="server" DataSourceID="SqlDataSourceForKeyList" KeyFieldName="idWASActivation" OnBeforePerformDataSelect="gvOnlineChecks_BeforePerformDataSelect" OnCustomColumnDisplayText="gvOnlineChecks_CustomColumnDisplayText">
                    <Columns><dx:GridViewDataColumn FieldName="Projectname" /><dx:GridViewDataColumn FieldName="ModuleID" /><dx:GridViewDataColumn FieldName="Entrykey" /><dx:GridViewDataColumn FieldName="Keytype" /><dx:GridViewDataColumn FieldName="IsLocked" /><dx:GridViewDataColumn FieldName="Tries" /><dx:GridViewDataColumn FieldName="MaxTries" /><dx:GridViewDataColumn FieldName="Customername" /><dx:GridViewDataColumn FieldName="Created" /></Columns>
                </dx:ASPxGridView>
            </dx:ContentControl></ContentCollection></dx:TabPage>
            <dx:TabPage Name="KeyDetailsExtended" Text="KeyDetailsExtended"><ContentCollection><dx:ContentControl runat="server">
                <dx:ASPxGridView ID="gvKeyListExtended" runat="server" DataSourceID="SqlDataSourceForKeyList" KeyFieldName="idWASActivation" OnBeforePerformDataSelect="gvOnlineChecks_BeforePerformDataSelect" OnCustomColumnDisplayText="gvOnlineChecks_CustomColumnDisplayText">
                    <Columns><dx:GridViewDataColumn FieldName="Projectname" /><dx:GridViewDataColumn FieldName="ModuleID" /><dx:GridViewDataColumn FieldName="Entrykey" /><dx:GridViewDataColumn FieldName="Keytype" /><dx:GridViewDataColumn FieldName="IsLocked" /><dx:GridViewDataColumn FieldName="Tries" /><dx:GridViewDataColumn FieldName="MaxTries" /><dx:GridViewDataColumn FieldName="Customername" /><dx:GridViewDataColumn FieldName="Created" /><dx:GridViewDataColumn FieldName="ExternalGroup" /><dx:GridViewDataColumn FieldName="ExternalId" /><dx:GridViewDataColumn FieldName="ExpiresAt" /><dx:GridViewDataColumn FieldName="CreatedBy" /><dx:GridViewDataColumn FieldName="Notice" /></Columns>
                </dx:ASPxGridView>
            </dx:ContentControl></ContentCollection></dx:TabPage>
            <dx:TabPage Name="MassLockKeys" Text="MassLockKeys"><ContentCollection><dx:ContentControl runat="server">
                <dx:ASPxGridView ID="gvMassLockKey" runat="server" DataSourceID="SqlDataSourceForKeyList" KeyFieldName="idWASActivation" OnBeforePerformDataSelect="gvOnlineChecks_BeforePerformDataSelect" OnCustomColumnDisplayText="gvOnlineChecks_CustomColumnDisplayText" OnCustomCallback="gvMassLockKey_CustomCallback">
                    <Columns><dx:GridViewCommandColumn ShowSelectCheckbox="true" /><dx:GridViewDataColumn FieldName="Projectname" /><dx:GridViewDataColumn FieldName="ModuleID" /><dx:GridViewDataColumn FieldName="Entrykey" /><dx:GridViewDataColumn FieldName="Keytype" /><dx:GridViewDataColumn FieldName="IsLocked" /><dx:GridViewDataColumn FieldName="Tries" /><dx:GridViewDataColumn FieldName="MaxTries" /><dx:GridViewDataColumn FieldName="Customername" /><dx:GridViewDataColumn FieldName="Created" /></Columns>
                    <ClientSideEvents EndCallback="function (s, e) { if (s.cpMessage) alert(s.cpMessage); }" />
                </dx:ASPxGridView>
                <dx:ASPxButton ID="btnSelectionLock" runat="server" OnLoad="btnSelectionLock_Load" OnClientClick="ctl00_MainContent_keyListTabPage_gvMassLockKey.PerformCallback('Lock'); return false;" />
                <dx:ASPxButton ID="btnSelectionUnLock" runat="server" OnLoad="btnSelectionUnLock_Load" OnClientClick="ctl00_MainContent_keyListTabPage_gvMassLockKey.PerformCallback('UnLock'); return false;" />
            </dx:ContentControl></ContentCollection></dx:TabPage>
            <dx:TabPage Name="MassUpdateOnlineChecks" Text="MassUpdateOnlineChecks"><ContentCollection><dx:ContentControl runat="server">
                <dx:ASPxGridView ID="gvOnlineChecks" runat="server" DataSourceID="SqlDataSourceForKeyList" KeyFieldName="idWASActivation" OnBeforePerformDataSelect="gvOnlineChecks_BeforePerformDataSelect" OnCustomColumnDisplayText="gvOnlineChecks_CustomColumnDisplayText" OnCustomCallback="gvOnlineChecks_CustomCallback">
                    <Columns><dx:GridViewCommandColumn ShowSelectCheckbox="true" /><dx:GridViewDataColumn FieldName="Projectname" /><dx:GridViewDataColumn FieldName="ModuleID" /><dx:GridViewDataColumn FieldName="Entrykey" /><dx:GridViewDataColumn FieldName="Keytype" /><dx:GridViewDataColumn FieldName="IsLocked" /><dx:GridViewDataColumn FieldName="Tries" /><dx:GridViewDataColumn FieldName="MaxTries" /><dx:GridViewDataColumn FieldName="Customername" /><dx:GridViewDataColumn FieldName="Created" /></Columns>
                    <ClientSideEvents EndCallback="function (s, e) { if (s.cpMessage) alert(s.cpMessage); }" />
                </dx:ASPxGridView>
                <dx:ASPxTextBox ID="txtOnlineCheckVal" runat="server" />
                <dx:ASPxButton ID="btnSelectionSave" runat="server" OnLoad="btnSelectionSave_Load" OnClientClick="ctl00_MainContent_keyListTabPage_gvOnlineChecks.PerformCallback('SaveOC'); return false;" />
                <dx:ASPxButton ID="btnSelectionCancel" runat="server" OnLoad="btnSelectionCancel_Load" OnClientClick="ctl00_MainContent_keyListTabPage_gvOnlineChecks.PerformCallback('CancelRLVD'); return false;" />
            </dx:ContentControl></ContentCollection></dx:TabPage>
            <dx:TabPage Name="MassDeleteKeys" Text="MassDeleteKeys"><ContentCollection><dx:ContentControl runat="server">
                <dx:ASPxGridView ID="gvMassDeleteKey" runat="server" DataSourceID="SqlDataSourceForKeyList" KeyFieldName="idWASActivation" OnBeforePerformDataSelect="gvOnlineChecks_BeforePerformDataSelect" OnCustomCallback="gvMassDeleteKey_CustomCallback" OnRowDeleting="gvMassDeleteKey_RowDeleting">
                    <Columns><dx:GridViewCommandColumn ShowSelectCheckbox="true" ShowDeleteButton="true" /><dx:GridViewDataColumn FieldName="Projectname" /><dx:GridViewDataColumn FieldName="ModuleID" /><dx:GridViewDataColumn FieldName="Entrykey" /><dx:GridViewDataColumn FieldName="Keytype" /><dx:GridViewDataColumn FieldName="IsLocked" /><dx:GridViewDataColumn FieldName="Tries" /><dx:GridViewDataColumn FieldName="MaxTries" /><dx:GridViewDataColumn FieldName="Customername" /><dx:GridViewDataColumn FieldName="Created" /></Columns>
                    <ClientSideEvents EndCallback="function (s, e) { if (s.cpMessage) alert(s.cpMessage); }" />
                </dx:ASPxGridView>
                <dx:ASPxButton ID="btnSelectionDel" runat="server" OnLoad="btnSelectionDel_Load" OnClientClick="ctl00_MainContent_keyListTabPage_gvMassDeleteKey.PerformCallback('Delete'); return false;" />
            </dx:ContentControl></ContentCollection></dx:TabPage>
            <dx:TabPage Name="KeyIdUsage" Text="KeyIdUsage"><ContentCollection><dx:ContentControl runat="server">
                <dx:ASPxGridView ID="gvKeyIDUsage" runat="server" DataSourceID="SqlDataSourceForKeyList" KeyFieldName="idWASActivation" OnBeforePerformDataSelect="gvKeyIDUsage_BeforePerformDataSelect" OnCustomColumnDisplayText="gvKeyIDUsage_CustomColumnDisplayText" OnCustomCallback="gvKeyIDUsage_CustomCallback">
                    <Columns><dx:GridViewCommandColumn ShowSelectCheckbox="true" /><dx:GridViewDataColumn FieldName="Projectname" /><dx:GridViewDataColumn FieldName="ModuleID" /><dx:GridViewDataColumn FieldName="Entrykey" /><dx:GridViewDataColumn FieldName="Keytype" /><dx:GridViewDataColumn FieldName="IsLocked" /><dx:GridViewDataColumn FieldName="Tries" /><dx:GridViewDataColumn FieldName="MaxTries" /><dx:GridViewDataColumn FieldName="Customername" /><dx:GridViewDataColumn FieldName="Created" /></Columns>
                    <ClientSideEvents EndCallback="function (s, e) { if (s.cpMessage) alert(s.cpMessage); }" />
                </dx:ASPxGridView>
                <dx:ASPxTextBox ID="txtKeyIdUsageVal" runat="server" />
                <dx:ASPxButton ID="btnKeyIdUsageSelectionSave" runat="server" OnLoad="btnKeyIdUsageSelectionSave_Load" OnClientClick="ctl00_MainContent_keyListTabPage_gvKeyIDUsage.PerformCallback('SaveMKIU'); return false;" />
            </dx:ContentControl></ContentCollection></dx:TabPage>
        </TabPages>
        </dx:ASPxPageControl>
    </div>
    <div id="divLicenceFiles" runat="server">
        <dx:ASPxPageControl ID="licenseFilesTabControl" runat="server" AutoPostBack="true" OnTabClick="licenseFilesTabControl_TabClick">
        <TabPages>
            <dx:TabPage Name="LicenseFilesBasic" Text="LicenseFilesBasic"><ContentCollection><dx:ContentControl runat="server">
                <dx:ASPxGridView ID="gvLicenseFiles" runat="server" DataSourceID="SqlDataSourceForLicenseFiles" KeyFieldName="idLicValueSet" OnBeforePerformDataSelect="gvLicenseFiles_BeforePerformDataSelect" OnCustomColumnDisplayText="gvLicenseFiles_CustomColumnDisplayText">
                    <Columns><dx:GridViewDataColumn FieldName="LVSName" /><dx:GridViewDataColumn FieldName="Code" /><dx:GridViewDataColumn FieldName="Projectname" /><dx:GridViewDataColumn FieldName="ModuleID" /><dx:GridViewDataColumn FieldName="Entrykey"><DataItemTemplate><a id="lnkKey" runat="server" oninit="OnLicenseFilesKeyLinkInit"></a></DataItemTemplate></dx:GridViewDataColumn><dx:GridViewDataColumn FieldName="IsLocked" /><dx:GridViewDataColumn FieldName="MaxTries" /><dx:GridViewDataColumn FieldName="LastDownloaded" /><dx:GridViewDataColumn FieldName="Created" /></Columns>
                </dx:ASPxGridView>
            </dx:ContentControl></ContentCollection></dx:TabPage>
            <dx:TabPage Name="LicenseFilesExtended" Text="LicenseFilesExtended"><ContentCollection><dx:ContentControl runat="server">
                <dx:ASPxGridView ID="gvLicenseFilesExtended" runat="server" DataSourceID="SqlDataSourceForLicenseFiles" KeyFieldName="idLicValueSet" OnBeforePerformDataSelect="gvLicenseFilesExtended_BeforePerformDataSelect" OnCustomColumnDisplayText="gvLicenseFilesExtended_CustomColumnDisplayText">
                    <Columns><dx:GridViewDataColumn FieldName="LVSName" /><dx:GridViewDataColumn FieldName="Code" /><dx:GridViewDataColumn FieldName="Projectname" /><dx:GridViewDataColumn FieldName="ModuleID" /><dx:GridViewDataColumn FieldName="Entrykey"><DataItemTemplate><a id="lnkKey" runat="server" oninit="OnLicenseFilesKeyLinkInit"></a></DataItemTemplate></dx:GridViewDataColumn><dx:GridViewDataColumn FieldName="IsLocked" /><dx:GridViewDataColumn FieldName="MaxTries" /><dx:GridViewDataColumn FieldName="LastDownloaded" /><dx:GridViewDataColumn FieldName="Created" /><dx:GridViewDataColumn FieldName="LastUploaded" /><dx:GridViewDataColumn FieldName="modified" /></Columns>
                </dx:ASPxGridView>
            </dx:ContentControl></ContentCollection></dx:TabPage>
        </TabPages>
        </dx:ASPxPageControl>
    </div>
    <div id="divRequests" runat="server">
        <dx:ASPxPageControl ID="transactionsTabPage" runat="server" AutoPostBack="true" OnTabClick="transactionsTabPage_TabClick">
        <TabPages>
            <dx:TabPage Name="BasicView" Text="BasicView"><ContentCollection><dx:ContentControl runat="server">
                <dx:ASPxGridView ID="gvRequests" runat="server" DataSourceID="SqlDataSourceForRequests" KeyFieldName="idWASRequest" OnBeforePerformDataSelect="gvRequests_BeforePerformDataSelect">
                    <Columns><dx:GridViewDataColumn FieldName="RequestTime" /><dx:GridViewDataColumn FieldName="Requesttype" /><dx:GridViewDataColumn FieldName="Result" /><dx:GridViewDataColumn FieldName="Projectname" /><dx:GridViewDataColumn FieldName="ModuleID" /><dx:GridViewDataColumn FieldName="TheKey" /><dx:GridViewDataColumn FieldName="Hostname" /><dx:GridViewDataColumn FieldName="IPAddress" /><dx:GridViewDataColumn FieldName="Customername" /><dx:GridViewDataColumn FieldName="AppVersion" /></Columns>
                </dx:ASPxGridView>
            </dx:ContentControl></ContentCollection></dx:TabPage>
            <dx:TabPage Name="MetricsView" Text="MetricsView"><ContentCollection><dx:ContentControl runat="server">
                <dx:ASPxGridView ID="gvMetricsTransactions" runat="server" DataSourceID="SqlDataSourceForRequests" KeyFieldName="idWASRequest" OnBeforePerformDataSelect="gvRequests_BeforePerformDataSelect">
                    <Columns><dx:GridViewDataColumn FieldName="RequestTime" /><dx:GridViewDataColumn FieldName="Requesttype" /><dx:GridViewDataColumn FieldName="Result" /><dx:GridViewDataColumn FieldName="Projectname" /><dx:GridViewDataColumn FieldName="ModuleID" /><dx:GridViewDataColumn FieldName="TheKey" /><dx:GridViewDataColumn FieldName="Hostname" /><dx:GridViewDataColumn FieldName="IPAddress" /><dx:GridViewDataColumn FieldName="Customername" /><dx:GridViewDataColumn FieldName="AppVersion" /><dx:GridViewDataColumn FieldName="CallerType" /></Columns>
                </dx:ASPxGridView>
            </dx:ContentControl></ContentCollection></dx:TabPage>
            <dx:TabPage Name="LicenseFileView" Text="LicenseFileView"><ContentCollection><dx:ContentControl runat="server">
                <dx:ASPxGridView ID="gvLicenseTransactions" runat="server" DataSourceID="SqlDataSourceForRequests" KeyFieldName="idWASRequest" OnBeforePerformDataSelect="gvRequests_BeforePerformDataSelect">
                    <Columns><dx:GridViewDataColumn FieldName="RequestTime" /><dx:GridViewDataColumn FieldName="Requesttype" /><dx:GridViewDataColumn FieldName="Result" /><dx:GridViewDataColumn FieldName="Projectname" /><dx:GridViewDataColumn FieldName="ModuleID" /><dx:GridViewDataColumn FieldName="TheKey" /><dx:GridViewDataColumn FieldName="Hostname" /><dx:GridViewDataColumn FieldName="IPAddress" /><dx:GridViewDataColumn FieldName="Customername" /><dx:GridViewDataColumn FieldName="AppVersion" /><dx:GridViewDataColumn FieldName="LVSName" /><dx:GridViewDataColumn FieldName="LicenceID" /></Columns>
                </dx:ASPxGridView>
            </dx:ContentControl></ContentCollection></dx:TabPage>
        </TabPages>
        </dx:ASPxPageControl>
    </div>
    <dx:ASPxGridViewExporter ID="gridExport" runat="server" />
    <asp:SqlDataSource ID="SqlDataSourceForKeyList" runat="server" ConnectionString="<%$ ConnectionStrings:AS3 %>" ProviderName="MySql.Data.MySqlClient" SelectCommand="SELECT NULL AS Nothing FROM DUAL WHERE 1 = 0" EnableViewState="false" CancelSelectOnNullParameter="false">
        <SelectParameters><asp:SessionParameter Name="searchProject" SessionField="ma_a_Projectname_sv" /><asp:SessionParameter Name="searchKey" SessionField="ma_a_Entrykey_sv" /></SelectParameters>
    </asp:SqlDataSource>
    <asp:SqlDataSource ID="SqlDataSourceForLicenseFiles" runat="server" ConnectionString="<%$ ConnectionStrings:AS3 %>" ProviderName="MySql.Data.MySqlClient" SelectCommand="SELECT NULL AS Nothing FROM DUAL WHERE 1 = 0" EnableViewState="false" CancelSelectOnNullParameter="false">
        <SelectParameters><asp:SessionParameter Name="searchProject" SessionField="ma_l_Projectname_sv" /><asp:SessionParameter Name="searchKey" SessionField="ma_l_Entrykey_sv" /></SelectParameters>
    </asp:SqlDataSource>
    <asp:SqlDataSource ID="SqlDataSourceForRequests" runat="server" ConnectionString="<%$ ConnectionStrings:AS3 %>" ProviderName="MySql.Data.MySqlClient" SelectCommand="SELECT NULL AS Nothing FROM DUAL WHERE 1 = 0" EnableViewState="false" CancelSelectOnNullParameter="false">
        <SelectParameters><asp:SessionParameter Name="searchProject" SessionField="ma_r_Projectname_sv" /><asp:SessionParameter Name="searchKey" SessionField="ma_r_Entrykey_sv" /></SelectParameters>
    </asp:SqlDataSource>
    <asp:HiddenField ID="hfUserName" runat="server" />
</asp:Content>
