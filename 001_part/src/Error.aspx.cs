/*
 * Shows the session client's message if there is a client, otherwise the fixed German text for
 * "unknown error", whether or not LastError is set.
 */
using System;
using System.Web.UI;

public partial class Error : System.Web.UI.Page
{
    protected void Page_Load(System.Object sender, System.EventArgs e)
    {
        Client client = (Client)Session["client"];
        
        if (client != null)
        {
            ErrorMsg.Text = client.Message;
            return;
        }
        
        string LastError = (string)Session["LastError"];

        if (LastError != null)
        {
            ErrorMsg.Text = "unbekannter Fehler";
            return;
        }
        
        ErrorMsg.Text = "unbekannter Fehler";
    }
}
