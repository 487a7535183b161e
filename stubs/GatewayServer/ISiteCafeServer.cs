// Stand-in declarations of the gateway server's side that 004 does not declare: the code
// administration that Confirm.aspx tops a code up through (Global.SiteCafeServer), and the code
// record it takes. k_GatewayServer implements it.
namespace GatewayServer
{
    public interface ISiteCafeServer
    {
        void AddAmountToCode(ServerCode ak_Code, double ad_Amount);
    }

    public class ServerCode
    {
        public ServerCode(string as_Code)
        {
            Code = as_Code;
        }

        public string Code { get; private set; }
    }
}
