<%@ WebService Language="C#" Class="LpWeb.jobservice" %>
