<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="BririFen.TwoFactorAuthenticationSignIn" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
  <h1><dx:ASPxLabel ID="lblHeader" runat="server" /></h1>
  <p><asp:Literal ID="ErrorMessage" runat="server" /></p>
  <p><asp:Literal ID="InfoMessage" runat="server" /></p>
  <dx:ASPxFormLayout ID="TFAFormLayout" runat="server" OnLoad="TFAFormLayout_Load">
    <dx:LayoutGroup Name="TFAData" runat="server">
      <dx:LayoutItem Name="TFA" runat="server"><dx:ASPxTextBox ID="txtTFACode" runat="server"><ValidationSettings><RequiredField IsRequired="true" /></ValidationSettings></dx:ASPxTextBox></dx:LayoutItem>
    </dx:LayoutGroup>
  </dx:ASPxFormLayout>
  <dx:ASPxButton ID="btnTFA" runat="server" OnClick="VerifyTFA" />
  <dx:ASPxButton ID="btnResendCode" runat="server" OnClick="ResendCode" CausesValidation="false" />
</asp:Content>
