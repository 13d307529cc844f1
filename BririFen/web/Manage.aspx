<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="BririFen.Manage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
  <h1><dx:ASPxLabel ID="lblHeader" runat="server" /></h1>
  <asp:PlaceHolder ID="successMessage" runat="server" Visible="false"><p><%: SuccessMessage %></p></asp:PlaceHolder>
  <p><asp:Literal ID="ErrorMessage" runat="server" /></p>
  <p><asp:Literal ID="InfoMessage" runat="server" /></p>
  <dx:ASPxFormLayout ID="FormLayout" runat="server" OnLoad="FormLayout_Load">
    <dx:LayoutGroup Name="UserData" runat="server">
      <dx:LayoutItem Name="UpdateProfile" runat="server"><asp:HyperLink ID="ChangeProfile" runat="server" NavigateUrl="~/UserProfile.aspx" /></dx:LayoutItem>
      <dx:LayoutItem Name="ChangePassword" runat="server"><asp:HyperLink ID="ChangePassword" runat="server" NavigateUrl="~/ManagePassword.aspx" Visible="false" />
        <asp:HyperLink ID="CreatePassword" runat="server" NavigateUrl="~/ManagePassword.aspx" Visible="false" /></dx:LayoutItem>
      <dx:LayoutItem Name="ExternalLogins" runat="server"><asp:HyperLink ID="ManageLogins" runat="server" Visible="false" /> <%: LoginsCount %></dx:LayoutItem>
      <dx:LayoutItem Name="TFA" runat="server">
        <% if (TwoFactorEnabled) { %>On <asp:LinkButton runat="server" Text="Disable" OnClick="TwoFactorDisable_Click" /><% } else { %>Off <asp:LinkButton runat="server" Text="Enable" OnClick="TwoFactorEnable_Click" /><% } %>
      </dx:LayoutItem>
      <dx:LayoutItem Name="PhoneNumber" runat="server">
        <% if (!HasPhoneNumber) { %><asp:LinkButton runat="server" Text="Remove phone number" OnClick="RemovePhone_Click" /><% } else { %><a href="Account/AddPhoneNumber.aspx">Add phone number</a><% } %>
      </dx:LayoutItem>
    </dx:LayoutGroup>
  </dx:ASPxFormLayout>
</asp:Content>
