<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" AutoEventWireup="true" Inherits="ManageUsers" Title="Users" %>
<asp:Content ID="ManageUsersContent" ContentPlaceHolderID="MainContent" runat="server">
    <div><asp:Label ID="lblError" runat="server" CssClass="Error" /></div>
    <div><button id="btnNewUser" runat="server" type="button"><asp:HyperLink ID="hlNewUser" runat="server" /></button></div>
    <dx:ASPxGridView ID="dxManageUsers" runat="server" DataSourceID="SqlDataSourceForManageUsers" KeyFieldName="idUser"
        OnBeforePerformDataSelect="dxManageUsers_BeforePerformDataSelect" OnCustomColumnDisplayText="dxManageUsers_CustomColumnDisplayText">
        <Columns>
            <dx:GridViewDataColumn Name="Gravatar"><DataItemTemplate><dx:ASPxImage ID="imgGravatar" runat="server" OnInit="GravatarImageInit" /></DataItemTemplate></dx:GridViewDataColumn>
            <dx:GridViewDataColumn FieldName="Username"><DataItemTemplate><a id="lnkUsername" runat="server" OnInit="OnUserNameLinkInit"></a></DataItemTemplate></dx:GridViewDataColumn>
            <dx:GridViewDataColumn FieldName="FirstName" />
            <dx:GridViewDataColumn FieldName="LastName" />
            <dx:GridViewDataColumn FieldName="Alias" />
            <dx:GridViewDataColumn FieldName="eMail" />
            <dx:GridViewDataColumn FieldName="IsAdministrator"><DataItemTemplate><dx:ASPxImage ID="imgIsAdministrator" runat="server" OnInit="OnYesOrNoImageInit" /></DataItemTemplate></dx:GridViewDataColumn>
            <dx:GridViewDataColumn FieldName="ViewAndModify"><DataItemTemplate><dx:ASPxImage ID="imgViewAndModify" runat="server" OnInit="OnYesOrNoImageInit" /></DataItemTemplate></dx:GridViewDataColumn>
            <dx:GridViewDataColumn FieldName="Tools"><DataItemTemplate><dx:ASPxImage ID="imgTools" runat="server" OnInit="OnYesOrNoImageInit" /></DataItemTemplate></dx:GridViewDataColumn>
            <dx:GridViewDataColumn FieldName="CreateKeys"><DataItemTemplate><dx:ASPxImage ID="imgCreateKeys" runat="server" OnInit="OnYesOrNoImageInit" /></DataItemTemplate></dx:GridViewDataColumn>
            <dx:GridViewDataColumn FieldName="AllowManualProductActivation"><DataItemTemplate><dx:ASPxImage ID="imgAllowManualProductActivation" runat="server" OnInit="OnYesOrNoImageInit" /></DataItemTemplate></dx:GridViewDataColumn>
            <dx:GridViewDataColumn FieldName="DeactivateLicenseUsage"><DataItemTemplate><dx:ASPxImage ID="imgDeactivateLicenseUsage" runat="server" OnInit="OnYesOrNoImageInit" /></DataItemTemplate></dx:GridViewDataColumn>
            <dx:GridViewDataColumn FieldName="ModifyNotes"><DataItemTemplate><dx:ASPxImage ID="imgModifyNotes" runat="server" OnInit="OnYesOrNoImageInit" /></DataItemTemplate></dx:GridViewDataColumn>
            <dx:GridViewDataColumn FieldName="AutomatedNotice"><DataItemTemplate><dx:ASPxImage ID="imgAutomatedNotice" runat="server" OnInit="OnYesOrNoImageInit" /></DataItemTemplate></dx:GridViewDataColumn>
            <dx:GridViewDataColumn FieldName="Reports"><DataItemTemplate><dx:ASPxImage ID="imgReports" runat="server" OnInit="OnYesOrNoImageInit" /></DataItemTemplate></dx:GridViewDataColumn>
            <dx:GridViewDataColumn FieldName="AllProjects"><DataItemTemplate><dx:ASPxImage ID="imgAllProjects" runat="server" OnInit="OnYesOrNoAllProjectsInit" /></DataItemTemplate></dx:GridViewDataColumn>
            <dx:GridViewDataColumn FieldName="IsActive"><DataItemTemplate><dx:ASPxImage ID="imgIsActive" runat="server" OnInit="OnYesOrNoImageInit" /></DataItemTemplate></dx:GridViewDataColumn>
            <dx:GridViewDataColumn FieldName="Language" />
            <dx:GridViewDataColumn FieldName="LastLogin" />
            <dx:GridViewDataColumn FieldName="CreateAddressOrReseller"><DataItemTemplate><dx:ASPxImage ID="imgCreateAddressOrReseller" runat="server" OnInit="OnYesOrNoImageInit" /></DataItemTemplate></dx:GridViewDataColumn>
            <dx:GridViewDataColumn FieldName="Metrics"><DataItemTemplate><dx:ASPxImage ID="imgMetrics" runat="server" OnInit="OnYesOrNoImageInit" /></DataItemTemplate></dx:GridViewDataColumn>
            <dx:GridViewDataColumn FieldName="ModifyKey"><DataItemTemplate><dx:ASPxImage ID="imgModifyKey" runat="server" OnInit="OnYesOrNoImageInit" /></DataItemTemplate></dx:GridViewDataColumn>
            <dx:GridViewDataColumn FieldName="DeleteKeyAddressReseller"><DataItemTemplate><dx:ASPxImage ID="imgDeleteKeyAddressReseller" runat="server" OnInit="OnYesOrNoImageInit" /></DataItemTemplate></dx:GridViewDataColumn>
            <dx:GridViewDataColumn FieldName="ModifyLicenseFiles"><DataItemTemplate><dx:ASPxImage ID="imgModifyLicenseFiles" runat="server" OnInit="OnYesOrNoImageInit" /></DataItemTemplate></dx:GridViewDataColumn>
            <dx:GridViewDataColumn FieldName="SecretAccessKey"><DataItemTemplate><dx:ASPxImage ID="imgSecretAccessKey" runat="server" OnInit="OnYesOrNoTFAInit" /></DataItemTemplate></dx:GridViewDataColumn>
        </Columns>
    </dx:ASPxGridView>
    <asp:SqlDataSource ID="SqlDataSourceForManageUsers" runat="server" />
</asp:Content>
