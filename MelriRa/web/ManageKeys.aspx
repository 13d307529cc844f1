<%@ Page Language="C#" MasterPageFile="~/ASMaster.master" AutoEventWireup="true" Inherits="ManageKeys" Title="Keys of a portal user" %>
<asp:Content ID="ManageKeysContent" ContentPlaceHolderID="MainContent" runat="server">
    <div><asp:Label ID="lblInformation" runat="server" /></div>
    <div><asp:Literal ID="ErrorMessage" runat="server" /><asp:Literal ID="InfoMessage" runat="server" /></div>
    <dx:ASPxGridView ID="dxManageKeys" runat="server" KeyFieldName="idWASActivation"
        OnBeforePerformDataSelect="dxManageKeys_BeforePerformDataSelect" OnCustomColumnDisplayText="dxManageKeys_CustomColumnDisplayText">
        <Columns>
            <dx:GridViewDataColumn FieldName="Entrykey"><DataItemTemplate><a id="lnkEntrykey" runat="server" OnInit="OnBasicKeyListLinkInit"></a></DataItemTemplate></dx:GridViewDataColumn>
            <dx:GridViewDataColumn FieldName="Projectname" />
            <dx:GridViewDataColumn FieldName="MaxTries" />
            <dx:GridViewDataColumn FieldName="Tries" />
            <dx:GridViewDataColumn FieldName="IsLocked"><DataItemTemplate><dx:ASPxCheckBox ID="cbIsLocked" runat="server" OnInit="OnIsLockedColumnInit" /></DataItemTemplate></dx:GridViewDataColumn>
        </Columns>
    </dx:ASPxGridView>
    <asp:HiddenField ID="hfPrimaryEmail" runat="server" />
</asp:Content>
