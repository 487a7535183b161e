<%@ Page Language="C#" Inherits="_Counter" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title></title>
    <meta http-equiv="refresh" content="60" />
    <script type="text/javascript" src="Scripts/Counter.js"></script>
</head>
<body>
    <form id="CounterForm" runat="server">
        <p><asp:Label ID="NoteLbl" runat="server" /></p>
        <p><a href="javascript:Logout()">Logout</a></p>
    </form>
</body>
</html>
