<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" Title="Start" %>
<asp:Content ID="StartContent" ContentPlaceHolderID="MainContent" runat="server">
    <div id="start"></div>
</asp:Content>
