<%@ Page Language="C#" AutoEventWireup="true" Inherits="MelriRa.WebFormLogin" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Login</title>
    <script type="text/javascript">
        function showForgetPassword(show) {
            document.getElementById('trUsername').style.display = show ? 'none' : '';
            document.getElementById('trPass').style.display = show ? 'none' : '';
            document.getElementById('trEmail').style.display = show ? '' : 'none';
            document.getElementById('trInfo').style.display = show ? '' : 'none';
            document.getElementById(clientIds['lbRequestPassword']).style.display = show ? '' : 'none';
            document.getElementById(clientIds['Login']).style.display = show ? 'none' : '';
            document.getElementById('imgCancel').style.display = show ? '' : 'none';
            document.getElementById(clientIds['lblCancel']).style.display = show ? '' : 'none';
            document.getElementById('imgForgetPassword').style.display = show ? 'none' : '';
            document.getElementById(clientIds['lblForgetPassword']).style.display = show ? 'none' : '';
        }
    </script>
</head>
<body>
    <form id="Form1" runat="server">
        <div id="divWrapper" runat="server">
                            <div id="TRHeader" runat="server"><span><asp:Label ID="lblHeader" runat="server" /></span></div>
                <div><span>
                    <asp:Label ID="lblInfo" runat="server" CssClass="Info" />
                    <asp:Label ID="lblError" runat="server" CssClass="Error" />
                    <asp:TextBox ID="tbInfo" runat="server" Style="display: none;" />
                    <asp:HiddenField ID="hfOriginURL" runat="server" />
                </span></div>
                <div id="trUsername" runat="server">
                    <span><asp:Label ID="lblUsername" runat="server" /></span>
                    <span><asp:TextBox ID="tbUsername" runat="server" />
                        <asp:RequiredFieldValidator ID="rfvUsername" runat="server" ControlToValidate="tbUsername" ValidationGroup="login"
                            ErrorMessage="Please enter your user name!" Display="Dynamic" /></span>
                </div>
                <div id="trPass" runat="server">
                    <span><asp:Label ID="lblPassword" runat="server" /></span>
                    <span><asp:TextBox ID="tbPassword" runat="server" TextMode="Password" /></span>
                </div>
                <div id="trInfo" runat="server" style="display: none;">
                    <span><asp:Label ID="lblInformation" runat="server" /></span>
                </div>
                <div id="trEmail" runat="server" style="display: none;">
                    <span><asp:Label ID="lblEmail" runat="server" /></span>
                    <span><asp:TextBox ID="tbEmail" runat="server" />
                        <asp:RequiredFieldValidator ID="rfvEmail" runat="server" ControlToValidate="tbEmail" ValidationGroup="mail"
                            ErrorMessage="Please enter your e-mail address!" Display="Dynamic" />
                        <asp:RegularExpressionValidator ID="revEmail" runat="server" ControlToValidate="tbEmail" ValidationGroup="mail"
                            ValidationExpression="[^@\s]+@[^@\s]+\.[^@\s]+" Display="Dynamic" /></span>
                </div>
                <div id="trButtons" runat="server">
                    <span>
                        <asp:Button ID="Login" runat="server" OnClick="Login_Click" ValidationGroup="login" />
                        <asp:LinkButton ID="lbRequestPassword" runat="server" OnClick="lbRequestPassword_Click" ValidationGroup="mail" Style="display: none;" />
                    </span>
                </div>
                <div id="trButtons2" runat="server">
                    <span>
                        <img id="imgForgetPassword" runat="server" src="pagecontent/img/pseudo.png" alt="" onclick="showForgetPassword(true)" />
                        <asp:Label ID="lblForgetPassword" runat="server" onclick="showForgetPassword(true)" />
                        <img id="imgCancel" runat="server" src="pagecontent/img/pseudo.png" alt="" style="display: none;" onclick="showForgetPassword(false)" />
                        <asp:Label ID="lblCancel" runat="server" Style="display: none;" onclick="showForgetPassword(false)" />
                    </span>
                </div>
                <div><span><asp:Label ID="lblVersion" runat="server" CssClass="Version" /></span></div>
        </div>
    </form>
</body>
</html>
