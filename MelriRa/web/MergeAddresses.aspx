<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" AutoEventWireup="true" Inherits="MergeAddresses" Title="Merge addresses" %>
<asp:Content ID="MergeAddressesContent" ContentPlaceHolderID="MainContent" runat="server">
    <button id="btnManageAddress" runat="server" type="button"><asp:HyperLink ID="hlManageAddress" runat="server" /></button>
    <div><asp:Label ID="lblError" runat="server" /></div>
    <h2><asp:Label ID="lblGridHeader" runat="server" /></h2>
    <dx:ASPxVerticalGrid ID="grid" runat="server" ClientInstanceName="grid" DataSourceID="SqlDataSourceForManageCustomers" KeyFieldName="idCustomerInfo"
        OnBeforePerformDataSelect="grid_BeforePerformDataSelect" OnCustomCallback="grid_CustomCallback">
        <Rows>
            <dx:VerticalGridDataRow FieldName="CompanyName" /><dx:VerticalGridDataRow FieldName="Salutation" /><dx:VerticalGridDataRow FieldName="AcademicTitle" />
            <dx:VerticalGridDataRow FieldName="FirstName" /><dx:VerticalGridDataRow FieldName="LastName" /><dx:VerticalGridDataRow FieldName="JobTitle" />
            <dx:VerticalGridDataRow FieldName="StreetAddress1" /><dx:VerticalGridDataRow FieldName="StreetAddress2" /><dx:VerticalGridDataRow FieldName="ZIP" />
            <dx:VerticalGridDataRow FieldName="City" /><dx:VerticalGridDataRow FieldName="State" /><dx:VerticalGridDataRow FieldName="Country" />
            <dx:VerticalGridDataRow FieldName="Phone1" /><dx:VerticalGridDataRow FieldName="Phone2" /><dx:VerticalGridDataRow FieldName="eMail" />
            <dx:VerticalGridDataRow FieldName="Language" /><dx:VerticalGridDataRow FieldName="WebAddress" /><dx:VerticalGridDataRow FieldName="Newsletter1" />
            <dx:VerticalGridDataRow FieldName="Newsletter2" /><dx:VerticalGridDataRow FieldName="Newsletter3" /><dx:VerticalGridDataRow FieldName="Newsletter4" />
            <dx:VerticalGridDataRow FieldName="Customer1" /><dx:VerticalGridDataRow FieldName="Customer2" /><dx:VerticalGridDataRow FieldName="Projectname" />
            <dx:VerticalGridDataRow FieldName="EntryKey" /><dx:VerticalGridDataRow FieldName="CustomerNumber" /><dx:VerticalGridDataRow FieldName="Created" />
            <dx:VerticalGridDataRow FieldName="CreatedBy" /><dx:VerticalGridDataRow FieldName="Modified" /><dx:VerticalGridDataRow FieldName="ModifiedBy" />
            <dx:VerticalGridDataRow FieldName="SelectAll" />
        </Rows>
        <ClientSideEvents EndCallback="function(s, e) { if (s.cpMessage) alert(s.cpMessage); }" />
    </dx:ASPxVerticalGrid>
    <asp:SqlDataSource ID="SqlDataSourceForManageCustomers" runat="server" EnableViewState="false" />
    <dx:ASPxButton ID="mergeButton" runat="server" Text="Merge" OnClientClick="MergeAddresses('merge'); return false;" />
    <dx:ASPxButton ID="resetButton" runat="server" Text="Reset" OnClientClick="MergeAddresses('reset'); return false;" />
    <asp:HiddenField ID="hfMode" runat="server" />
    <script type="text/javascript">
        // the radios of the grid cells are window['radioButton_<field>_<record>'], the select-all radios window['selectall_<record>']
        function RadioButtonChecked(s, fieldName, index, count) {
            for (var i = 0; i < count; i++) {
                var rb = window['radioButton_' + fieldName + '_' + i];
                if (i != index && rb) rb.SetChecked(false);
            }
        }
        function SelectAllChecked(s, index, count) {
            for (var name in window) {
                var m = /^radioButton_(.+)_(\d+)$/.exec(name);
                if (m && parseInt(m[2]) == index) { window[name].SetChecked(true); RadioButtonChecked(window[name], m[1], index, count); }
            }
            for (var i = 0; i < count; i++) {
                if (i != index && window['selectall_' + i]) window['selectall_' + i].SetChecked(false);
            }
        }
        // merge: the record index chosen per field; reset: the grid drawn again
        function MergeAddresses(command) {
            var args = {};
            for (var name in window) {
                var m = /^radioButton_(.+)_(\d+)$/.exec(name);
                if (m && window[name].GetChecked()) args[m[1]] = parseInt(m[2]);
            }
            grid.PerformCallback(JSON.stringify({ Command: command, Args: args }));
        }
    </script>
</asp:Content>
