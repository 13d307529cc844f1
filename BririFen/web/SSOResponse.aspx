<%@ Page Language="C#" AutoEventWireup="true" Inherits="SSOResponse" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Customer Portal</title></head>
<body>
<form id="form1" runat="server">
  <p><asp:Literal ID="ErrorMessage" runat="server" /></p>
  <p><asp:Literal ID="InfoMessage" runat="server" /></p>
</form>
</body>
</html>
