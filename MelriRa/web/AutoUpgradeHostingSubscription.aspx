<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" AutoEventWireup="true" Inherits="AutoUpgradeHostingSubscription" Title="Upgrade hosting subscription" %>
<asp:Content ID="UpgradeContent" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Literal ID="ErrorMessage" runat="server" Visible="false" />
    <asp:Literal ID="InfoMessage" runat="server" Visible="false" />
    <dx:ASPxFormLayout ID="FormLayout" runat="server">
        <dx:LayoutGroup Name="UserData" runat="server">
            <dx:LayoutItem Name="SubscriptionID" runat="server"><dx:ASPxTextBox ID="subscriptionIDTextBox" runat="server" ReadOnly="true" /></dx:LayoutItem>
            <dx:LayoutItem Name="CurrentProduct" runat="server"><dx:ASPxTextBox ID="monthlySubTextBox" runat="server" ReadOnly="true" /></dx:LayoutItem>
            <dx:LayoutItem Name="UpgradedProduct" runat="server"><dx:ASPxTextBox ID="quaterlySubTextBox" runat="server" ReadOnly="true" /></dx:LayoutItem>
            <dx:LayoutItem Name="ProductId" runat="server">
                <dx:ASPxComboBox ID="productIdComboBox" runat="server">
                    <Items>
                        <dx:ListEditItem Text="Activation server" Value="301" Selected="true" />
                        <dx:ListEditItem Text="Activation server with customer portal" Value="302" />
                    </Items>
                </dx:ASPxComboBox>
            </dx:LayoutItem>
            <dx:LayoutItem Name="DiscountId" runat="server">
                <dx:ASPxComboBox ID="discountIdComboBox" runat="server">
                    <Items><dx:ListEditItem Text="None" Value="None" Selected="true" /></Items>
                </dx:ASPxComboBox>
            </dx:LayoutItem>
            <dx:LayoutItem Name="ConfirmOrder" runat="server">
                <dx:ASPxCheckBox ID="chkConfirmOrder" runat="server" AutoPostBack="true" OnCheckedChanged="chkConfirmOrder_CheckedChanged" />
            </dx:LayoutItem>
        </dx:LayoutGroup>
    </dx:ASPxFormLayout>
    <dx:ASPxButton ID="btnGetSubscription" runat="server" OnClick="btnGetSubscription_Click" />
    <dx:ASPxButton ID="btnAddSubscription" runat="server" OnClick="btnAddSubscription_Click" />
    <div id="divgridSubscriptionResult" runat="server">
        <dx:ASPxGridView ID="gridSubscriptionDetails" runat="server" Visible="false">
            <Columns>
                <dx:GridViewDataColumn Name="ProductName">
                    <DataItemTemplate><dx:ASPxLabel ID="lblProdName" runat="server" OnInit="SetProdName_Init" /></DataItemTemplate>
                </dx:GridViewDataColumn>
                <dx:GridViewDataColumn FieldName="TransactionStatus" />
                <dx:GridViewDataColumn FieldName="NextBillingCustomerGrossPrice" />
                <dx:GridViewDataColumn FieldName="NextBillingCustomerVatPrice" />
                <dx:GridViewDataColumn FieldName="NextBillingCustomerNetPrice" />
                <dx:GridViewDataColumn FieldName="PriceCurrencyId" />
            </Columns>
        </dx:ASPxGridView>
        <dx:ASPxGridView ID="gridCPSubscriptionDetails" runat="server" Visible="false">
            <Columns>
                <dx:GridViewDataColumn Name="ProductName">
                    <DataItemTemplate><dx:ASPxLabel ID="lblProdName" runat="server" OnInit="SetCPProdName_Init" /></DataItemTemplate>
                </dx:GridViewDataColumn>
                <dx:GridViewDataColumn FieldName="TransactionStatus" />
                <dx:GridViewDataColumn FieldName="NextBillingCustomerGrossPrice" />
                <dx:GridViewDataColumn FieldName="NextBillingCustomerVatPrice" />
                <dx:GridViewDataColumn FieldName="NextBillingCustomerNetPrice" />
                <dx:GridViewDataColumn FieldName="PriceCurrencyId" />
            </Columns>
        </dx:ASPxGridView>
    </div>
</asp:Content>
