using System;
using System.Globalization;
using GatewayServer;

/// <summary>
/// Starts a PayPal top-up of the code and amount asked for: keeps the transaction in the session
/// and sends the buyer on to Confirm.aspx.
/// </summary>
public partial class PayPal : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        double d_Amount;
        double.TryParse(Request.Params["amount"], NumberStyles.Float, CultureInfo.InvariantCulture, out d_Amount);
        Session["PayPalTransaction"] = new k_PaypalTransaction(new ServerCode(Request.Params["code"] ?? ""), d_Amount);
        Response.Redirect("Confirm.aspx");
    }
}
