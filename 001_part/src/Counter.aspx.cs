/*
 * Keeps a logged-in client alive and gives the browser localized confirmation texts for closing
 * and logging out. Page_Load pings the session client and the site server unless the client is
 * missing or detached. OnPreRender registers the script that hooks window.onbeforeunload to
 * CloseIt.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

public partial class _Counter : System.Web.UI.Page
{
    public string ScriptBlock
    {
        get
        {
            return string.Format(
        @"<script type=""text/javascript"">
					/* <![CDATA[ */
						var gs_ConfirmClose = ""{0}"";
						var gs_ConfirmLogout = ""{1}"";

						window.onbeforeunload = CloseIt;
					/* ]]> */
				</script>",
                Global.SiteCafe.LoadString(40037),
                Global.SiteCafe.LoadString(40038));
        }
    }

    protected void Page_Load(System.Object sender, System.EventArgs e)
    {
        Page.Title = Global.SiteCafe.LoadString(40032);
        // The loaded text is a format string whose first placeholder is filled with an empty
        // string.
        NoteLbl.Text =
            string.Format(Global.SiteCafe.LoadString(40025),
            string.Empty);

        Client client = (Client)Context.Session["client"];

        // A detached client gets neither ping.
        if (client != null && !client.Detached)
        {
            client.Ping();
            Global.SiteCafe.SCPing(client);
        }
    }

    protected override void OnPreRender(EventArgs e)
    {
        RegisterScript();
    }

    private void RegisterScript()
    {
        ClientScriptManager cs = Page.ClientScript;

        if (!cs.IsClientScriptBlockRegistered(GetType(), "OpenCounter"))
        {
            cs.RegisterClientScriptBlock(GetType(), "CloseIt", ScriptBlock, false);
        }
    }
}
