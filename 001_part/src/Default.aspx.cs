/*
 * Removes the session's client from the global registry, keyed by the hash code of its IP, when
 * this page loads.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

public partial class Scripts_Default : System.Web.UI.Page
{
    protected void Page_Load(System.Object sender, System.EventArgs e)
    {
        Client client = (Client)Session["client"];
        if (client != null)
        {
            Global.RemoveClient(client.Ip.GetHashCode());
        }
    }
}
