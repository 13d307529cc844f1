<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="BririFen.ActivateLicense" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
  <h1><dx:ASPxLabel ID="lblHeader" runat="server" /></h1>
  <p><asp:Literal ID="ErrorMessage" runat="server" /></p>
  <p><asp:Literal ID="InfoMessage" runat="server" /></p>
  <p><dx:ASPxLabel ID="lblHelpLnk" runat="server" /> <dx:ASPxHyperLink ID="lnkHelpLink" runat="server" Target="_blank" /></p>
  <dx:ASPxFormLayout ID="FormLayout" runat="server" OnLoad="FormLayout_Load">
    <dx:LayoutGroup Name="UserData" runat="server">
      <dx:LayoutItem Name="ProjectName" runat="server"><dx:ASPxTextBox ID="projectNameTextBox" runat="server" ReadOnly="true" /></dx:LayoutItem>
      <dx:LayoutItem Name="SerialNumber" runat="server"><dx:ASPxTextBox ID="serialNumberTextBox" runat="server" ReadOnly="true" /></dx:LayoutItem>
      <dx:LayoutItem Name="Email" runat="server"><dx:ASPxTextBox ID="EmailTextBox" runat="server" ReadOnly="true" /></dx:LayoutItem>
      <dx:LayoutItem Name="CustomerName" runat="server"><dx:ASPxTextBox ID="customerNameTextBox" runat="server" /></dx:LayoutItem>
      <dx:LayoutItem Name="SystemID" runat="server"><dx:ASPxTextBox ID="SystemIDTextBox" runat="server"><ValidationSettings><RequiredField IsRequired="true" /></ValidationSettings></dx:ASPxTextBox>
        <dx:ASPxButton ID="btnAltInstCode" runat="server" OnClick="btnAltInstCode_Click" CausesValidation="false" /></dx:LayoutItem>
    </dx:LayoutGroup>
  </dx:ASPxFormLayout>
  <dx:ASPxButton ID="btnSave" runat="server" OnClick="ActivateLicense_Click" />
  <div id="divCreatedKey" runat="server">
    <h2><dx:ASPxLabel ID="lblKeyHeader" runat="server" /></h2>
    <p><dx:ASPxLabel ID="lblKeys" runat="server" /></p>
    <p><dx:ASPxLabel ID="lblCopyKeyText" runat="server" /></p>
  </div>
</asp:Content>
