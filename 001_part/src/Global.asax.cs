using System;
using System.Collections;
using System.Configuration;
using System.Net;
using System.Web;
using GatewayServer;
using SCLorsatroClientComLib;

/// <summary>
/// The gateway application. It creates the gateway server, the network driver and the billing
/// service by the type names in web.config, keeps the clients that are let through, keyed by the
/// hash of their address, and opens or closes the driver for them.
/// </summary>
public class Global : HttpApplication
{
    public static k_SCClient SiteCafe;
    public static ISiteCafeServer SiteCafeServer;
    public static INetworkDriver Driver;
    public static IPaymentService PayPal;
    public static string Gateway;
    public static readonly Hashtable Clients = Hashtable.Synchronized(new Hashtable());

    public static double PerHour
    {
        get { return SiteCafe.Server.BasicPrice(); }
    }

    protected void Application_Start(object sender, EventArgs e)
    {
        object k_Server = Create("GatewayServer");
        SiteCafe = new k_SCClient((ISCLorsatroClientCom2)k_Server);
        SiteCafeServer = (ISiteCafeServer)k_Server;
        Driver = (INetworkDriver)Create("NetworkDriver");
        PayPal = (IPaymentService)Create("PayPal");
        Gateway = ConfigurationManager.AppSettings["Gateway"];
    }

    private static object Create(string as_Setting)
    {
        return Activator.CreateInstance(Type.GetType(ConfigurationManager.AppSettings[as_Setting], true));
    }

    protected void Session_Start(object sender, EventArgs e)
    {
        Session["ClientIp"] = Request.UserHostAddress;
    }

    // A session that ends while its client is let through takes the client with it.
    protected void Session_End(object sender, EventArgs e)
    {
        Client k_Client = Session["client"] as Client;
        if (k_Client != null && Clients[k_Client.Ip.GetHashCode()] == k_Client)
            RemoveClient(k_Client.Ip.GetHashCode());
    }

    public static void AddClient(IPAddress ak_Ip, Client ak_Client)
    {
        Clients[ak_Ip.GetHashCode()] = ak_Client;
        Driver.Allow(ak_Ip.ToString());
    }

    /// <summary>
    /// Logs the client out of the gateway server and closes the driver for it; its pages stop
    /// pinging.
    /// </summary>
    public static void RemoveClient(int ai_HashCode)
    {
        Client k_Client = (Client)Clients[ai_HashCode];
        if (k_Client == null)
            return;
        Clients.Remove(ai_HashCode);
        k_Client.Detached = true;
        SiteCafe.Server.Logout(k_Client.Ip.ToString());
        Driver.Block(k_Client.Ip.ToString());
    }

    public static void RemoveAllClients()
    {
        foreach (int i_HashCode in new ArrayList(Clients.Keys))
            RemoveClient(i_HashCode);
        Driver.BlockAll();
    }

    public static void AllowAllClients()
    {
        Driver.AllowAll();
    }
}
