using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Dralevio.WebExpress.Core;
using Xunit;

namespace Tests.WebExpress
{
    public class WebApplicationTests
    {
        internal static int FreePort()
        {
            var k_Listener = new TcpListener(IPAddress.Loopback, 0);
            k_Listener.Start();
            int i_Port = ((IPEndPoint)k_Listener.LocalEndpoint).Port;
            k_Listener.Stop();
            return i_Port;
        }

        [Fact]
        public void ServesTheDefaultPageAtTheRootAnd404ForAMissingPage()
        {
            // The site is a copy of the test page with the library in its bin folder, as the
            // example host sets it up.
            string s_Site = Path.Combine(Path.GetTempPath(), "webexpress-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(s_Site, "bin"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebExpress", "Site", "Start.aspx"), Path.Combine(s_Site, "Start.aspx"));
            string s_Lib = typeof(k_WebApplication).Assembly.Location;
            File.Copy(s_Lib, Path.Combine(s_Site, "bin", Path.GetFileName(s_Lib)));

            int i_Port = FreePort();
            using (var k_App = new k_WebApplication(new k_WebHost("127.0.0.1", i_Port), "/", s_Site, "Start.aspx"))
            using (var k_Http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) })
            {
                k_App.Start();
                var k_Root = k_Http.GetAsync("http://127.0.0.1:" + i_Port + "/").Result;
                Assert.Equal(HttpStatusCode.OK, k_Root.StatusCode);
                Assert.Contains("start page 42", k_Root.Content.ReadAsStringAsync().Result);

                var k_Missing = k_Http.GetAsync("http://127.0.0.1:" + i_Port + "/Missing.aspx").Result;
                Assert.Equal(HttpStatusCode.NotFound, k_Missing.StatusCode);
                k_App.Stop();
            }
        }
    }
}
