<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="BririFen.Account.AddPhoneNumber" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
  <p><asp:Literal ID="ErrorMessage" runat="server" /></p>
  <asp:TextBox ID="PhoneNumber" runat="server" TextMode="Phone" />
  <asp:Button runat="server" Text="Submit" OnClick="PhoneNumber_Click" />
</asp:Content>
