<%@ WebService Language="C#" Class="MelriRa.ASChartData" %>
