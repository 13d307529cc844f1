<%@ Control Language="C#" AutoEventWireup="true" Inherits="MelriRa.LPWASSidebar" %>
