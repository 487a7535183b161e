<%@ Page Language="C#" Inherits="Confirm" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="ConfirmForm" runat="server">
        <h1><asp:Label ID="ConfirmLbl" runat="server" /></h1>
        <p><asp:Label ID="DescriptionLbl" runat="server" /></p>
        <table>
            <tr><td><asp:Label ID="AmountLbl" runat="server" /></td><td id="AmountTd" runat="server"></td></tr>
            <tr><td><asp:Label ID="CodeLbl" runat="server" /></td><td id="CodeTd" runat="server"></td></tr>
        </table>
        <asp:Button ID="ConfirmBtn" runat="server" Text="OK" />
    </form>
</body>
</html>
