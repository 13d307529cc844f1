<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" AutoEventWireup="true" Inherits="ActivationServer.NoticePage" Title="Notice" %>
<asp:Content ID="NoticeContent" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Image ID="imgHeader" runat="server" />
    <h2><asp:Label ID="lblHeader" runat="server" /></h2>
    <p><asp:Label ID="lblInformation" runat="server" /></p>
    <asp:Label ID="lblError" runat="server" CssClass="error" />
    <asp:Label ID="lblInfo" runat="server" />
    <div><asp:Label ID="lblNotice" runat="server" /><br /><asp:TextBox ID="tbNotice" runat="server" TextMode="MultiLine" Rows="8" Columns="60" /></div>
    <div><asp:Label ID="lblCreated" runat="server" /> <asp:Label ID="lblCreatedTxt" runat="server" /></div>
    <div><asp:Label ID="lblCreatedBy" runat="server" /> <asp:Label ID="lblCreatedByTxt" runat="server" /></div>
    <div><asp:Label ID="lblModified" runat="server" /> <asp:Label ID="lblModifiedTxt" runat="server" /></div>
    <div><asp:Label ID="lblModifiedBy" runat="server" /> <asp:Label ID="lblModifiedByTxt" runat="server" /></div>
    <div>
        <a href="javascript:ASMasterAction('save')"><asp:Label ID="lblSave" runat="server" /></a>
        <button id="btnDelete" runat="server" type="button" onclick="if (confirm(document.getElementById('<%= hfDeleteQuestion.ClientID %>').value)) ASMasterAction('delete');"><asp:Label ID="lblDelete" runat="server" /></button>
        <a href="javascript:ASMasterAction('cancel')"><asp:Label ID="lblCancel" runat="server" /></a>
    </div>
    <asp:HiddenField ID="hfNoticeId" runat="server" />
    <asp:HiddenField ID="hfActivationId" runat="server" />
    <asp:HiddenField ID="hfURLReferer" runat="server" />
    <asp:HiddenField ID="hfDeleteQuestion" runat="server" />
</asp:Content>
