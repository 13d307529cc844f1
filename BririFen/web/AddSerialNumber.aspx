<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="BririFen.AddSerialNumber" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
  <h1><dx:ASPxLabel ID="lblHeader" runat="server" /></h1>
  <p><asp:Literal ID="ErrorMessage" runat="server" /></p>
  <p><asp:Literal ID="InfoMessage" runat="server" /></p>
  <dx:ASPxFormLayout ID="AddSerialNumberFormLayout" runat="server" OnLoad="AddSerialNumberFormLayout_Load">
    <dx:LayoutGroup Name="AddSerialNumberData" runat="server">
      <dx:LayoutItem Name="SerialNumber" runat="server"><dx:ASPxTextBox ID="txtSerialNumber" runat="server"><ValidationSettings><RequiredField IsRequired="true" /></ValidationSettings></dx:ASPxTextBox></dx:LayoutItem>
    </dx:LayoutGroup>
  </dx:ASPxFormLayout>
  <dx:ASPxButton ID="btnAddSerialNumber" runat="server" OnClick="AddSerialNumberRequest" />
</asp:Content>
