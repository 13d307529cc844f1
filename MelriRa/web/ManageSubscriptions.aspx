<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" AutoEventWireup="true" Inherits="ManageSubscriptions" Title="Subscriptions" %>
<asp:Content ID="SubscriptionsContent" ContentPlaceHolderID="MainContent" runat="server">
    <dx:ASPxLabel ID="ErrorMessage" runat="server" Visible="false" />
    <dx:ASPxLabel ID="InfoMessage" runat="server" Visible="false" />
    <dx:ASPxFormLayout ID="FormLayout" runat="server">
        <dx:LayoutGroup Name="UserData" runat="server">
            <dx:LayoutItem Name="OrderNumber" runat="server">
                <dx:ASPxComboBox ID="searchTypeComboBox" runat="server">
                    <Items>
                        <dx:ListEditItem Text="Order number" Value="P" Selected="true" />
                        <dx:ListEditItem Text="E-mail address" Value="E" />
                    </Items>
                </dx:ASPxComboBox>
            </dx:LayoutItem>
            <dx:LayoutItem Name="SubscriptionID" runat="server">
                <dx:ASPxTextBox ID="subscriptionIDTextBox" runat="server" />
            </dx:LayoutItem>
        </dx:LayoutGroup>
    </dx:ASPxFormLayout>
    <dx:ASPxButton ID="btnGetSubscription" runat="server" OnClick="btnGetSubscription_Click" />
    <dx:ASPxButton ID="btnAddSubscription" runat="server" OnClick="btnAddSubscription_Click" />
    <dx:ASPxButton ID="btnAddHosting" runat="server" OnClick="btnAddHosting_Click" />
    <dx:ASPxGridView ID="gridSubscription" runat="server" KeyFieldName="Id" Visible="false" OnCustomColumnDisplayText="gridSubscription_CustomColumnDisplayText">
        <Columns>
            <dx:GridViewDataColumn FieldName="Id" />
            <dx:GridViewDataColumn FieldName="CustomerId" />
            <dx:GridViewDataColumn FieldName="CustomerCurrencyId" />
            <dx:GridViewDataColumn FieldName="NextBillingDate" />
            <dx:GridViewDataColumn FieldName="StartDate" />
            <dx:GridViewDataColumn FieldName="Subscriptionstatus" />
            <dx:GridViewDataColumn FieldName="LastIntervalNo" />
        </Columns>
    </dx:ASPxGridView>
    <dx:ASPxGridView ID="gridSubscriptionDetails" runat="server" KeyFieldName="RunningNo" Visible="false"
        OnCustomButtonCallback="gridSubscriptionDetails_CustomButtonCallback" OnInitNewRow="gridSubscriptionDetails_InitNewRow"
        OnCustomButtonInitialize="gridSubscriptionDetails_CustomButtonInitialize" OnCommandButtonInitialize="gridSubscriptionDetails_CommandButtonInitialize">
        <Columns>
            <dx:GridViewDataColumn FieldName="SubscriptionId" />
            <dx:GridViewDataColumn FieldName="ProductId" />
            <dx:GridViewDataColumn FieldName="ProductName" />
            <dx:GridViewDataColumn FieldName="ProductNameExtension" />
            <dx:GridViewDataColumn FieldName="RunningNo" />
            <dx:GridViewDataColumn FieldName="Quantity" />
            <dx:GridViewDataColumn Name="OrderNo" Caption="Order number">
                <DataItemTemplate><dx:ASPxLabel ID="lblOrderNo" runat="server" OnInit="orderNo_Init" /></DataItemTemplate>
            </dx:GridViewDataColumn>
            <dx:GridViewCommandColumn ShowNewButtonInHeader="true">
                <CustomButtons><dx:GridViewCommandColumnCustomButton ID="ChangeSubscription" Text="Change" /></CustomButtons>
            </dx:GridViewCommandColumn>
        </Columns>
    </dx:ASPxGridView>
</asp:Content>
