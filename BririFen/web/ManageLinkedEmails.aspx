<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="BririFen.ManageLinkedEmails" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
  <h1><dx:ASPxLabel ID="lblHeader" runat="server" /></h1>
  <p><asp:Literal ID="ErrorMessage" runat="server" /></p>
  <p><asp:Literal ID="InfoMessage" runat="server" /></p>
  <asp:SqlDataSource ID="SqlDataSourceForManageUsers" runat="server" EnableViewState="false" />
  <dx:ASPxGridView ID="dxManageUsers" runat="server" KeyFieldName="idLinkedEMailAddress" DataSourceID="SqlDataSourceForManageUsers"
      OnBeforePerformDataSelect="dxManageUsers_BeforePerformDataSelect" OnRowInserting="dxManageUsers_RowInserting" OnInitNewRow="dxManageUsers_InitNewRow"
      OnRowDeleting="dxManageUsers_RowDeleting" OnRowUpdating="dxManageUsers_RowUpdating" OnCustomButtonInitialize="dxManageUsers_CustomButtonInitialize"
      OnCustomButtonCallback="dxManageUsers_CustomButtonCallback" OnCustomColumnDisplayText="dxManageUsers_CustomColumnDisplayText">
    <Columns>
      <dx:GridViewCommandColumn ShowNewButtonInHeader="true" ShowDeleteButton="true">
        <CustomButtons>
          <dx:GridViewCommandColumnCustomButton ID="ResentEmail" />
        </CustomButtons>
      </dx:GridViewCommandColumn>
      <dx:GridViewDataColumn FieldName="LinkedEmail" />
      <dx:GridViewDataColumn FieldName="EmailConfirmed" ReadOnly="true">
        <DataItemTemplate><dx:ASPxCheckBox ID="chkEmailConfirmed" runat="server" OnInit="OnEmailConfirmedInit" /></DataItemTemplate>
      </dx:GridViewDataColumn>
      <dx:GridViewDataColumn FieldName="InvitationTime" ReadOnly="true" />
      <dx:GridViewDataColumn FieldName="ConfirmationTime" ReadOnly="true" />
    </Columns>
  </dx:ASPxGridView>
</asp:Content>
