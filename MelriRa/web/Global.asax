<%@ Application Language="C#" Inherits="MelriRa.Global" %>
