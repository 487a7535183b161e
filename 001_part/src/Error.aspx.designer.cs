// The page's server controls, declared for its code-behind; the markup (Error.aspx) creates them.

public partial class Error
{
    protected global::System.Web.UI.WebControls.Label ErrorMsg;
}
