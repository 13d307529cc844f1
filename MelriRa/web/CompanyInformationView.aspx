<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" AutoEventWireup="true" Inherits="CompanyInformationView" Title="Company information" %>
<asp:Content ID="CompanyContent" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Image ID="imgHeader" runat="server" />
    <h1><asp:Label ID="lblHeader" runat="server" /></h1>
    <h2><asp:Label ID="lblSubHeader" runat="server" /></h2>
    <p><asp:Label ID="lblInformation" runat="server" /></p>
    <asp:Label ID="lblError" runat="server" />
    <asp:Label ID="lblInfo" runat="server" Visible="false" />
    <asp:Label ID="lblBasicHosting" runat="server" Visible="false" />
    <div>
        <a href="javascript:ASMasterAction('save')"><asp:Label ID="lblSave" runat="server" /></a>
        <a href="javascript:ASMasterAction('cancel')"><asp:Label ID="lblCancel" runat="server" /></a>
    </div>
    <table>
        <tr><td><asp:Label ID="lblCompanyName" runat="server" /></td><td><asp:TextBox ID="tbCompanyName" runat="server" /></td></tr>
        <tr><td><asp:Label ID="lblLogo" runat="server" /></td><td>
            <div id="divUplLogo" runat="server"><input type="file" id="uploadLogo" runat="server" /></div>
            <div id="divImgLogo" runat="server"><asp:Image ID="imgCompanyLogo" runat="server" />
                <asp:ImageButton ID="imgbtnDelete" runat="server" OnClick="imgbtnDelete_Click" AlternateText="Delete" /></div>
        </td></tr>
        <tr><td><asp:Label ID="lblTimezone" runat="server" /></td><td><asp:DropDownList ID="ddlTimezone" runat="server" /></td></tr>
        <tr><td><asp:Label ID="lblPwdExpiryPeriod" runat="server" /></td><td><asp:DropDownList ID="ddlPwdExpiryPeriod" runat="server" /></td></tr>
        <tr><td><asp:Label ID="lblIsTwoFactAuthEnabled" runat="server" /></td><td><asp:CheckBox ID="chkIsTwoFactAuthEnabled" runat="server" /></td></tr>
        <tr><td><asp:Label ID="lblOPHostingID" runat="server" /></td><td><asp:TextBox ID="txtOPHostingID" runat="server" /></td></tr>
    </table>
    <div id="divHosting" runat="server">
        <asp:Label ID="lblHostingPackage" runat="server" /> <asp:Label ID="lblHostingPackageTxt" runat="server" />
        <asp:HyperLink ID="hlHostingInfo" runat="server"><asp:Image ID="imgHostingInfo" runat="server" /></asp:HyperLink>
        <asp:Label ID="lblHostingInfo" runat="server" /><br />
        <asp:Label ID="lblHostingID" runat="server" /> <asp:Label ID="lblHostingIDTxt" runat="server" /><br />
        <asp:Label ID="lblHostingValidFrom" runat="server" /> <asp:Label ID="lblHostingValidFromTxt" runat="server" /><br />
        <asp:Label ID="lblHostingValidTo" runat="server" /> <asp:Label ID="lblHostingValidToTxt" runat="server" />
    </div>
    <h2><asp:Label ID="lblCustomerPortalInformation" runat="server" /></h2>
    <asp:Label ID="lblCPError" runat="server" />
    <div id="divCPInfo" runat="server">
        <asp:Label ID="lblCPPackage" runat="server" /> <asp:Label ID="cpPackageTxt" runat="server" /><br />
        <asp:Label ID="lblCPNoOfUsers" runat="server" /> <asp:Label ID="cpNoOfUsersTxt" runat="server" /><br />
        <asp:Label ID="lblCPNoOfRegUsers" runat="server" /> <asp:Label ID="cpNoOfRegUsers" runat="server" />
    </div>
    <h2><asp:Label ID="lblSubHeaderWin" runat="server" /></h2>
    <asp:Label ID="lblActivationStateWin" runat="server" /> <asp:Label ID="lblActivationStateTxtWin" runat="server" /><br />
    <asp:Label ID="lblKeyAppliedWin" runat="server" Visible="false" /> <asp:Label ID="lblKeyAppliedTxtWin" runat="server" Visible="false" /><br />
    <asp:Label ID="lblActivationStateMac" runat="server" /> <asp:Label ID="lblActivationStateTxtMac" runat="server" /><br />
    <asp:Label ID="lblKeyAppliedMac" runat="server" Visible="false" /> <asp:Label ID="lblKeyAppliedTxtMac" runat="server" Visible="false" />
    <div id="divApplyKey" runat="server">
        <h2><asp:Label ID="lblSubHeaderApplyKey" runat="server" /></h2>
        <asp:Label ID="lblApplyKey" runat="server" /> <asp:TextBox ID="tbApplyKey" runat="server" />
        <asp:ImageButton ID="imgbtnApplyKey" runat="server" OnClick="imgbtnApplyKey_Click" AlternateText="Apply" />
        <asp:Label ID="lblApplyKeyResult" runat="server" />
    </div>
</asp:Content>
