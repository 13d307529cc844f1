<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" AutoEventWireup="true" Inherits="AddHostingSubscription" Title="Add hosting subscription" %>
<asp:Content ID="AddHostingContent" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Literal ID="ErrorMessage" runat="server" Visible="false" />
    <asp:Literal ID="InfoMessage" runat="server" Visible="false" />
    <dx:ASPxFormLayout ID="FormLayout" runat="server">
        <dx:LayoutGroup Name="UserData" runat="server">
            <dx:LayoutItem Name="SubscriptionID" runat="server"><dx:ASPxTextBox ID="subscriptionIDTextBox" runat="server" ReadOnly="true" /></dx:LayoutItem>
            <dx:LayoutItem Name="ProductId" runat="server">
                <dx:ASPxComboBox ID="productIdComboBox" runat="server">
                    <Items>
                        <dx:ListEditItem Text="Hosting monthly" Value="112776" Selected="true" />
                        <dx:ListEditItem Text="Hosting quarterly" Value="167179" />
                    </Items>
                </dx:ASPxComboBox>
            </dx:LayoutItem>
            <dx:LayoutItem Name="DiscountId" runat="server">
                <dx:ASPxComboBox ID="discountIdComboBox" runat="server">
                    <Items><dx:ListEditItem Text="None" Value="None" Selected="true" /></Items>
                </dx:ASPxComboBox>
            </dx:LayoutItem>
        </dx:LayoutGroup>
    </dx:ASPxFormLayout>
    <dx:ASPxButton ID="btnGetSubscription" runat="server" OnClick="btnGetSubscription_Click" />
    <dx:ASPxButton ID="btnAddSubscription" runat="server" OnClick="btnAddSubscription_Click" />
    <div id="divgridSubscriptionResult" runat="server">
        <dx:ASPxGridView ID="gridSubscriptionDetails" runat="server" Visible="false">
            <Columns>
                <dx:GridViewDataColumn FieldName="TransactionStatus" />
                <dx:GridViewDataColumn FieldName="AlignmentCustomerGrossPrice" />
                <dx:GridViewDataColumn FieldName="AlignmentCustomerVatPrice" />
                <dx:GridViewDataColumn FieldName="AlignmentCustomerNetPrice" />
                <dx:GridViewDataColumn FieldName="NextBillingCustomerGrossPrice" />
                <dx:GridViewDataColumn FieldName="NextBillingCustomerVatPrice" />
                <dx:GridViewDataColumn FieldName="NextBillingCustomerNetPrice" />
                <dx:GridViewDataColumn FieldName="PriceCurrencyId" />
            </Columns>
        </dx:ASPxGridView>
    </div>
</asp:Content>
