<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" AutoEventWireup="true" Inherits="EditKey" Title="Key details" %>
<%@ Register TagPrefix="lp" Namespace="MelriRa" Assembly="MelriRa" %>
<asp:Content ID="EditKeyContent" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Image ID="imgHeader" runat="server" />
    <h2><asp:Label ID="lblHeader" runat="server" /></h2>
    <dx:ASPxPageControl ID="editKeyTabPage" runat="server" AutoPostBack="true" OnTabClick="editKeyTabPage_TabClick">
        <TabPages>
            <dx:TabPage Name="KeyDetails"><ContentCollection><dx:ContentControl ID="ContentControl5" runat="server">
                <asp:Label ID="lblInformation" runat="server" />
                <asp:Label ID="lblError" runat="server" CssClass="error" />
                <lp:LPWASEditKey ID="ekcObject" runat="server" />
            </dx:ContentControl></ContentCollection></dx:TabPage>
            <dx:TabPage Name="Transactions"><ContentCollection><dx:ContentControl ID="ContentControl1" runat="server">
                <div id="divRequests" runat="server">
                    <asp:Label ID="LabelStatusRequests" runat="server" /> <asp:CheckBox ID="chkPreView" runat="server" />
                    <dx:ASPxGridView ID="gvTransactions" runat="server" DataSourceID="TransactionsSqlDataSource" KeyFieldName="idWASRequest"
                        OnBeforePerformDataSelect="gvTransactions_BeforePerformDataSelect" OnCustomColumnDisplayText="gvTransactions_CustomColumnDisplayText">
                        <Columns>
                            <dx:GridViewDataColumn FieldName="RequestTime" /><dx:GridViewDataColumn FieldName="Requesttype" />
                            <dx:GridViewDataColumn FieldName="Result" /><dx:GridViewDataColumn FieldName="Projectname" />
                            <dx:GridViewDataColumn FieldName="ModuleID" /><dx:GridViewDataColumn FieldName="TheKey" />
                            <dx:GridViewDataColumn FieldName="LicenceID" /><dx:GridViewDataColumn FieldName="Hostname" />
                            <dx:GridViewDataColumn FieldName="IPAddress" /><dx:GridViewDataColumn FieldName="eMail" />
                            <dx:GridViewDataColumn FieldName="Customername" /><dx:GridViewDataColumn FieldName="AppVersion" />
                        </Columns>
                    </dx:ASPxGridView>
                </div>
            </dx:ContentControl></ContentCollection></dx:TabPage>
            <dx:TabPage Name="Licenses"><ContentCollection><dx:ContentControl ID="ContentControl2" runat="server">
                <div id="divLicenses" runat="server">
                    <asp:Label ID="lblStatusLicences" runat="server" />
                    <dx:ASPxGridView ID="gvLicenseFiles" runat="server" DataSourceID="SqlDataSourceForLicenseFiles" KeyFieldName="idLicValueSet"
                        OnBeforePerformDataSelect="gvLicenseFiles_BeforePerformDataSelect" OnCustomColumnDisplayText="gvLicenseFiles_CustomColumnDisplayText">
                        <Columns>
                            <dx:GridViewDataColumn FieldName="LVSName" /><dx:GridViewDataColumn FieldName="Code" />
                            <dx:GridViewDataColumn FieldName="projectname" /><dx:GridViewDataColumn FieldName="moduleid" />
                            <dx:GridViewDataColumn FieldName="entrykey"><DataItemTemplate><a id="lnkKey" runat="server" oninit="OnLicenseFilesKeyLinkInit"></a></DataItemTemplate></dx:GridViewDataColumn><dx:GridViewDataColumn FieldName="islocked" />
                            <dx:GridViewDataColumn FieldName="maxtries" /><dx:GridViewDataColumn FieldName="LastDownloaded" />
                            <dx:GridViewDataColumn FieldName="created" /><dx:GridViewDataColumn FieldName="modified" />
                        </Columns>
                    </dx:ASPxGridView>
                </div>
            </dx:ContentControl></ContentCollection></dx:TabPage>
            <dx:TabPage Name="License Usage"><ContentCollection><dx:ContentControl ID="ContentControl3" runat="server">
                <div id="divDeactivate" runat="server">
                    <asp:Label ID="lblStatusDeactivate" runat="server" />
                    <asp:Button ID="btnGenExport" runat="server" OnClick="btnGenExport_Click" />
                    <dx:ASPxGridView ID="gvDeactivate" runat="server" DataSourceID="SqlDataSourceForDeactivate" KeyFieldName="idWASActivation;idWASActivationSlot;idWASRequest"
                        OnBeforePerformDataSelect="gvDeactivate_BeforePerformDataSelect" OnHtmlDataCellPrepared="gvDeactivate_HtmlDataCellPrepared"
                        OnCustomColumnDisplayText="gvDeactivate_CustomColumnDisplayText" OnRowDeleting="gvDeactivate_RowDeleting" OnCustomCallback="gvDeactivate_CustomCallback">
                        <Columns>
                            <dx:GridViewCommandColumn ShowDeleteButton="true" ShowSelectCheckbox="true" />
                            <dx:GridViewDataColumn FieldName="RequestTime" /><dx:GridViewDataColumn FieldName="Hostname" />
                            <dx:GridViewDataColumn FieldName="Hosttype" /><dx:GridViewDataColumn FieldName="IPAddress" />
                            <dx:GridViewDataColumn FieldName="Username" /><dx:GridViewDataColumn FieldName="OS" />
                            <dx:GridViewDataColumn FieldName="AppVersion" /><dx:GridViewDataColumn FieldName="NoOfActivations" />
                            <dx:GridViewDataColumn FieldName="Deactivate" />
                        </Columns>
                        <ClientSideEvents EndCallback="function (s, e) { if (s.cpMessage) alert(s.cpMessage); }" />
                    </dx:ASPxGridView>
                    <dx:ASPxGridViewExporter ID="gridExport" runat="server" GridViewID="gvDeactivate" />
                </div>
            </dx:ContentControl></ContentCollection></dx:TabPage>
            <dx:TabPage Name="AnalyseKey"><ContentCollection><dx:ContentControl ID="ContentControl6" runat="server">
                <asp:Label ID="lblAnalyseKey" runat="server" />
                <dx:ASPxGridView ID="gvAnalyseKey" runat="server">
                    <Columns><dx:GridViewDataColumn FieldName="Key" /><dx:GridViewDataColumn FieldName="Value" /></Columns>
                </dx:ASPxGridView>
            </dx:ContentControl></ContentCollection></dx:TabPage>
            <dx:TabPage Name="LicenseData"><ContentCollection><dx:ContentControl ID="ContentControl4" runat="server">
                <asp:Label ID="lblLicenseData" runat="server" />
                <dx:ASPxGridView ID="gvLicenseData" runat="server">
                    <Columns><dx:GridViewDataColumn FieldName="Key" /><dx:GridViewDataColumn FieldName="Value" /></Columns>
                </dx:ASPxGridView>
            </dx:ContentControl></ContentCollection></dx:TabPage>
            <dx:TabPage Name="CreateUnlockKey"><ContentCollection><dx:ContentControl ID="ContentControl7" runat="server">
                <dx:ASPxLabel ID="ErrorMessage" runat="server" Visible="false" />
                <dx:ASPxFormLayout ID="FormLayout" runat="server" OnLoad="FormLayout_Load">
                    <dx:LayoutGroup Name="UserData" runat="server">
                        <dx:LayoutItem Name="ProjectName" runat="server"><dx:ASPxTextBox ID="projectNameTextBox" runat="server" ReadOnly="true" /></dx:LayoutItem>
                        <dx:LayoutItem Name="SerialNumber" runat="server"><dx:ASPxTextBox ID="serialNumberTextBox" runat="server" ReadOnly="true" /></dx:LayoutItem>
                        <dx:LayoutItem Name="CustomerName" runat="server"><dx:ASPxTextBox ID="customerNameTextBox" runat="server"><ValidationSettings ValidationGroup="UnlockKey"><RequiredField IsRequired="true" /></ValidationSettings></dx:ASPxTextBox></dx:LayoutItem>
                        <dx:LayoutItem Name="Email" runat="server"><dx:ASPxTextBox ID="EmailTextBox" runat="server"><ValidationSettings ValidationGroup="UnlockKey"><RequiredField IsRequired="true" /></ValidationSettings></dx:ASPxTextBox></dx:LayoutItem>
                        <dx:LayoutItem Name="SystemID" runat="server"><dx:ASPxTextBox ID="SystemIDTextBox" runat="server"><ValidationSettings ValidationGroup="UnlockKey"><RequiredField IsRequired="true" /></ValidationSettings></dx:ASPxTextBox>
                            <dx:ASPxButton ID="btnAltInstCode" runat="server" OnClick="btnAltInstCode_Click" /></dx:LayoutItem>
                        <dx:LayoutItem Name="Save" runat="server"><dx:ASPxButton ID="btnSave" runat="server" OnClick="ActivateLicense_Click" ValidationGroup="UnlockKey" /></dx:LayoutItem>
                        <dx:LayoutItem Name="InfoMessageItem" runat="server"><dx:ASPxLabel ID="InfoKeyMessage" runat="server" />
                            <dx:ASPxButton ID="RemoveLicense" runat="server" OnClick="LoadLicenseUsageGrid" />
                            <dx:ASPxButton ID="IncreaseMaxIdUsage" runat="server" OnClick="LoadKeyDetails" /></dx:LayoutItem>
                    </dx:LayoutGroup>
                </dx:ASPxFormLayout>
                <div id="divCreatedKey" runat="server" visible="false">
                    <dx:ASPxLabel ID="lblKeyHeader" runat="server" /> <dx:ASPxLabel ID="lblKeys" runat="server" /> <dx:ASPxLabel ID="lblCopyKeyText" runat="server" />
                </div>
            </dx:ContentControl></ContentCollection></dx:TabPage>
            <dx:TabPage Name="Back" />
        </TabPages>
    </dx:ASPxPageControl>
    <asp:SqlDataSource ID="TransactionsSqlDataSource" runat="server" ConnectionString="<%$ ConnectionStrings:AS3 %>" ProviderName="MySql.Data.MySqlClient" SelectCommand="SELECT NULL AS Nothing FROM DUAL WHERE 1 = 0" EnableViewState="false" CancelSelectOnNullParameter="false">
        <SelectParameters><asp:ControlParameter Name="idWASActivation" ControlID="hfIdWASActivation" PropertyName="Value" /></SelectParameters>
    </asp:SqlDataSource>
    <asp:SqlDataSource ID="SqlDataSourceForLicenseFiles" runat="server" ConnectionString="<%$ ConnectionStrings:AS3 %>" ProviderName="MySql.Data.MySqlClient" SelectCommand="SELECT NULL AS Nothing FROM DUAL WHERE 1 = 0" />
    <asp:SqlDataSource ID="SqlDataSourceForDeactivate" runat="server" ConnectionString="<%$ ConnectionStrings:AS3 %>" ProviderName="MySql.Data.MySqlClient" SelectCommand="SELECT NULL AS Nothing FROM DUAL WHERE 1 = 0" EnableViewState="false" CancelSelectOnNullParameter="false">
        <SelectParameters><asp:ControlParameter Name="idWASActivation" ControlID="hfIdWASActivation" PropertyName="Value" /></SelectParameters>
    </asp:SqlDataSource>
    <asp:HiddenField ID="hfPageCount" runat="server" />
    <asp:HiddenField ID="hfIdWASActivation" runat="server" />
    <asp:HiddenField ID="hfDeactQ" runat="server" />
    <asp:HiddenField ID="hfDelReqId" runat="server" />
    <asp:HiddenField ID="hfTogReq" runat="server" />
    <asp:HiddenField ID="hfDeactDone" runat="server" />
    <asp:HiddenField ID="hfUserName" runat="server" />
    <asp:HiddenField ID="hfDeactivateLicenseQuestion" runat="server" />
</asp:Content>
