<%@ Page Language="C#" Inherits="Error" %>
<!DOCTYPE html>
<html>
<head><title>Error</title></head>
<body>
    <p><asp:Label ID="ErrorMsg" runat="server" /></p>
</body>
</html>
