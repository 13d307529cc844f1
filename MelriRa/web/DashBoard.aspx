<%@ Page Language="C#" AutoEventWireup="true" Inherits="ActivationServer.DashBoard" %>
<%@ Register TagPrefix="dx" Namespace="DevExpress.DashboardWeb" Assembly="DevExpress.Web" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Dashboard</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:HiddenField ID="hfTotalHostingUsageTransactions" runat="server" />
        <dx:ASPxDashboard ID="ASPxDashboard4" runat="server" />
    </form>
</body>
</html>
