<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" AutoEventWireup="true" Inherits="PortalConfig" Title="Customer portal configuration" %>
<asp:Content ID="PortalContent" ContentPlaceHolderID="MainContent" runat="server">
    <p><asp:Label ID="lblInformation" runat="server" /></p>
    <asp:Label ID="lblError" runat="server" Visible="false" />
    <asp:Label ID="lblInfo" runat="server" />
    <dx:ASPxPageControl ID="portalConfigTabs" runat="server" OnTabClick="portalConfigTabs_TabClick">
        <TabPages>
            <dx:TabPage Name="ApplicationLevelConfigurations">
                <ContentCollection>
                    <dx:ContentControl>
                        <p><asp:Label ID="lblAppConfigCp" runat="server" /></p>
                        <div><a href="javascript:ASMasterAction('saveappconfig')"><asp:Label ID="lblSaveAppConfig" runat="server" /></a>
                            <a href="javascript:ASMasterAction('restart')"><asp:Label ID="lblRestart" runat="server" /></a></div>
                        <asp:CheckBox ID="chkEnableCustomerPortal" runat="server" /><br />
                        <asp:CheckBox ID="chkAllowAddKeys" runat="server" /><br />
                        <asp:CheckBox ID="chkAllowLinkedEmails" runat="server" /><br />
                        <table>
                            <tr><td><asp:Label ID="lblPwdExpiryPeriod" runat="server" /></td><td><asp:DropDownList ID="ddlPwdExpiryPeriod" runat="server" /></td></tr>
                            <tr><td><asp:Label ID="lblLogoEmail" runat="server" /></td><td><asp:TextBox ID="tbLogoEmail" runat="server" />
                                <asp:HyperLink ID="hlChangeAvatar" runat="server" Target="_blank"><asp:Image ID="logoImage" runat="server" /></asp:HyperLink>
                                <asp:Label ID="lblUpdateLogoInfo" runat="server" /></td></tr>
                            <tr><td><asp:Label ID="lblLogoSize" runat="server" /></td><td><asp:DropDownList ID="ddlLogoSize" runat="server" /></td></tr>
                            <tr><td><asp:Label ID="lblOnlineHelp" runat="server" /></td><td><asp:TextBox ID="tbOnlineHelp" runat="server" /></td></tr>
                            <tr><td><asp:Label ID="lblOpenTicket" runat="server" /></td><td><asp:TextBox ID="tbOpenTicket" runat="server" /></td></tr>
                            <tr><td><asp:Label ID="lblContactUs" runat="server" /></td><td><asp:TextBox ID="tbContactUs" runat="server" /></td></tr>
                            <tr><td><asp:Label ID="lblPortalUrl" runat="server" /></td><td>
                                <asp:HyperLink ID="hlPortalUrl" runat="server" Target="_blank" />
                                <asp:HyperLink ID="hlPortalUrlLogin" runat="server" Target="_blank" />
                                <asp:HyperLink ID="hlPortalSignUpUrl" runat="server" Target="_blank" /></td></tr>
                        </table>
                    </dx:ContentControl>
                </ContentCollection>
            </dx:TabPage>
            <dx:TabPage Name="ProjectLevelConfigurations">
                <ContentCollection>
                    <dx:ContentControl>
                        <asp:SqlDataSource ID="DataSouceForProductConfigurations" runat="server" />
                        <dx:ASPxGridView ID="dxProductConfigurations" runat="server" KeyFieldName="idProject" DataSourceID="DataSouceForProductConfigurations"
                            OnBeforePerformDataSelect="dxProductConfigurations_BeforePerformDataSelect" OnRowUpdating="dxProductConfigurations_RowUpdating"
                            OnStartRowEditing="dxProductConfigurations_StartRowEditing" OnCustomColumnDisplayText="dxProductConfigurations_CustomColumnDisplayText">
                            <Columns>
                                <dx:GridViewDataColumn FieldName="Projectdesc" ReadOnly="true">
                                    <DataItemTemplate><dx:ASPxLabel ID="lblProdName" runat="server" OnInit="ProdNameLabelInit" /></DataItemTemplate>
                                </dx:GridViewDataColumn>
                                <dx:GridViewDataColumn FieldName="VisibleInCP">
                                    <DataItemTemplate><dx:ASPxCheckBox ID="cbVisible" runat="server" OnInit="OnIsActiveColumnInit" /></DataItemTemplate>
                                    <EditItemTemplate><dx:ASPxCheckBox ID="CBVisibleInCP" runat="server" OnInit="OnCBColumnEditInit" /></EditItemTemplate>
                                </dx:GridViewDataColumn>
                                <dx:GridViewDataColumn FieldName="DeactivateLicenceInCP">
                                    <DataItemTemplate><dx:ASPxCheckBox ID="cbDeactivate" runat="server" OnInit="OnIsActiveColumnInit" /></DataItemTemplate>
                                    <EditItemTemplate><dx:ASPxCheckBox ID="CBDeactivateLicenceInCP" runat="server" OnInit="OnCBColumnEditInit" /></EditItemTemplate>
                                </dx:GridViewDataColumn>
                                <dx:GridViewDataColumn FieldName="ActivateLicenceInCP">
                                    <DataItemTemplate><dx:ASPxCheckBox ID="cbActivate" runat="server" OnInit="OnIsActiveColumnInit" /></DataItemTemplate>
                                    <EditItemTemplate><dx:ASPxCheckBox ID="CBActivateLicenceInCP" runat="server" OnInit="OnCBColumnEditInit" /></EditItemTemplate>
                                </dx:GridViewDataColumn>
                                <dx:GridViewDataColumn FieldName="ProductNameType">
                                    <EditItemTemplate><dx:ASPxComboBox ID="CBProductNameType" runat="server" OnInit="OnProductNameTypeColumnEditInit" /></EditItemTemplate>
                                </dx:GridViewDataColumn>
                                <dx:GridViewDataColumn FieldName="UnlockKeyHelpLink">
                                    <DataItemTemplate><dx:ASPxCheckBox ID="cbHelpLink" runat="server" OnInit="OnUnlockKeyHelpLinkInit" /></DataItemTemplate>
                                </dx:GridViewDataColumn>
                                <dx:GridViewCommandColumn ShowEditButton="true" />
                            </Columns>
                        </dx:ASPxGridView>
                    </dx:ContentControl>
                </ContentCollection>
            </dx:TabPage>
            <dx:TabPage Name="DownloadLinks">
                <ContentCollection>
                    <dx:ContentControl>
                        <p><asp:Label ID="lblDLInfo" runat="server" /></p>
                        <asp:Label ID="lblDLSelectProject" runat="server" />
                        <asp:DropDownList ID="ddlDLProjects" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlDLProjects_SelectedIndexChanged" />
                        <dx:ASPxGridView ID="dxDownloadLinks" runat="server" KeyFieldName="idProjectDownload"
                            OnBeforePerformDataSelect="dxDownloadLinks_BeforePerformDataSelect" OnCustomColumnDisplayText="dxDownloadLinks_CustomColumnDisplayText"
                            OnInitNewRow="dxDownloadLinks_InitNewRow" OnRowInserting="dxDownloadLinks_RowInserting" OnRowUpdating="dxDownloadLinks_RowUpdating"
                            OnRowDeleting="dxDownloadLinks_RowDeleting" OnStartRowEditing="dxDownloadLinks_StartRowEditing">
                            <Columns>
                                <dx:GridViewDataColumn FieldName="DownloadURL">
                                    <DataItemTemplate><a id="aDownload" runat="server" oninit="OnDownloadLinkInit"></a></DataItemTemplate>
                                </dx:GridViewDataColumn>
                                <dx:GridViewDataColumn FieldName="DownloadDesc" />
                                <dx:GridViewDataColumn FieldName="Created" ReadOnly="true" />
                                <dx:GridViewDataColumn FieldName="Modified" ReadOnly="true" />
                                <dx:GridViewCommandColumn ShowEditButton="true" ShowDeleteButton="true" ShowNewButtonInHeader="true" />
                            </Columns>
                        </dx:ASPxGridView>
                    </dx:ContentControl>
                </ContentCollection>
            </dx:TabPage>
            <dx:TabPage Name="PortalTextConfigurations">
                <ContentCollection>
                    <dx:ContentControl>
                        <p><asp:Label ID="lblLanguageInfo" runat="server" /></p>
                        <asp:Label ID="lblLanguages" runat="server" />
                        <asp:DropDownList ID="ddlLanguages" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlLanguages_SelectedIndexChanged" />
                        <dx:ASPxGridView ID="dxLanguages" runat="server" KeyFieldName="idCPText"
                            OnBeforePerformDataSelect="dxLanguages_BeforePerformDataSelect" OnCustomColumnDisplayText="dxLanguages_CustomColumnDisplayText"
                            OnRowUpdating="dxLanguages_RowUpdating" OnStartRowEditing="dxLanguages_StartRowEditing">
                            <Columns>
                                <dx:GridViewDataColumn FieldName="Token" ReadOnly="true" />
                                <dx:GridViewDataColumn FieldName="CPTextOrg" ReadOnly="true" />
                                <dx:GridViewDataColumn FieldName="CPTextNew" />
                                <dx:GridViewDataColumn FieldName="UseNewText">
                                    <DataItemTemplate><dx:ASPxCheckBox ID="cbUseNew" runat="server" OnInit="OnUseNewTextColumnInit" /></DataItemTemplate>
                                    <EditItemTemplate><dx:ASPxCheckBox ID="CBEnabledEdit" runat="server" OnInit="OnUseNewTextColumnEditInit" /></EditItemTemplate>
                                </dx:GridViewDataColumn>
                                <dx:GridViewCommandColumn ShowEditButton="true" />
                            </Columns>
                        </dx:ASPxGridView>
                    </dx:ContentControl>
                </ContentCollection>
            </dx:TabPage>
        </TabPages>
    </dx:ASPxPageControl>
</asp:Content>
