// The page's server controls, declared for its code-behind; the markup (Login.aspx) creates them.

public partial class _Login
{
    protected global::System.Web.UI.WebControls.Label FreeSitesLbl;
    protected global::System.Web.UI.WebControls.Label PriceLbl;
    protected global::System.Web.UI.WebControls.Label TitleLbl;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl NoScriptDiv;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl TouBox;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl ErrorLbl;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl LanguageSpn;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl LoginContainer;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl LanguageDiv;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl MiddleContent;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl ErrorDiv;
    protected global::System.Web.UI.WebControls.DropDownList LanguageDrp;
    protected global::System.Web.UI.WebControls.Image LogoImg;
}
