/*
 * Tests the web application host end to end. FreePort asks the operating system for an unused
 * loopback port; the WebDAV test server uses it too. The test builds a throwaway site folder with
 * two pages, a random binary file and the library in bin. It then starts the app on that port and
 * checks, in order, the default page at the root, a byte range of the file and a 404, before
 * stopping it.
 */
using System;
using System.IO;
using System.Linq;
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
            // Port 0 lets the operating system choose a free port. The listener is stopped right
            // after reading the port so the caller can bind that port itself.
            var k_Listener = new TcpListener(IPAddress.Loopback, 0);
            k_Listener.Start();
            int i_Port = ((IPEndPoint)k_Listener.LocalEndpoint).Port;
            k_Listener.Stop();
            return i_Port;
        }

        [Fact]
        public void ServesTheDefaultPageAtTheRootAFileRangeAnd404ForAMissingPage()
        {
            // The site is a copy of the test pages with the library in its bin folder, as the
            // example host sets it up.
            string s_Site = Path.Combine(Path.GetTempPath(), "webexpress-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(s_Site, "bin"));
            foreach (string s_Page in new[] { "Start.aspx", "Range.aspx" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebExpress", "Site", s_Page), Path.Combine(s_Site, s_Page));
            byte[] k_File = new byte[200000];
            // Seed 1 gives the same 200000 bytes on every run, so a failed comparison repeats.
            new Random(1).NextBytes(k_File);
            File.WriteAllBytes(Path.Combine(s_Site, "Range.bin"), k_File);
            string s_Lib = typeof(k_WebApplication).Assembly.Location;
            File.Copy(s_Lib, Path.Combine(s_Site, "bin", Path.GetFileName(s_Lib)));

            int i_Port = FreePort();
            using (var k_App = new k_WebApplication(new k_WebHost("127.0.0.1", i_Port), "/", s_Site, "Start.aspx"))
            using (var k_Http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) })
            {
                // IsRunning is checked before Start and after Stop, so the test covers both
                // changes of state.
                Assert.False(k_App.IsRunning);
                k_App.Start();
                Assert.True(k_App.IsRunning);
                var k_Root = k_Http.GetAsync("http://127.0.0.1:" + i_Port + "/").Result;
                Assert.Equal(HttpStatusCode.OK, k_Root.StatusCode);
                string s_Root = k_Root.Content.ReadAsStringAsync().Result;
                Assert.Contains("start page 42 at /Start.aspx<", s_Root);
                Assert.NotEqual(true, k_Root.Headers.TransferEncodingChunked);
                // The length is compared in characters, so this holds only while the page's text
                // is one byte per character.
                Assert.Equal(s_Root.Length, k_Root.Content.Headers.ContentLength);

                // 70000 bytes from offset 10: more than one 64 KB read, ending before the file's end.
                // Asked over HTTP/1.0, so the runtime sends the file's bytes without chunks.
                var k_Range = k_Http.SendAsync(new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1:" + i_Port + "/Range.aspx") { Version = HttpVersion.Version10 }).Result;
                // The expected bytes are offsets 10 through 70009, which is 70000 bytes out of
                // 200000.
                Assert.Equal(k_File.Skip(10).Take(70000), k_Range.Content.ReadAsByteArrayAsync().Result);

                var k_Missing = k_Http.GetAsync("http://127.0.0.1:" + i_Port + "/Missing.aspx").Result;
                Assert.Equal(HttpStatusCode.NotFound, k_Missing.StatusCode);
                k_App.Stop();
                Assert.False(k_App.IsRunning);
            }
        }
    }
}
