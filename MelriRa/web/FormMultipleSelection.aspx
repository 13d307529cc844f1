<%@ Page Language="C#" AutoEventWireup="true" Inherits="FormMultipleSelection" %>
<%@ Register TagPrefix="lp" TagName="MultipleSelection" Src="~/MultipleSelection.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Selection</title>
</head>
<body>
    <form id="frmMultipleSelection" runat="server">
        <lp:MultipleSelection ID="multiSel" runat="server" />
        <div><asp:Button ID="btnSelect" runat="server" Text="OK" OnClick="btnSelect_Click" /></div>
        <asp:TextBox ID="tbToDo" runat="server" Style="display: none;" />
    </form>
    <script type="text/javascript">
        if (document.getElementById('tbToDo').value == 'close') {
            if (window.opener && window.opener.multipleSelectionDone) window.opener.multipleSelectionDone();
            window.close();
        }
    </script>
</body>
</html>
