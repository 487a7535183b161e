using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Linq;
using Dralevio.WebExpress.Core;
using GatewayServer;

namespace Tests.Gateway
{
    /// <summary>
    /// The gateway site (001_part/src with its bin) served as the web host serves it, on a free
    /// port of 127.0.0.1, from a copy whose stand-in data the tests set.
    /// </summary>
    public class GatewaySite : IDisposable
    {
        public readonly string Url;
        private readonly string ms_Dir = Path.Combine(Path.GetTempPath(), "gateway-" + Guid.NewGuid().ToString("N"));
        private readonly k_WebApplication mk_App;

        public GatewaySite()
        {
            string s_Repo = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries one folder at a time until a parent holds
            // 001_part/src; the trailing separator is trimmed first so GetDirectoryName yields the
            // parent and not the same folder.
            while (!Directory.Exists(Path.Combine(s_Repo, "001_part", "src")))
                s_Repo = Path.GetDirectoryName(s_Repo.TrimEnd(Path.DirectorySeparatorChar));
            string s_Source = Path.Combine(s_Repo, "001_part", "src");
            foreach (string s_File in Directory.GetFiles(s_Source, "*", SearchOption.AllDirectories))
            {
                // Keeps the tree's layout by appending the path below the source, e.g.
                // <source>/bin/x.dll becomes <ms_Dir>/bin/x.dll; File.Copy does not overwrite,
                // which holds because the folder is new.
                string s_Target = ms_Dir + s_File.Substring(s_Source.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(s_Target));
                File.Copy(s_File, s_Target);
            }
            string s_Lib = typeof(k_WebApplication).Assembly.Location;
            // Replaces the bin copy of the assembly holding k_WebApplication with the one the
            // tests loaded.
            File.Copy(s_Lib, Path.Combine(ms_Dir, "bin", Path.GetFileName(s_Lib)), true);

            // 127.0.0.3 has no group; 127.0.0.5 pays with a code that is used up in a second.
            string s_Config = Path.Combine(ms_Dir, "web.config");
            // The edits go to the copy and are saved before Start, leaving the repository's
            // web.config untouched.
            XDocument k_Config = XDocument.Load(s_Config);
            Set(k_Config, "GatewayServer.Codes", "1111=10;2222=0;3333=0.0005");
            Set(k_Config, "GatewayServer.Clients", "127.0.0.1=1111;127.0.0.3=;127.0.0.5=3333;127.0.0.6=1111;127.0.0.7=1111");
            k_Config.Save(s_Config);

            int i_Port = WebExpress.WebApplicationTests.FreePort();
            Url = "http://127.0.0.1:" + i_Port + "/";
            mk_App = new k_WebApplication(new k_WebHost("127.0.0.1", i_Port), "/", ms_Dir, "Login.aspx");
            mk_App.Start();
        }

        private static void Set(XDocument ak_Config, string as_Key, string as_Value)
        {
            ak_Config.Descendants("add").Single(k_Add => (string)k_Add.Attribute("key") == as_Key).SetAttributeValue("value", as_Value);
        }

        /// <summary>
        /// Makes the billing stand-in of the running site answer paid or unpaid.
        /// </summary>
        public void SetPaid(bool ab_Paid)
        {
            // Created inside the site's domain and returned as a proxy, because
            // k_PaymentService.Paid is static and statics are per domain; setting it in the test's
            // domain would not reach the site.
            var k_Switch = (PaidSwitch)mk_App.Domain.CreateInstanceFromAndUnwrap(typeof(PaidSwitch).Assembly.Location, typeof(PaidSwitch).FullName);
            k_Switch.Set(ab_Paid);
        }

        public void Dispose()
        {
            mk_App.Stop();
            try { Directory.Delete(ms_Dir, true); } catch (IOException) { }
        }
    }

    public class PaidSwitch : MarshalByRefObject
    {
        public void Set(bool ab_Paid)
        {
            k_PaymentService.Paid = ab_Paid;
        }
    }

    /// <summary>
    /// A browser on one local address, with its own session cookie.
    /// </summary>
    public class Browser
    {
        private readonly GatewaySite mk_Site;
        private readonly IPAddress mk_From;
        private readonly CookieContainer mk_Cookies = new CookieContainer();

        public HttpStatusCode Status;
        public string Location;
        public string Body;

        public Browser(GatewaySite ak_Site, string as_From)
        {
            mk_Site = ak_Site;
            mk_From = IPAddress.Parse(as_From);
        }

        public string Get(string as_Page)
        {
            return Send(as_Page, null);
        }

        /// <summary>
        /// Posts the last page back to the site, its hidden fields with the fields given.
        /// </summary>
        public string Post(string as_Page, params string[] ak_Fields)
        {
            var k_Fields = new Dictionary<string, string>();
            // Matches only hidden inputs written with name, id and value in this order; values are
            // HTML-decoded so they post back as the page held them.
            foreach (Match k_Hidden in Regex.Matches(Body, "<input type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                k_Fields[k_Hidden.Groups[1].Value] = HttpUtility.HtmlDecode(k_Hidden.Groups[2].Value);
            // Extra fields come as name, value pairs and override hidden fields of the same name.
            for (int i = 0; i < ak_Fields.Length; i += 2)
                k_Fields[ak_Fields[i]] = ak_Fields[i + 1];
            return Send(as_Page, string.Join("&", k_Fields.Select(k_Field => HttpUtility.UrlEncode(k_Field.Key) + "=" + HttpUtility.UrlEncode(k_Field.Value))));
        }

        private string Send(string as_Page, string as_Form)
        {
            var k_Request = (HttpWebRequest)WebRequest.Create(mk_Site.Url + as_Page);
            // Redirects are not followed, so a test sees the 3xx status and its Location.
            k_Request.AllowAutoRedirect = false;
            // Without keep-alive each request opens a new connection, so the bind delegate below
            // applies to it and the request leaves from this browser's address on a port the
            // system picks.
            k_Request.KeepAlive = false;
            k_Request.CookieContainer = mk_Cookies;
            k_Request.ServicePoint.BindIPEndPointDelegate = (ak_Point, ak_Remote, ai_Retry) => new IPEndPoint(mk_From, 0);
            if (as_Form != null)
            {
                k_Request.Method = "POST";
                k_Request.ContentType = "application/x-www-form-urlencoded";
                byte[] k_Bytes = Encoding.UTF8.GetBytes(as_Form);
                using (Stream k_Stream = k_Request.GetRequestStream())
                    k_Stream.Write(k_Bytes, 0, k_Bytes.Length);
            }
            HttpWebResponse k_Response;
            // Error statuses arrive as a WebException carrying the response and are read like any
            // other; failures without a response still throw.
            try { k_Response = (HttpWebResponse)k_Request.GetResponse(); }
            catch (WebException e) when (e.Response != null) { k_Response = (HttpWebResponse)e.Response; }
            using (k_Response)
            using (var k_Reader = new StreamReader(k_Response.GetResponseStream()))
            {
                Status = k_Response.StatusCode;
                Location = k_Response.Headers["Location"];
                Body = k_Reader.ReadToEnd();
            }
            return Body;
        }
    }
}
