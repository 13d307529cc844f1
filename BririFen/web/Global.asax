<%@ Application Language="C#" Inherits="BririFen.Global" %>
