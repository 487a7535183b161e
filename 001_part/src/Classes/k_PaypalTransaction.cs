using GatewayServer;

/// <summary>
/// A PayPal top-up of a code. PayPal.aspx keeps it in the session; Confirm.aspx checks it out
/// through the billing service (Global.PayPal) and then adds the amount to the code.
/// </summary>
public class k_PaypalTransaction
{
    public enum r_Status
    {
        Confirm,
        Paid,
        Unpaid
    }

    public k_PaypalTransaction(ServerCode ak_Code, double ad_Amount)
    {
        Code = ak_Code;
        Amount = ad_Amount;
        Currency = k_Config.Instance.Currency;
        Status = r_Status.Confirm;
    }

    public r_Status Status { get; private set; }
    public ServerCode Code { get; private set; }
    public double Amount { get; private set; }
    public string Currency { get; private set; }

    public bool Validate()
    {
        return Amount > 0 && Code.Code.Length > 0;
    }

    public bool DoCheckout()
    {
        Status = Global.PayPal.Checkout(Code.Code, Amount, Currency) ? r_Status.Paid : r_Status.Unpaid;
        return Status == r_Status.Paid;
    }
}
