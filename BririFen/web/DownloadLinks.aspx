<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="BririFen.DownloadLinks" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
  <h1><dx:ASPxLabel ID="lblHeader" runat="server" /></h1>
  <p><asp:Literal ID="ErrorMessage" runat="server" /></p>
  <p><asp:Literal ID="InfoMessage" runat="server" /></p>
  <dx:ASPxGridView ID="dxDownloadLinks" runat="server" OnBeforePerformDataSelect="dxDownloadLinks_BeforePerformDataSelect">
    <Columns>
      <dx:GridViewDataColumn FieldName="DownloadDesc" />
      <dx:GridViewDataColumn FieldName="DownloadURL">
        <DataItemTemplate><a id="lnkDownload" runat="server" OnInit="OnDownloadLinkInit"></a></DataItemTemplate>
      </dx:GridViewDataColumn>
    </Columns>
  </dx:ASPxGridView>
  <dx:ASPxHyperLink ID="back" runat="server" NavigateUrl="~/ManageKeys.aspx" />
</asp:Content>
