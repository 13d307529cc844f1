<%@ Page Language="C#" AutoEventWireup="true" Inherits="BririFen.ResetPassword" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Customer Portal</title></head>
<body>
<form runat="server">
  <dx:ASPxGlobalEvents ID="GlobalEventsManage" runat="server" />
  <h1><dx:ASPxLabel ID="lblHeader" runat="server" /></h1>
  <p><asp:Literal ID="ErrorMessage" runat="server" /></p>
  <p><asp:Literal ID="InfoMessage" runat="server" /></p>
  <dx:ASPxFormLayout ID="FormLayout" runat="server" OnLoad="FormLayout_Load">
    <dx:LayoutGroup Name="UserData" runat="server">
      <dx:LayoutItem Name="Email" runat="server"><dx:ASPxTextBox ID="eMailTextBox" runat="server"><ValidationSettings><RequiredField IsRequired="true" /></ValidationSettings></dx:ASPxTextBox></dx:LayoutItem>
      <dx:LayoutItem Name="NewPassword" runat="server"><dx:ASPxTextBox ID="passwordTextBox" runat="server" TextMode="Password"><ValidationSettings><RequiredField IsRequired="true" /></ValidationSettings></dx:ASPxTextBox>
        <dx:ASPxRatingControl ID="ratingControl" runat="server" ReadOnly="true" /> <dx:ASPxLabel ID="ratingLabel" runat="server" /></dx:LayoutItem>
      <dx:LayoutItem Name="ConfirmNewPassword" runat="server"><dx:ASPxTextBox ID="confirmPasswordTextBox" runat="server" TextMode="Password"><ValidationSettings><RequiredField IsRequired="true" /></ValidationSettings></dx:ASPxTextBox></dx:LayoutItem>
    </dx:LayoutGroup>
  </dx:ASPxFormLayout>
  <dx:ASPxButton ID="btnSave" runat="server" OnClick="Reset_Click" />
</form>
</body>
</html>
