<%@ Page Language="C#" %>
<html><body>start page <%= 6 * 7 %> at <%= Request.RawUrl %></body></html>
