<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" AutoEventWireup="true" Inherits="UpdateCPSubscription" Title="Change portal subscription" %>
<asp:Content ID="UpdateCPContent" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Literal ID="ErrorMessage" runat="server" Visible="false" />
    <asp:Literal ID="InfoMessage" runat="server" Visible="false" />
    <dx:ASPxFormLayout ID="FormLayout" runat="server" />
    <table>
        <tr><td>Subscription ID:</td><td><dx:ASPxTextBox ID="subscriptionIDTextBox" runat="server" ReadOnly="true" /></td></tr>
        <tr><td>Current product:</td><td>
            <dx:ASPxComboBox ID="currentproductIdComboBox" runat="server" Enabled="false">
                <Items>
                    <dx:ListEditItem Text="Activation server" Value="301" />
                    <dx:ListEditItem Text="Activation server with customer portal" Value="302" />
                </Items>
            </dx:ASPxComboBox></td></tr>
        <tr><td>New product:</td><td>
            <dx:ASPxComboBox ID="productIdComboBox" runat="server">
                <Items>
                    <dx:ListEditItem Text="Activation server" Value="301" Selected="true" />
                    <dx:ListEditItem Text="Activation server with customer portal" Value="302" />
                </Items>
            </dx:ASPxComboBox></td></tr>
        <tr><td>Discount:</td><td>
            <dx:ASPxComboBox ID="discountIdComboBox" runat="server">
                <Items><dx:ListEditItem Text="None" Value="None" Selected="true" /></Items>
            </dx:ASPxComboBox></td></tr>
    </table>
    <dx:ASPxButton ID="btnGetSubscription" runat="server" Text="Get subscription details" OnClick="btnGetSubscription_Click" />
    <div id="divgridSubscriptionResult" runat="server"></div>
    <dx:ASPxButton ID="btnChange" runat="server" Text="Change" OnClick="btnChangeSubscription_Click" />
    <dx:ASPxGridView ID="gridSubscriptionDetails" runat="server" Visible="false">
        <Columns>
            <dx:GridViewDataColumn FieldName="TransactionStatus" />
            <dx:GridViewDataColumn FieldName="AlignmentCustomerGrossPrice" />
            <dx:GridViewDataColumn FieldName="NextBillingCustomerGrossPrice" />
            <dx:GridViewDataColumn FieldName="PriceCurrencyId" />
        </Columns>
    </dx:ASPxGridView>
</asp:Content>
