<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="BririFen.LinkEmailAddress" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
  <dx:ASPxGlobalEvents ID="GlobalEventsManage" runat="server" />
  <h1><dx:ASPxLabel ID="lblHeader" runat="server" /></h1>
  <p><asp:Literal ID="ErrorMessage" runat="server" /></p>
  <p><asp:Literal ID="InfoMessage" runat="server" /></p>
  <dx:ASPxFormLayout ID="LinkEmailFormLayout" runat="server" OnLoad="LinkEmailFormLayout_Load">
    <dx:LayoutGroup Name="LinkEmailData" runat="server">
      <dx:LayoutItem Name="Email" runat="server"><dx:ASPxTextBox ID="txtLinkEmail" runat="server"><ValidationSettings><RequiredField IsRequired="true" /></ValidationSettings></dx:ASPxTextBox></dx:LayoutItem>
    </dx:LayoutGroup>
  </dx:ASPxFormLayout>
  <dx:ASPxButton ID="btnLinkEmail" runat="server" OnClick="SendLinkEmailNotification" />
</asp:Content>
