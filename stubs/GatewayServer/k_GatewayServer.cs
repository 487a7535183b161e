// Stand-in for the gateway server, the outside program that 004's ISCLorsatroClientCom2 reaches
// through COM. The site creates it directly by the type name in its web.config (Mono has no COM
// activation). It keeps codes with their credit, the client machines it knows (each with the code
// of its group) and one session per client address: a session's credit runs down at the hourly
// price, and logout ends the session. Its data comes from the appSettings "GatewayServer.*".
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using SCLorsatroClientComLib;

namespace GatewayServer
{
    public class k_GatewayServer : ISCLorsatroClientCom2, ISiteCafeServer
    {
        // Results of the login calls; the site's k_SCClient.r_Error has the same numbers.
        public const int SUCCESS = 0, INVALID_CODE = 1, NO_CREDIT = 2, INVALID_GROUP = 3, NOT_CONNECTED = 4;
        private static readonly string[] ms_Errors = { "logged in", "unknown code", "no credit left", "this client has no group", "not connected" };

        private readonly Dictionary<string, double> mk_Credit = new Dictionary<string, double>();
        private readonly Dictionary<string, string> mk_ClientCodes = Read("GatewayServer.Clients");
        private readonly Dictionary<string, k_Session> mk_Sessions = new Dictionary<string, k_Session>();
        private readonly double md_Price = double.Parse(ConfigurationManager.AppSettings["GatewayServer.Price"], CultureInfo.InvariantCulture);

        private class k_Session
        {
            public string Code;
            public DateTime Since;
        }

        public k_GatewayServer()
        {
            foreach (var k_Pair in Read("GatewayServer.Codes"))
                mk_Credit[k_Pair.Key] = double.Parse(k_Pair.Value, CultureInfo.InvariantCulture);
        }

        // "a=1;b=2" into a=1, b=2.
        private static Dictionary<string, string> Read(string as_Setting)
        {
            var k_Result = new Dictionary<string, string>();
            foreach (string s_Pair in (ConfigurationManager.AppSettings[as_Setting] ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] k_Parts = s_Pair.Split('=');
                k_Result[k_Parts[0].Trim()] = k_Parts[1].Trim();
            }
            return k_Result;
        }

        // Charges the time since the session's last charge to its code.
        private void Charge(k_Session ak_Session)
        {
            DateTime k_Now = DateTime.UtcNow;
            mk_Credit[ak_Session.Code] -= (k_Now - ak_Session.Since).TotalHours * md_Price;
            ak_Session.Since = k_Now;
        }

        public double CurrentCredit(string abs_Ip)
        {
            lock (this)
            {
                k_Session k_Session;
                if (!mk_Sessions.TryGetValue(abs_Ip, out k_Session))
                    return 0;
                Charge(k_Session);
                return mk_Credit[k_Session.Code];
            }
        }

        public string LoadErrorString(int ai_Id)
        {
            return ai_Id >= 0 && ai_Id < ms_Errors.Length ? ms_Errors[ai_Id] : ai_Id.ToString();
        }

        public double BasicPrice()
        {
            return md_Price;
        }

        public bool IsConnected()
        {
            return true;
        }

        // A code the server does not hold logs a known client machine in with its group's code.
        public int LoginCode(string abs_Code, string abs_Ip)
        {
            lock (this)
            {
                string s_GroupCode;
                if (!mk_Credit.ContainsKey(abs_Code) && mk_ClientCodes.TryGetValue(abs_Ip, out s_GroupCode))
                {
                    if (s_GroupCode.Length == 0)
                        return INVALID_GROUP;
                    abs_Code = s_GroupCode;
                }
                if (!mk_Credit.ContainsKey(abs_Code))
                    return INVALID_CODE;
                Logout(abs_Ip);
                if (mk_Credit[abs_Code] <= 0)
                    return NO_CREDIT;
                mk_Sessions[abs_Ip] = new k_Session { Code = abs_Code, Since = DateTime.UtcNow };
                return SUCCESS;
            }
        }

        public bool Logout(string abs_Ip)
        {
            lock (this)
            {
                k_Session k_Session;
                if (!mk_Sessions.TryGetValue(abs_Ip, out k_Session))
                    return false;
                Charge(k_Session);
                return mk_Sessions.Remove(abs_Ip);
            }
        }

        // The MAC address of a client on this machine's network, from the kernel's ARP table.
        public string this[string abs_Ip]
        {
            get
            {
                const string s_Arp = "/proc/net/arp";
                foreach (string s_Line in File.Exists(s_Arp) ? File.ReadAllLines(s_Arp) : new string[0])
                {
                    string[] k_Columns = s_Line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (k_Columns.Length > 3 && k_Columns[0] == abs_Ip)
                        return k_Columns[3];
                }
                return "";
            }
        }

        public void AddAmountToCode(ServerCode ak_Code, double ad_Amount)
        {
            lock (this)
            {
                double d_Credit;
                mk_Credit.TryGetValue(ak_Code.Code, out d_Credit);
                mk_Credit[ak_Code.Code] = d_Credit + ad_Amount;
            }
        }

        // Not called by the site.
        public int SCGetServerIntervall() => throw new NotSupportedException();
        public void Init() => throw new NotSupportedException();
        public bool UpdateCredit(double ad_NewValue, string abs_Ip) => throw new NotSupportedException();
        public int LoginUser(string abs_Name, string abs_Pwd, string abs_Ip) => throw new NotSupportedException();
        public void ReActivate() => throw new NotSupportedException();
        public int LoginWithFreePassword(string abs_Pwd, string abs_Ip) => throw new NotSupportedException();
        public string LoadString(int ai_Id, int ai_Language) => throw new NotSupportedException();
        public object LocaleManager => throw new NotSupportedException();
        public object Config => throw new NotSupportedException();
        public string News => throw new NotSupportedException();
        public bool FreePasswordLoginEnabled => throw new NotSupportedException();
        public bool CodeLoginEnabled => throw new NotSupportedException();
        public bool UserLoginEnabled => throw new NotSupportedException();
    }
}
