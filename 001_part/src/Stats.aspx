<%@ Page Language="C#" Inherits="Stats" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="StatsForm" runat="server">
        <h1><asp:Label ID="TitleLbl" runat="server" /></h1>
        <div id="InfoDiv" runat="server"></div>
        <asp:Repeater ID="ClientsRpt" runat="server" OnItemDataBound="ClientsRpt_OnItemDataBound" OnItemCommand="ClientsRpt_OnItemCommand">
            <ItemTemplate>
                <table id="InfoTbl" runat="server">
                    <tr>
                        <td id="IPAddressTd" runat="server"><%# Eval("Ip") %></td>
                        <td id="MACAddressTd" runat="server"><%# Eval("Mac") %></td>
                        <td id="BrowserTd" runat="server"><%# Eval("Browser") %></td>
                        <td id="CodeTd" runat="server"><%# Eval("Code") %></td>
                        <td id="CreditTd" runat="server"><%# Eval("Credit", "{0:0.00}") %></td>
                        <td id="TimeLeftTd" runat="server"><%# Eval("TimeLeft") %></td>
                        <td id="ActionTd" runat="server"><asp:Button ID="DisconnectBtn" runat="server" Text="Disconnect" CommandName="Disconnect" CommandArgument='<%# ((Client)Container.DataItem).Ip.GetHashCode() %>' /></td>
                    </tr>
                </table>
            </ItemTemplate>
        </asp:Repeater>
        <asp:Button ID="BlockBtn" runat="server" Text="Block" OnClick="BlockBtn_OnClick" />
        <asp:Button ID="AllowBtn" runat="server" Text="Allow" OnClick="AllowBtn_OnClick" />
    </form>
</body>
</html>
