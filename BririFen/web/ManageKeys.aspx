<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="BririFen.ManageKeys" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
  <h1><dx:ASPxLabel ID="lblHeader" runat="server" /></h1>
  <p><asp:Literal ID="ErrorMessage" runat="server" /></p>
  <p><asp:Literal ID="InfoMessage" runat="server" /></p>
  <dx:ASPxGridView ID="dxManageKeys" runat="server" KeyFieldName="idWASActivation" OnBeforePerformDataSelect="dxManageKeys_BeforePerformDataSelect"
      OnCustomColumnDisplayText="dxManageKeys_CustomColumnDisplayText" OnCustomButtonInitialize="dxManageKeys_CustomButtonInitialize"
      OnCustomButtonCallback="dxManageKeys_CustomButtonCallback" OnHtmlRowCreated="dxManageKeys_HtmlRowCreated">
    <Columns>
      <dx:GridViewDataColumn FieldName="Entrykey" />
      <dx:GridViewDataColumn FieldName="Projectname" />
      <dx:GridViewDataColumn FieldName="ModuleID" />
      <dx:GridViewDataColumn FieldName="MaxTries" />
      <dx:GridViewDataColumn FieldName="Tries" />
      <dx:GridViewDataColumn FieldName="IsLocked">
        <DataItemTemplate><dx:ASPxCheckBox ID="chkIsLocked" runat="server" OnInit="OnIsLockedColumnInit" /></DataItemTemplate>
      </dx:GridViewDataColumn>
      <dx:GridViewCommandColumn>
        <CustomButtons>
          <dx:GridViewCommandColumnCustomButton ID="Deactivate" />
          <dx:GridViewCommandColumnCustomButton ID="Activate" />
          <dx:GridViewCommandColumnCustomButton ID="DownloadLink" />
        </CustomButtons>
      </dx:GridViewCommandColumn>
    </Columns>
  </dx:ASPxGridView>
</asp:Content>
