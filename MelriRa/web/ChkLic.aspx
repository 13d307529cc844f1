<%@ Page Language="C#" Inherits="ChkLic" %>
