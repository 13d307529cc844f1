<%@ Page Language="C#" AutoEventWireup="true" Inherits="Lookup" %>
<%@ Register TagPrefix="lp" TagName="DropDownMultiBox" Src="~/DropDownMultiBox.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Lookup</title></head>
<body>
    <form id="frmLookup" runat="server">
        <table>
            <tr id="trSearch" runat="server"><td><asp:Label ID="lblSearchInformation" runat="server" /></td>
                <td><asp:TextBox ID="tbSearchvalue" runat="server" /> <asp:ImageButton ID="imgbtnSearch" runat="server" ImageUrl="pagecontent/img/pseudo.png" AlternateText="Search" OnClick="imgbtnSearch_Click" /></td></tr>
            <tr id="trProject" runat="server"><td><asp:Label ID="lblProject" runat="server" /></td><td><asp:DropDownList ID="ddlProject" runat="server" /></td></tr>
            <tr id="trModuleId" runat="server"><td><asp:Label ID="lblModuleId" runat="server" /></td><td><asp:DropDownList ID="ddlModuleId" runat="server" /></td></tr>
            <tr id="trKeys" runat="server"><td colspan="2"><asp:RadioButtonList ID="rblKeys" runat="server"><asp:ListItem Value="all" /><asp:ListItem Value="unused" /></asp:RadioButtonList></td></tr>
            <tr><td colspan="2"><asp:Label ID="lblError" runat="server" /></td></tr>
            <tr id="trAdd" runat="server"><td colspan="2"><asp:Image ID="imgAdd" runat="server" /> <asp:Label ID="lblNewCustomer" runat="server" /></td></tr>
            <tr id="trGrid" runat="server"><td colspan="2">
                <dx:ASPxGridView ID="gvdevexLookup" runat="server" OnBeforePerformDataSelect="gvdevexLookup_BeforePerformDataSelect">
                    <Columns>
                        <dx:GridViewDataColumn><DataItemTemplate><a id="lnkCompany" runat="server" oninit="OnCompanyNameLinkInit"></a></DataItemTemplate></dx:GridViewDataColumn>
                        <dx:GridViewDataColumn FieldName="FirstName" /><dx:GridViewDataColumn FieldName="LastName" />
                        <dx:GridViewDataColumn FieldName="City" /><dx:GridViewDataColumn FieldName="eMail" />
                    </Columns>
                </dx:ASPxGridView>
                <dx:ASPxGridView ID="gvKeyLookUp" runat="server" OnBeforePerformDataSelect="gvKeyLookUp_BeforePerformDataSelect" OnCustomColumnDisplayText="gvKeyLookUp_CustomColumnDisplayText">
                    <Columns>
                        <dx:GridViewDataColumn><DataItemTemplate><a id="lnkKey" runat="server" oninit="OnEntryKeyLinkInit"></a></DataItemTemplate></dx:GridViewDataColumn>
                        <dx:GridViewDataColumn FieldName="EntryKey" /><dx:GridViewDataColumn FieldName="Projectname" /><dx:GridViewDataColumn FieldName="ModuleID" />
                    </Columns>
                </dx:ASPxGridView>
                <dx:ASPxGridView ID="gvLicenseLookUp" runat="server" OnBeforePerformDataSelect="gvLicenseLookUp_BeforePerformDataSelect" OnCustomColumnDisplayText="gvLicenseLookUp_CustomColumnDisplayText">
                    <Columns>
                        <dx:GridViewDataColumn><DataItemTemplate><a id="lnkLicense" runat="server" oninit="OnLicenseNameLinkInit"></a></DataItemTemplate></dx:GridViewDataColumn>
                        <dx:GridViewDataColumn FieldName="Code" /><dx:GridViewDataColumn FieldName="EntryKey" />
                    </Columns>
                </dx:ASPxGridView>
                <asp:SqlDataSource ID="SqlDataSourceForLookUp" runat="server" EnableViewState="false" ConnectionString="<%$ ConnectionStrings:AS3 %>" ProviderName="MySql.Data.MySqlClient" SelectCommand="SELECT NULL AS Nothing FROM DUAL WHERE 1 = 0" />
                <asp:SqlDataSource ID="SqlDataSourceForKeyLookUp" runat="server" EnableViewState="false" ConnectionString="<%$ ConnectionStrings:AS3 %>" ProviderName="MySql.Data.MySqlClient" SelectCommand="SELECT NULL AS Nothing FROM DUAL WHERE 1 = 0" />
                <asp:SqlDataSource ID="SqlDataSourceForLicenseLookUp" runat="server" EnableViewState="false" ConnectionString="<%$ ConnectionStrings:AS3 %>" ProviderName="MySql.Data.MySqlClient" SelectCommand="SELECT NULL AS Nothing FROM DUAL WHERE 1 = 0" />
            </td></tr>
            <tr id="trNew" runat="server"><td colspan="2"><lp:DropDownMultiBox ID="ddmbNewFields" runat="server" /></td></tr>
            <tr id="trNewOkCancel" runat="server"><td colspan="2"><asp:LinkButton ID="lbSave" runat="server" OnClick="lbSave_Click" /> <asp:LinkButton ID="lbCancel" runat="server" OnClientClick="window.close(); return false;" /></td></tr>
        </table>
        <asp:TextBox ID="txtStatus" runat="server" style="display:none" />
        <asp:HiddenField ID="hfType" runat="server" />
        <script type="text/javascript">
            if (document.getElementById('<%= txtStatus.ClientID %>').value === 'done') window.close();
        </script>
    </form>
</body>
</html>
