<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="BririFen.UserProfile" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
  <h1><dx:ASPxLabel ID="lblHeader" runat="server" /></h1>
  <p><asp:Literal ID="ErrorMessage" runat="server" /></p>
  <p><asp:Literal ID="InfoMessage" runat="server" /></p>
  <p><asp:Image ID="userImage" runat="server" /> <asp:HyperLink ID="hlChangeAvatar" runat="server" Target="_blank" /></p>
  <dx:ASPxFormLayout ID="FormLayout" runat="server" OnLoad="FormLayout_Load">
    <dx:LayoutGroup Name="UserData" runat="server">
      <dx:LayoutItem Name="Email" runat="server"><dx:ASPxTextBox ID="txtEmail" runat="server" ReadOnly="true" /></dx:LayoutItem>
      <dx:LayoutItem Name="FirstName" runat="server"><dx:ASPxTextBox ID="firstNameTextBox" runat="server" /></dx:LayoutItem>
      <dx:LayoutItem Name="LastName" runat="server"><dx:ASPxTextBox ID="lastNameTextBox" runat="server" /></dx:LayoutItem>
      <dx:LayoutItem Name="CompanyName" runat="server"><dx:ASPxTextBox ID="companyNameTextBox" runat="server" /></dx:LayoutItem>
      <dx:LayoutItem Name="Language" runat="server"><dx:ASPxComboBox ID="languageComboBox" runat="server" /></dx:LayoutItem>
      <dx:LayoutItem Name="Theme" runat="server"><dx:ASPxComboBox ID="themeComboBox" runat="server" /></dx:LayoutItem>
      <dx:LayoutItem Name="Timezone" runat="server"><dx:ASPxComboBox ID="timezoneComboBox" runat="server" /></dx:LayoutItem>
      <dx:LayoutItem Name="DateFormat" runat="server"><dx:ASPxComboBox ID="dateFormatComboBox" runat="server" /></dx:LayoutItem>
      <dx:LayoutItem Name="RegTFA" runat="server"><dx:ASPxCheckBox ID="chkTFA" runat="server" /></dx:LayoutItem>
    </dx:LayoutGroup>
  </dx:ASPxFormLayout>
  <dx:ASPxButton ID="btnSave" runat="server" OnClick="UpdateUser_Click" />
</asp:Content>
