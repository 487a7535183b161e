// Stand-in for the gateway's network driver (Global.Driver), the outside program that lets a
// client's traffic through the gateway or stops it. The site creates it by the type name in its
// web.config. It opens nothing: it tells each change on the console of the web host, and is
// initialised when its adapter (appSetting "NetworkDriver.Adapter") exists on this machine.
using System;
using System.Configuration;
using System.Linq;
using System.Net.NetworkInformation;

namespace GatewayServer
{
    public interface INetworkDriver
    {
        bool IsInitialized { get; }
        string Adapter { get; }
        void Allow(string as_Ip);
        void Block(string as_Ip);
        void AllowAll();
        void BlockAll();
    }

    public class k_NetworkDriver : INetworkDriver
    {
        public string Adapter { get; } = ConfigurationManager.AppSettings["NetworkDriver.Adapter"];

        public bool IsInitialized => NetworkInterface.GetAllNetworkInterfaces().Any(k_Interface => k_Interface.Name == Adapter);

        public void Allow(string as_Ip) => Console.WriteLine("driver {0}: allow {1}", Adapter, as_Ip);
        public void Block(string as_Ip) => Console.WriteLine("driver {0}: block {1}", Adapter, as_Ip);
        public void AllowAll() => Console.WriteLine("driver {0}: allow all", Adapter);
        public void BlockAll() => Console.WriteLine("driver {0}: block all", Adapter);
    }
}
