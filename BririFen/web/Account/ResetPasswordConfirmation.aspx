<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Customer Portal</title></head>
<body>
  <p>Your password has been reset.</p>
  <a href="../Login.aspx">Login</a>
</body>
</html>
