<%@ Page Language="C#" AutoEventWireup="true" Inherits="Notification" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Notification</title>
</head>
<body>
    <form id="frmNotification" runat="server">
        <h1><asp:Label ID="lblHead" runat="server" /></h1>
        <div><asp:Label ID="lblBody" runat="server" /></div>
        <div>
            <asp:Button ID="btnOk" runat="server" Text="OK" OnClick="btnOk_Click" />
            <asp:Button ID="btnReject" runat="server" Text="Reject" OnClick="btnReject_Click" />
        </div>
        <asp:HiddenField ID="hfNotificationId" runat="server" />
    </form>
</body>
</html>
