<%@ Page Language="C#" AutoEventWireup="true" Inherits="ASMenuPage" %>
