/*
 * An admin page that lists the connected clients and lets the admin disconnect one or all of them.
 * Page_Load sends non-local requests to the login page with LastError "1000". On the first request
 * it binds the repeater to Global.Clients.Values and shows the gateway and adapter info. Item
 * binding adds borders and, for non-IE browsers, fixed widths. The Disconnect command and the
 * Block button remove clients and rebind, so the list updates in the same response. The Allow
 * button calls AllowAllClients without rebinding.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

public partial class Stats : System.Web.UI.Page
{
    protected void Page_Load(System.Object sender, System.EventArgs e)
    {
        Page.Title = Global.SiteCafe.LoadString(40035);

        if (!Request.IsLocal)
        {
            Session["LastError"] = "1000";
            // The one-argument Redirect ends the response, so no code below runs for remote
            // callers.
            Response.Redirect("login.aspx");
        }

        if (!IsPostBack)
        {
            LoadString();

            ClientsRpt.DataSource = Global.Clients.Values;
            ClientsRpt.DataBind();



			// The adapter name is shown only once the driver is initialized; otherwise a localized
			// text is used.
			string x_AdapterString = Global.Driver.IsInitialized ? 
				Global.Driver.Adapter 
				: Global.SiteCafe.LoadString(40011);

            InfoDiv.InnerHtml = string.Format(Global.SiteCafe.LoadString(40010), Global.Gateway, x_AdapterString);

        }
    }

    protected void ClientsRpt_OnItemDataBound(object sender, System.Web.UI.WebControls.RepeaterItemEventArgs e)
    {
        // Header, footer and separator items have no client data and are skipped.
        if (e.Item.ItemType != ListItemType.Item && e.Item.ItemType != ListItemType.AlternatingItem)
            return;

        if (e.Item.DataItem != null)
        {
            HtmlTable InfoTbl = (HtmlTable)e.Item.FindControl("InfoTbl");
            HtmlTableCell IPAddressTd = (HtmlTableCell)e.Item.FindControl("IPAddressTd");
            HtmlTableCell MACAddressTd = (HtmlTableCell)e.Item.FindControl("MACAddressTd");
            HtmlTableCell BrowserTd = (HtmlTableCell)e.Item.FindControl("BrowserTd");
            HtmlTableCell CodeTd = (HtmlTableCell)e.Item.FindControl("CodeTd");
            HtmlTableCell CreditTd = (HtmlTableCell)e.Item.FindControl("CreditTd");
            HtmlTableCell TimeLeftTd = (HtmlTableCell)e.Item.FindControl("TimeLeftTd");
            HtmlTableCell ActionTd = (HtmlTableCell)e.Item.FindControl("ActionTd");

            if (!Request.Browser.Browser.Contains("IE"))
                InfoTbl.Style.Add("border-collapse", "separate");

            // Styling is applied only when all seven cells are found in the item template.
            if (IPAddressTd != null && MACAddressTd != null && BrowserTd != null && CodeTd != null && CreditTd != null && TimeLeftTd != null && ActionTd != null)
            {
                // Every row but the last gets a bottom border. With 3 clients, rows 0 and 1 get
                // one and row 2 does not.
                if (e.Item.ItemIndex != Global.Clients.Count - 1)
                {
                    IPAddressTd.Style.Add("border-bottom", "1px solid #C0C0C0");
                    MACAddressTd.Style.Add("border-bottom", "1px solid #C0C0C0");
                    BrowserTd.Style.Add("border-bottom", "1px solid #C0C0C0");
                    CodeTd.Style.Add("border-bottom", "1px solid #C0C0C0");
                    CreditTd.Style.Add("border-bottom", "1px solid #C0C0C0");
                    TimeLeftTd.Style.Add("border-bottom", "1px solid #C0C0C0");
                    ActionTd.Style.Add("border-bottom", "1px solid #C0C0C0");
                }

                // Non-IE browsers get fixed cell widths to go with the separate border model set
                // above.
                if (!Request.Browser.Browser.Contains("IE"))
                {
                    MACAddressTd.Style.Add("width", "121px");
                    BrowserTd.Style.Add("width", "150px");
                    CodeTd.Style.Add("width", "103px");
                    CreditTd.Style.Add("width", "103px");
                    TimeLeftTd.Style.Add("width", "103px");
                    ActionTd.Style.Add("width", "113px");
                }
            }
        }
    }

    protected void ClientsRpt_OnItemCommand(object source, RepeaterCommandEventArgs e)
    {
        switch (e.CommandName)
        {
            case "Disconnect":
                if (e.CommandArgument != null)
                {
                    // The argument is the client's registry key as text; int.Parse throws if it is
                    // not numeric.
                    int x_HashCode = int.Parse((string)e.CommandArgument);
                    Global.RemoveClient(x_HashCode);
                    // Rebinding in the same request drops the removed client's row at once.
                    ClientsRpt.DataSource = Global.Clients.Values;
                    ClientsRpt.DataBind();
                }
                break;
        }
    }

    protected void BlockBtn_OnClick(object sender, System.EventArgs e)
    {
        Global.RemoveAllClients();
        ClientsRpt.DataSource = Global.Clients.Values;
        ClientsRpt.DataBind();
    }

    protected void AllowBtn_OnClick(object sender, System.EventArgs e)
    {
        // No rebind follows, so the list shown stays as it was.
        Global.AllowAllClients();
    }

    private void LoadString()
    {
        TitleLbl.Text = Global.SiteCafe.LoadString(40009);
    }
}
