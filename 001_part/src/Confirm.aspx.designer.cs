// The page's server controls, declared for its code-behind; the markup (Confirm.aspx) creates them.

public partial class Confirm
{
    protected global::System.Web.UI.WebControls.Label ConfirmLbl;
    protected global::System.Web.UI.WebControls.Label DescriptionLbl;
    protected global::System.Web.UI.WebControls.Label AmountLbl;
    protected global::System.Web.UI.WebControls.Label CodeLbl;
    protected global::System.Web.UI.WebControls.Button ConfirmBtn;
    protected global::System.Web.UI.HtmlControls.HtmlTableCell AmountTd;
    protected global::System.Web.UI.HtmlControls.HtmlTableCell CodeTd;
}
