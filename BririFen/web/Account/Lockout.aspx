<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Customer Portal</title></head>
<body>
  <p>This account has been locked out. Please try again later.</p>
  <a href="../Login.aspx">Login</a>
</body>
</html>
