/*
 * Shows a PayPal transaction that is waiting in the session and, on a button click, checks it out
 * and logs the client in with the paid code. Page_Load fills the labels from localized strings. It
 * redirects to Login.aspx unless the session holds a transaction in Confirm status, and otherwise
 * shows its amount and code. The click handler reads the transaction, client and IP from the
 * session again. It credits the amount to the code, sets that code on the client, verifies it and
 * registers the client under its IP before redirecting to Success.aspx.
 */
using System;
using System.Net;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

public partial class Confirm : System.Web.UI.Page
{
    protected void Page_Load(System.Object sender, System.EventArgs e)
    {
        Page.Title = Global.SiteCafe.LoadString(41800);
        ConfirmLbl.Text = Global.SiteCafe.LoadString(41800);
        DescriptionLbl.Text = Global.SiteCafe.LoadString(41801);
        AmountLbl.Text = Global.SiteCafe.LoadString(41802);
        CodeLbl.Text = Global.SiteCafe.LoadString(41803);

        // Wired on every request, postbacks included, so that the click event, raised after Load,
        // reaches the handler.
        ConfirmBtn.Click += new System.EventHandler(ConfirmBtn_Click);

        k_PaypalTransaction transaction = Context.Session["PayPalTransaction"] as k_PaypalTransaction;

        if ((transaction == null) || (transaction.Status != k_PaypalTransaction.r_Status.Confirm))
        {
            Response.Redirect("Login.aspx");
            return;
        }

        AmountTd.InnerText = string.Format("{0} {1}", transaction.Amount, transaction.Currency.ToString()); ;
        CodeTd.InnerText = transaction.Code.Code;
    }

    private void ConfirmBtn_Click(object sender, System.EventArgs e)
    {
        k_PaypalTransaction transaction = Context.Session["PayPalTransaction"] as k_PaypalTransaction;
        Client thisClient = Page.Session["client"] as Client;
        string thisIp = Page.Session["ClientIp"] as string;

        // A missing or empty ClientIp gives a null address, which skips the whole checkout below;
        // IPAddress.Parse throws on a malformed string.
        System.Net.IPAddress address = ((thisIp != null) && (thisIp.Length > 0)) ? IPAddress.Parse(thisIp) : null;

        if ((transaction != null) && (thisClient != null) && (address != null))
        {
            // Short-circuit order matters: DoCheckout runs only after the status check and
            // Validate both pass.
            if ((transaction.Status == k_PaypalTransaction.r_Status.Confirm) && transaction.Validate() && transaction.DoCheckout())
            {
                Global.SiteCafeServer.AddAmountToCode(transaction.Code, transaction.Amount);
                thisClient.Code = transaction.Code.Code;
                if (thisClient.Verify(Client.LoginMode.Code))
                {
                    thisClient.Session = Page.Session;
                    Global.AddClient(address, thisClient);
                    // With the transaction removed, a repeated click finds null and does nothing.
                    Context.Session.Remove("PayPalTransaction");
                    Response.Redirect("Success.aspx", true);
                }
            }
        }
    }
}
