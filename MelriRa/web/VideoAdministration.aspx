<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" AutoEventWireup="true" Inherits="VideoAdministration" Title="Video administration" %>
<asp:Content ID="VideoContent" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Image ID="imgHeader" runat="server" />
    <h1><asp:Label ID="lblHeader" runat="server" /></h1>
    <p><asp:Label ID="lblInformation" runat="server" /></p>
    <asp:Label ID="lblError" runat="server" Visible="false" />
    <asp:Label ID="lblInfo" runat="server" />
    <p><dx:ASPxLabel ID="lblObjCount" runat="server" /></p>
    <p><dx:ASPxLabel ID="lblObjSize" runat="server" /></p>
    <p><dx:ASPxLabel ID="lblSongsSize" runat="server" /></p>
    <dx:ASPxFileManager ID="ASPxFileManager1" runat="server">
        <Settings RootFolder="~/videos" AllowedFileExtensions=".mp4,.mov,.avi,.wmv,.webm" />
    </dx:ASPxFileManager>
</asp:Content>
