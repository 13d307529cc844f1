<%@ Control Language="C#" AutoEventWireup="true" Inherits="BririFen.ViewSwitcher" %>
<div><%: CurrentView %> view | <a href="<%: SwitchUrl %>">Switch to <%: AlternateView %></a></div>
