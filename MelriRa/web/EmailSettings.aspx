<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" AutoEventWireup="true" Inherits="EmailSettings" Title="E-mail settings" %>
<asp:Content ID="EmailContent" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Image ID="imgHeader" runat="server" />
    <h1><asp:Label ID="lblHeader" runat="server" /></h1>
    <h2><asp:Label ID="lblSubHeader" runat="server" /></h2>
    <p><asp:Label ID="lblInformation" runat="server" /></p>
    <asp:Label ID="lblError" runat="server" Visible="false" />
    <div>
        <a href="javascript:ASMasterAction('save')"><asp:Label ID="lblSave" runat="server" /></a>
        <a href="javascript:ASMasterAction('cancel')"><asp:Label ID="lblCancel" runat="server" /></a>
    </div>
    <asp:HiddenField ID="hfTmp" runat="server" />
    <table>
        <tr><td><asp:Label ID="lblServer" runat="server" /></td><td><asp:TextBox ID="tbServer" runat="server" /></td></tr>
        <tr><td><asp:Label ID="lblPort" runat="server" /></td><td><asp:TextBox ID="tbPort" runat="server" /></td></tr>
        <tr><td><asp:Label ID="lblAccount" runat="server" /></td><td><asp:TextBox ID="tbAccount" runat="server" /></td></tr>
        <tr><td><asp:Label ID="lblPassword" runat="server" /></td><td><asp:TextBox ID="tbPassword" runat="server" TextMode="Password" /></td></tr>
        <tr><td><asp:Label ID="lblRepetition" runat="server" /></td><td><asp:TextBox ID="tbRepetition" runat="server" TextMode="Password" /></td></tr>
        <tr><td><asp:Label ID="lblSender" runat="server" /></td><td><asp:TextBox ID="tbSender" runat="server" /></td></tr>
    </table>
    <script type="text/javascript">
        // Password boxes render empty: both get the stored password from hfTmp, so a save without retyping keeps it.
        document.getElementById('<%= tbPassword.ClientID %>').value = document.getElementById('<%= tbRepetition.ClientID %>').value =
            document.getElementById('<%= hfTmp.ClientID %>').value;
    </script>
</asp:Content>
