using SCLorsatroClientComLib;

/// <summary>
/// The gateway's client of the gateway server (Global.SiteCafe): it holds the server object and
/// the language the pages are shown in.
/// </summary>
public class k_SCClient
{
    /// <summary>
    /// Results of the server's login calls.
    /// </summary>
    public enum r_Error
    {
        SUCCESS = 0,
        INVALID_CODE = 1,
        NO_CREDIT = 2,
        INVALID_GROUP = 3,
        NOT_CONNECTED = 4
    }

    public readonly ISCLorsatroClientCom2 Server;
    public int CurrentLanguage = k_Config.Instance.Language;

    public k_SCClient(ISCLorsatroClientCom2 ak_Server)
    {
        Server = ak_Server;
    }

    public string LoadString(int ai_Id)
    {
        return k_Tools.LoadString(ai_Id);
    }

    /// <summary>
    /// Ends the gateway session of a client whose credit the server has found used up (Ping).
    /// </summary>
    public void SCPing(Client ak_Client)
    {
        if (ak_Client.Credit > 0)
            return;
        ak_Client.Message = Server.LoadErrorString((int)r_Error.NO_CREDIT);
        Global.RemoveClient(ak_Client.Ip.GetHashCode());
    }
}
