<%@ Page Language="C#" MasterPageFile="~/MasterPages/LorsatroMasterPage.master" Inherits="_Login" %>
<asp:Content ContentPlaceHolderID="Main" runat="server">
    <noscript><div id="NoScriptDiv" runat="server"></div></noscript>
    <asp:Image ID="LogoImg" runat="server" />
    <h1><asp:Label ID="TitleLbl" runat="server" /></h1>
    <div id="LanguageDiv" runat="server">
        <span id="LanguageSpn" runat="server"></span>
        <asp:DropDownList ID="LanguageDrp" runat="server" AutoPostBack="true" OnSelectedIndexChanged="LanguageDrp_OnSelectedIndexChanged" />
        <asp:LinkButton runat="server" Text="Deutsch" OnClick="German_Click" />
        <asp:LinkButton runat="server" Text="English" OnClick="English_Click" />
        <asp:LinkButton runat="server" Text="Русский" OnClick="Russian_Click" />
        <asp:LinkButton runat="server" Text="Español" OnClick="Spanish_Click" />
        <asp:LinkButton runat="server" Text="Français" OnClick="French_Click" />
        <asp:LinkButton runat="server" Text="Türkçe" OnClick="Turkey_Click" />
    </div>
    <div id="LoginContainer" runat="server">
        <asp:Label ID="PriceLbl" runat="server" />
        <div id="MiddleContent" runat="server">
            <a href="javascript:ShowTOU(true, false)"><asp:Label ID="FreeSitesLbl" runat="server" /></a>
        </div>
    </div>
    <div id="TouBox" runat="server"></div>
    <div id="TermsAndConditionsBoxDiv" style="display: none">
        <div id="TOUDescriptionDiv"><a href="javascript:ShowTOU(false)">X</a></div>
        <div id="TOUTextDiv"></div>
    </div>
    <div id="ErrorDiv" runat="server"><div id="ErrorLbl" runat="server"></div></div>
</asp:Content>
