/*
 * Describes the address and port that web applications are served on, and builds their listener
 * URLs from them.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Net;

namespace Dralevio.WebExpress.Core
{
	public class k_WebHost
	{

		public readonly string Address;
		public readonly int Port;

		public k_WebHost()
            : this("+", 80)
		{
		}

        public k_WebHost(string as_Address, int ai_Port)
		{
            if (as_Address.IndexOf('/') > 0)
                throw new ArgumentException("Please specify server host name (ip address) or wildcard '+' ('*')");

			if (ai_Port < 0 || ai_Port > 65536)
				throw new ArgumentOutOfRangeException("Please specify valid tcp port from 1 to 65536");

            Address = as_Address;
            Port = ai_Port;
		}

        public IPEndPoint EndPoint
        {
            get
            {
                // Both wildcards map to any local address; any other name is resolved through DNS
                // and its first address is used.
                if (Address == "+" || Address == "*")
                    return new IPEndPoint(IPAddress.Any, Port);
                return new IPEndPoint(Dns.GetHostEntry(Address).AddressList[0], Port);
            }
        }

        public string Url
        {
            get { return @"http://" + Address + ':' + Port.ToString(NumberFormatInfo.InvariantInfo); }
        }

        public string GetAppUrl(k_WebApplication ak_WebApp)
        {
            return Url + ak_WebApp.RelVirtualDir;
        }
	}
}
