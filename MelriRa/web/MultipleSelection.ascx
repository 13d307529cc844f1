<%@ Control Language="C#" AutoEventWireup="true" Inherits="MelriRa.MultipleSelection" %>
<asp:Panel ID="pnlSelection" runat="server" />
<script type="text/javascript">
    function multipleSelectionSetAll(check) {
        var boxes = document.querySelectorAll('.MultipleSelectionItem input');
        for (var i = 0; i < boxes.length; i++) boxes[i].checked = check;
    }
</script>
