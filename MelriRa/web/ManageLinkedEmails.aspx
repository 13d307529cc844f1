<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" AutoEventWireup="true" Inherits="ManageLinkedEmails" Title="Linked e-mail addresses" %>
<asp:Content ID="ManageLinkedEmailsContent" ContentPlaceHolderID="MainContent" runat="server">
    <div><asp:Label ID="lblInformation" runat="server" /></div>
    <div><asp:Literal ID="ErrorMessage" runat="server" /><asp:Literal ID="InfoMessage" runat="server" /></div>
    <dx:ASPxGridView ID="dxManageUsers" runat="server" DataSourceID="SqlDataSourceForManageUsers" KeyFieldName="idLinkedEMailAddress"
        OnBeforePerformDataSelect="dxManageUsers_BeforePerformDataSelect" OnCustomColumnDisplayText="dxManageUsers_CustomColumnDisplayText"
        OnRowDeleting="dxManageUsers_RowDeleting">
        <Columns>
            <dx:GridViewDataColumn FieldName="LinkedEmail" />
            <dx:GridViewDataColumn FieldName="EmailConfirmed"><DataItemTemplate><dx:ASPxCheckBox ID="cbEmailConfirmed" runat="server" OnInit="OnEmailConfirmedInit" /></DataItemTemplate></dx:GridViewDataColumn>
            <dx:GridViewDataColumn FieldName="InvitationTime" />
            <dx:GridViewDataColumn FieldName="ConfirmationTime" />
            <dx:GridViewCommandColumn ShowDeleteButton="true" />
        </Columns>
    </dx:ASPxGridView>
    <asp:SqlDataSource ID="SqlDataSourceForManageUsers" runat="server" EnableViewState="false" />
    <asp:HiddenField ID="hfPrimaryEmail" runat="server" />
</asp:Content>
