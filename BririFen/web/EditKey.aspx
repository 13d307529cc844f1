<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="BririFen.EditKey" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
  <h1><dx:ASPxLabel ID="lblHeader" runat="server" /></h1>
  <p><asp:Literal ID="ErrorMessage" runat="server" /></p>
  <p><asp:Literal ID="InfoMessage" runat="server" /></p>
  <asp:HiddenField ID="hfDeactivateLicenseQuestion" runat="server" />
  <asp:SqlDataSource ID="SqlDataSourceForDeactivate" runat="server" />
  <dx:ASPxGridView ID="gvDeactivate" runat="server" KeyFieldName="idWASRequest;idWASActivation;idWASActivationSlot" DataSourceID="SqlDataSourceForDeactivate"
      OnBeforePerformDataSelect="gvDeactivate_BeforePerformDataSelect" OnHtmlDataCellPrepared="gvDeactivate_HtmlDataCellPrepared"
      OnCustomColumnDisplayText="gvDeactivate_CustomColumnDisplayText" OnRowDeleting="gvDeactivate_RowDeleting" OnCustomCallback="gvDeactivate_CustomCallback">
    <Columns>
      <dx:GridViewCommandColumn ShowSelectCheckbox="true" ShowDeleteButton="true" />
      <dx:GridViewDataColumn FieldName="eMail" />
      <dx:GridViewDataColumn FieldName="Customername" />
      <dx:GridViewDataColumn FieldName="IPAddress" />
      <dx:GridViewDataColumn FieldName="AppVersion" />
      <dx:GridViewDataColumn FieldName="RequestTime" />
      <dx:GridViewDataColumn FieldName="Hostname" />
      <dx:GridViewDataColumn FieldName="Hosttype" />
    </Columns>
  </dx:ASPxGridView>
  <dx:ASPxButton ID="btnSelectionDel" runat="server" OnLoad="btnSelectionDel_Load" />
  <dx:ASPxHyperLink ID="back" runat="server" NavigateUrl="~/ManageKeys.aspx" />
</asp:Content>
