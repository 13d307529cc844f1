<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" AutoEventWireup="true" Inherits="UpdateSubscription" Title="Change subscription" %>
<asp:Content ID="UpdateContent" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Literal ID="ErrorMessage" runat="server" Visible="false" />
    <asp:Literal ID="InfoMessage" runat="server" Visible="false" />
    <table>
        <tr><td>Subscription ID:</td><td><dx:ASPxTextBox ID="subscriptionIDTextBox" runat="server" ReadOnly="true" /></td></tr>
        <tr><td>Current product:</td><td>
            <dx:ASPxComboBox ID="currentproductIdComboBox" runat="server" Enabled="false">
                <Items>
                    <dx:ListEditItem Text="Hosting monthly" Value="112776" />
                    <dx:ListEditItem Text="Hosting quarterly" Value="167179" />
                </Items>
            </dx:ASPxComboBox></td></tr>
        <tr><td>New product:</td><td>
            <dx:ASPxComboBox ID="productIdComboBox" runat="server">
                <Items>
                    <dx:ListEditItem Text="Hosting monthly" Value="112776" Selected="true" />
                    <dx:ListEditItem Text="Hosting quarterly" Value="167179" />
                </Items>
            </dx:ASPxComboBox></td></tr>
        <tr><td>Discount:</td><td>
            <dx:ASPxComboBox ID="discountIdComboBox" runat="server">
                <Items><dx:ListEditItem Text="None" Value="None" Selected="true" /></Items>
            </dx:ASPxComboBox></td></tr>
    </table>
    <dx:ASPxButton ID="btnChange" runat="server" Text="Change" OnClick="btnChangeSubscription_Click" />
    <dx:ASPxButton ID="btnGetSubscription" runat="server" Text="Get subscription details" OnClick="btnGetSubscription_Click" />
    <dx:ASPxGridView ID="gridSubscriptionDetails" runat="server" Visible="false">
        <Columns>
            <dx:GridViewDataColumn FieldName="TransactionStatus" />
            <dx:GridViewDataColumn FieldName="AlignmentCustomerGrossPrice" />
            <dx:GridViewDataColumn FieldName="NextBillingCustomerGrossPrice" />
            <dx:GridViewDataColumn FieldName="PriceCurrencyId" />
        </Columns>
    </dx:ASPxGridView>
</asp:Content>
