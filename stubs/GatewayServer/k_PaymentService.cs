// Stand-in for PayPal, the billing service that k_PaypalTransaction checks out through
// (Global.PayPal). The site creates it by the type name in its web.config. It answers unpaid;
// only a test sets Paid.
namespace GatewayServer
{
    public interface IPaymentService
    {
        bool Checkout(string as_Code, double ad_Amount, string as_Currency);
    }

    public class k_PaymentService : IPaymentService
    {
        public static bool Paid;

        public bool Checkout(string as_Code, double ad_Amount, string as_Currency)
        {
            return Paid;
        }
    }
}
