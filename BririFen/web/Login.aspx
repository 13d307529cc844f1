<%@ Page Language="C#" AutoEventWireup="true" Inherits="BririFen.Login" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Customer Portal</title></head>
<body>
<form id="LoginForm" runat="server">
  <dx:ASPxGlobalEvents ID="GlobalEvents" runat="server" />
  <h1><dx:ASPxLabel ID="lblHeader" runat="server" /></h1>
  <dx:ASPxComboBox ID="drpLanguageHome" runat="server" AutoPostBack="true" OnSelectedIndexChanged="drpLanguageHome_SelectedIndexChanged" />
  <p><asp:Literal ID="ErrorMessage" runat="server" /></p>
  <p><asp:Literal ID="SuccessMsg" runat="server" /></p>
  <dx:ASPxPageControl ID="LoginFormTabs" runat="server" OnTabClick="LoginFormTabs_TabClick">
    <TabPages>
      <dx:TabPage Name="SignIn"><ContentCollection><dx:ContentControl ID="ccLogin" runat="server">
        <dx:ASPxFormLayout ID="LoginFormLayout" runat="server" OnLoad="LoginFormLayout_Load">
          <dx:LayoutGroup Name="LoginData" runat="server">
            <dx:LayoutItem Name="LoginEmail" runat="server"><dx:ASPxTextBox ID="txtEmail" runat="server"><ValidationSettings><RegularExpression ValidationExpression="\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*" /></ValidationSettings></dx:ASPxTextBox></dx:LayoutItem>
            <dx:LayoutItem Name="LoginPwd" runat="server"><dx:ASPxTextBox ID="txtPassword" runat="server" TextMode="Password" /></dx:LayoutItem>
            <dx:LayoutItem Name="LoginRmbrMe" runat="server"><dx:ASPxCheckBox ID="chkRememberMe" runat="server" /></dx:LayoutItem>
          </dx:LayoutGroup>
        </dx:ASPxFormLayout>
        <dx:ASPxButton ID="btnLogin" runat="server" OnClick="LogIn" />
        <dx:ASPxButton ID="btnLoginWithSalesforce" runat="server" OnClick="LoginWithSalesforce" />
      </dx:ContentControl></ContentCollection></dx:TabPage>
      <dx:TabPage Name="SignUp"><ContentCollection><dx:ContentControl ID="ccRegister" runat="server">
        <dx:ASPxFormLayout ID="FormLayout" runat="server" OnLoad="FormLayout_Load">
          <dx:LayoutGroup Name="RegistrationData" runat="server">
            <dx:LayoutItem Name="RegFirstName" runat="server"><dx:ASPxTextBox ID="firstNameTextBox" runat="server"><ValidationSettings ValidationGroup="SignUp"><RequiredField IsRequired="true" /></ValidationSettings></dx:ASPxTextBox></dx:LayoutItem>
            <dx:LayoutItem Name="RegLastName" runat="server"><dx:ASPxTextBox ID="lastNameTextBox" runat="server"><ValidationSettings ValidationGroup="SignUp"><RequiredField IsRequired="true" /></ValidationSettings></dx:ASPxTextBox></dx:LayoutItem>
            <dx:LayoutItem Name="RegCompanyName" runat="server"><dx:ASPxTextBox ID="companyNameTextBox" runat="server"><ValidationSettings ValidationGroup="SignUp"><RequiredField IsRequired="true" /></ValidationSettings></dx:ASPxTextBox></dx:LayoutItem>
            <dx:LayoutItem Name="RegLanguage" runat="server"><dx:ASPxComboBox ID="languageComboBox" runat="server" /></dx:LayoutItem>
            <dx:LayoutItem Name="RegTimezone" runat="server"><dx:ASPxComboBox ID="timezoneComboBox" runat="server" /></dx:LayoutItem>
            <dx:LayoutItem Name="RegDateFormat" runat="server"><dx:ASPxComboBox ID="dateFormatComboBox" runat="server" /></dx:LayoutItem>
          </dx:LayoutGroup>
          <dx:LayoutGroup Name="AuthorizationData" runat="server">
            <dx:LayoutItem Name="RegEmail" runat="server"><dx:ASPxTextBox ID="eMailTextBox" runat="server"><ValidationSettings ValidationGroup="SignUp"><RequiredField IsRequired="true" /><RegularExpression ValidationExpression="\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*" /></ValidationSettings></dx:ASPxTextBox></dx:LayoutItem>
            <dx:LayoutItem Name="RegPwd" runat="server"><dx:ASPxTextBox ID="passwordTextBox" runat="server" TextMode="Password"><ValidationSettings ValidationGroup="SignUp"><RequiredField IsRequired="true" /></ValidationSettings></dx:ASPxTextBox>
              <dx:ASPxRatingControl ID="ratingControl" runat="server" ReadOnly="true" /> <dx:ASPxLabel ID="ratingLabel" runat="server" /></dx:LayoutItem>
            <dx:LayoutItem Name="RegCnfrmPwd" runat="server"><dx:ASPxTextBox ID="confirmPasswordTextBox" runat="server" TextMode="Password"><ValidationSettings ValidationGroup="SignUp"><RequiredField IsRequired="true" /></ValidationSettings></dx:ASPxTextBox></dx:LayoutItem>
            <dx:LayoutItem Name="RegTFA" runat="server"><dx:ASPxCheckBox ID="chkTFA" runat="server" /></dx:LayoutItem>
          </dx:LayoutGroup>
        </dx:ASPxFormLayout>
        <dx:ASPxCaptcha ID="captcha" runat="server" />
        <dx:ASPxButton ID="btnRegister" runat="server" OnClick="CreateUser_Click" ValidationGroup="SignUp" />
      </dx:ContentControl></ContentCollection></dx:TabPage>
      <dx:TabPage Name="ForgotPassword"><ContentCollection><dx:ContentControl ID="ccForgot" runat="server">
        <dx:ASPxFormLayout ID="ForgotFormLayout" runat="server" OnLoad="ForgotFormLayout_Load">
          <dx:LayoutGroup Name="FgtPwdData" runat="server">
            <dx:LayoutItem Name="FgtPwdEmail" runat="server"><dx:ASPxTextBox ID="txtForgotEmail" runat="server"><ValidationSettings><RegularExpression ValidationExpression="\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*" /></ValidationSettings></dx:ASPxTextBox></dx:LayoutItem>
          </dx:LayoutGroup>
        </dx:ASPxFormLayout>
        <dx:ASPxButton ID="btnForgotPwd" runat="server" OnClick="Forgot" />
      </dx:ContentControl></ContentCollection></dx:TabPage>
      <dx:TabPage Name="AccountConfirm"><ContentCollection><dx:ContentControl ID="ccAccountConfirm" runat="server">
        <dx:ASPxFormLayout ID="AccountConfirmLayout" runat="server" OnLoad="AccountConfirmLayout_Load">
          <dx:LayoutGroup Name="AccCnfrmData" runat="server">
            <dx:LayoutItem Name="AccountConfirmEmail" runat="server"><dx:ASPxTextBox ID="txtAccountConfirm" runat="server"><ValidationSettings><RegularExpression ValidationExpression="\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*" /></ValidationSettings></dx:ASPxTextBox></dx:LayoutItem>
          </dx:LayoutGroup>
        </dx:ASPxFormLayout>
        <dx:ASPxButton ID="btnAccountConfirm" runat="server" OnClick="AccountConfirm" />
      </dx:ContentControl></ContentCollection></dx:TabPage>
    </TabPages>
  </dx:ASPxPageControl>
  <p><dx:ASPxLabel ID="version" runat="server" /></p>
</form>
</body>
</html>
