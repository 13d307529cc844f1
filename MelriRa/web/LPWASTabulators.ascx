<%@ Control Language="C#" AutoEventWireup="true" Inherits="MelriRa.LPWASTabulators" %>
<div id="tblTabs" runat="server" class="Tabs">
    <div id="divTabs" runat="server"></div>
    <div class="TabHeader">
        <asp:Label ID="lblUsername" runat="server" CssClass="UserInfo" />
        <asp:HyperLink ID="hlHelp" runat="server" />
        <asp:LinkButton ID="lbLogout" runat="server" CssClass="HeaderLink" CausesValidation="false" OnClick="Logout_Click" />
    </div>
    <div id="divTabBottom" runat="server"></div>
</div>
