<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" AutoEventWireup="true" Inherits="ManagePortalUsers" Title="Portal users" %>
<asp:Content ID="ManagePortalUsersContent" ContentPlaceHolderID="MainContent" runat="server">
    <div><asp:Label ID="lblError" runat="server" CssClass="Error" /></div>
    <dx:ASPxGridView ID="dxManageUsers" runat="server" DataSourceID="SqlDataSourceForManageUsers" KeyFieldName="Id"
        OnBeforePerformDataSelect="dxManageUsers_BeforePerformDataSelect" OnCustomColumnDisplayText="dxManageUsers_CustomColumnDisplayText"
        OnCustomButtonInitialize="dxManageUsers_CustomButtonInitialize" OnCustomButtonCallback="dxManageUsers_CustomButtonCallback">
        <Columns>
            <dx:GridViewDataColumn Name="Gravatar"><DataItemTemplate><dx:ASPxImage ID="imgGravatar" runat="server" OnInit="GravatarImageInit" /></DataItemTemplate></dx:GridViewDataColumn>
            <dx:GridViewDataColumn FieldName="UserName"><DataItemTemplate><a id="lnkUserName" runat="server" OnInit="OnUserNameLinkInit"></a></DataItemTemplate></dx:GridViewDataColumn>
            <dx:GridViewDataColumn FieldName="FirstName" />
            <dx:GridViewDataColumn FieldName="LastName" />
            <dx:GridViewDataColumn FieldName="CompanyName" />
            <dx:GridViewDataColumn FieldName="IsActive"><DataItemTemplate><dx:ASPxImage ID="imgIsActive" runat="server" OnInit="OnYesOrNoImageInit" /></DataItemTemplate></dx:GridViewDataColumn>
            <dx:GridViewDataColumn FieldName="EmailConfirmed"><DataItemTemplate><dx:ASPxImage ID="imgEmailConfirmed" runat="server" OnInit="OnYesOrNoImageInit" /></DataItemTemplate></dx:GridViewDataColumn>
            <dx:GridViewDataColumn FieldName="Language" />
            <dx:GridViewDataColumn FieldName="Timezone" />
            <dx:GridViewDataColumn FieldName="LastLogin" />
            <dx:GridViewDataColumn FieldName="CreatedDate" />
            <dx:GridViewDataColumn FieldName="ModifiedDate" />
            <dx:GridViewCommandColumn>
                <CustomButtons>
                    <dx:GridViewCommandColumnCustomButton ID="Block" />
                    <dx:GridViewCommandColumnCustomButton ID="Delete" />
                    <dx:GridViewCommandColumnCustomButton ID="AssignedKeys" />
                    <dx:GridViewCommandColumnCustomButton ID="LinkedEmails" />
                </CustomButtons>
            </dx:GridViewCommandColumn>
        </Columns>
    </dx:ASPxGridView>
    <asp:SqlDataSource ID="SqlDataSourceForManageUsers" runat="server" />
</asp:Content>
