<%@ Page Language="C#" AutoEventWireup="true" Inherits="BririFen.AccountConfirm" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Customer Portal</title></head>
<body>
<form runat="server">
  <p><asp:Literal ID="StatusMessage" runat="server" /></p>
  <a href="Login.aspx">Login</a>
</form>
</body>
</html>
