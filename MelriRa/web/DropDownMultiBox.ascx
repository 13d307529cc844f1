<%@ Control Language="C#" AutoEventWireup="true" Inherits="DropDownMultiBox" %>
