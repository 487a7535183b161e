// The page's server controls, declared for its code-behind; the markup (Counter.aspx) creates them.

public partial class _Counter
{
    protected global::System.Web.UI.WebControls.Label NoteLbl;
}
