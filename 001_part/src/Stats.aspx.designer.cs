// The page's server controls, declared for its code-behind; the markup (Stats.aspx) creates them.

public partial class Stats
{
    protected global::System.Web.UI.WebControls.Label TitleLbl;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl InfoDiv;
    protected global::System.Web.UI.WebControls.Repeater ClientsRpt;
}
