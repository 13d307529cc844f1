<%@ Page Language="C#" AutoEventWireup="true" Inherits="SearchHelpInfo" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Search help</title></head>
<body>
    <form id="frmSearchHelp" runat="server">
        <h3><asp:Label ID="lblHead" runat="server" /></h3>
        <p><asp:Label ID="lblBody" runat="server" /></p>
        <p><asp:Label ID="lblBody1" runat="server" /></p>
        <p><asp:Label ID="lblBody2" runat="server" /></p>
        <p><asp:Label ID="lblBody3" runat="server" /></p>
        <p><asp:Label ID="lblContainsHelp" runat="server" /></p>
        <p><asp:Label ID="lblBody4" runat="server" /> <asp:HyperLink ID="hlHelp" runat="server" Target="_blank" /></p>
        <asp:HiddenField ID="hfNotificationId" runat="server" />
    </form>
</body>
</html>
