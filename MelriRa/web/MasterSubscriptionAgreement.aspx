<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" AutoEventWireup="true" Inherits="MasterSubscriptionAgreement" Title="Master subscription agreement" %>
<%@ Register TagPrefix="dxre" Namespace="DevExpress.Web.ASPxRichEdit" Assembly="DevExpress.Web" %>
<asp:Content ID="MasterSubscriptionAgreementContent" ContentPlaceHolderID="MainContent" runat="server">
    <h1><asp:Image ID="imgHeader" runat="server" Visible="false" /><asp:Label ID="lblHeader" runat="server" /></h1>
    <div id="dvAccptnc" runat="server">
        <asp:Label ID="lblAccpetanceMsg" runat="server" /> <asp:HyperLink ID="hlMasterAgreement" runat="server" Target="_blank" />
        <button id="btnNextTop" runat="server" type="button" onclick="ASMasterAction('next')"><asp:Label ID="lblNextTop" runat="server" /></button>
    </div>
    <div><asp:Label ID="lblError" runat="server" CssClass="Error" /><asp:Label ID="lblInfo" runat="server" CssClass="Info" /></div>
    <div><asp:Label ID="lblInformation" runat="server" /></div>
    <dxre:ASPxRichEdit ID="ASPxRichEdit1" runat="server" />
    <div><asp:CheckBox ID="chkAuthorizeUser" runat="server" /></div>
    <div><asp:CheckBox ID="chkAgree" runat="server" /></div>
    <div><asp:Label ID="lblDaysLeft" runat="server" /></div>
    <div>
        <button id="btnSave" runat="server" type="button" onclick="ASMasterAction('save')"><asp:Label ID="lblSave" runat="server" /></button>
        <button id="btnCancel" runat="server" type="button" onclick="ASMasterAction('cancel')"><asp:Label ID="lblCancel" runat="server" /></button>
        <button id="btnNext" runat="server" type="button" onclick="ASMasterAction('next')"><asp:Label ID="lblNext" runat="server" /></button>
    </div>
</asp:Content>
