/*
 * Tests the gateway pages with Browser requests, each made as one client address against a
 * GatewaySite fixture that all tests of the class share. ListedClients reads the addresses shown
 * on Stats.aspx, so a test can check whether a login or logout changed the gateway's client list.
 * Each test uses its own client address, and the tests that change shared settings, the language
 * and the paid flag, set them back in finally. Redirects are checked through Status and Location
 * before the target is requested.
 */
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Tests.Gateway
{
    /// <summary>
    /// The gateway pages through the site as the web host serves it. 127.0.0.2 looks at Stats.aspx
    /// and is not known to the gateway server stand-in.
    /// </summary>
    public class GatewayPageTests : IClassFixture<GatewaySite>
    {
        private readonly GatewaySite mk_Site;

        public GatewayPageTests(GatewaySite ak_Site)
        {
            mk_Site = ak_Site;
        }

        private string ListedClients()
        {
            string s_Stats = new Browser(mk_Site, "127.0.0.2").Get("Stats.aspx");
            // Takes the text of each element whose id is IPAddressTd_ followed by a number, up to
            // the next tag, and joins the results with spaces; with no clients the result is
            // empty.
            return string.Join(" ", Regex.Matches(s_Stats, "IPAddressTd_\\d+\"[^>]*>([^<]*)<").Cast<Match>().Select(k_Match => k_Match.Groups[1].Value));
        }

        [Fact]
        public void LoginLetsAKnownClientInAndSendsItToSuccess()
        {
            var k_Browser = new Browser(mk_Site, "127.0.0.1");
            // The site root answers a known client with 302 Found to /Success.aspx.
            k_Browser.Get("");
            Assert.Equal(HttpStatusCode.Found, k_Browser.Status);
            Assert.Equal("/Success.aspx", k_Browser.Location);
            k_Browser.Get("Success.aspx");
            Assert.Equal(HttpStatusCode.OK, k_Browser.Status);
            Assert.Contains("127.0.0.1", ListedClients());
        }

        [Fact]
        public void LoginShowsTheErrorOfAClientTheServerRefusesAndNothingForAnUnknownOne()
        {
            // A refused client sees the server's error on the login page, inside a dialog script.
            string s_Refused = new Browser(mk_Site, "127.0.0.3").Get("Login.aspx");
            Assert.Contains("Error: this client has no group", s_Refused);
            Assert.Contains(".dialog(", s_Refused);

            var k_Unknown = new Browser(mk_Site, "127.0.0.4");
            k_Unknown.Get("Login.aspx");
            Assert.Equal(HttpStatusCode.OK, k_Unknown.Status);
            // An unknown client gets the plain login page with no error and is not listed.
            Assert.DoesNotContain("Error:", k_Unknown.Body);
            Assert.DoesNotContain("127.0.0.4", ListedClients());
        }

        [Fact]
        public void LanguageChangeReloadsLoginInThatLanguage()
        {
            var k_Browser = new Browser(mk_Site, "127.0.0.4");
            Assert.Contains("Internet access", k_Browser.Get("Login.aspx"));
            try
            {
                // Posts as a postback of the language drop-down; value 7 changes the login text
                // and is then marked as selected.
                k_Browser.Post("Login.aspx", "__EVENTTARGET", "ctl00$Main$LanguageDrp", "ctl00$Main$LanguageDrp", "7");
                Assert.Equal("/Login.aspx", k_Browser.Location);
                Assert.Contains("Internetzugang", k_Browser.Get("Login.aspx"));
                Assert.Contains("selected=\"selected\" value=\"7\"", k_Browser.Body);
            }
            finally
            {
                // The finally posts value 9, so the language change does not last past this test.
                k_Browser.Post("Login.aspx", "__EVENTTARGET", "ctl00$Main$LanguageDrp", "ctl00$Main$LanguageDrp", "9");
            }
        }

        [Fact]
        public void CounterPingsAndEndsTheSessionWhoseCreditIsUsedUp()
        {
            var k_Browser = new Browser(mk_Site, "127.0.0.5");
            k_Browser.Get("Login.aspx");
            Assert.Equal("/Success.aspx", k_Browser.Location);
            Assert.Contains("window.onbeforeunload = CloseIt", k_Browser.Get("Counter.aspx"));
            Assert.Contains("127.0.0.5", ListedClients());

            // The 1.5 second sleep lets this client's credit run out; the next Counter.aspx
            // request removes it from the list and leaves the no-credit message on Error.aspx.
            Thread.Sleep(1500);
            k_Browser.Get("Counter.aspx");
            Assert.DoesNotContain("127.0.0.5", ListedClients());
            Assert.Contains("no credit left", k_Browser.Get("Error.aspx"));
        }

        [Fact]
        public void StatsListsTheClientsAndDisconnectBlockAndAllowActOnThem()
        {
            new Browser(mk_Site, "127.0.0.1").Get("Login.aspx");
            new Browser(mk_Site, "127.0.0.6").Get("Login.aspx");
            var k_Admin = new Browser(mk_Site, "127.0.0.2");
            string s_Stats = k_Admin.Get("Stats.aspx");
            Assert.Contains("Gateway: 127.0.0.1, adapter: lo", s_Stats);
            string s_Button = Regex.Match(s_Stats, "127\\.0\\.0\\.6<.*?name=\"([^\"]*DisconnectBtn)\"", RegexOptions.Singleline).Groups[1].Value;

            k_Admin.Post("Stats.aspx", s_Button, "Disconnect");
            Assert.DoesNotContain("127.0.0.6", k_Admin.Body);
            Assert.Contains("127.0.0.1", k_Admin.Body);

            // Block empties the list, and a later Allow must still answer OK.
            k_Admin.Post("Stats.aspx", "BlockBtn", "Block");
            Assert.DoesNotContain("IPAddressTd", k_Admin.Body);
            Assert.Equal("", ListedClients());

            k_Admin.Post("Stats.aspx", "AllowBtn", "Allow");
            Assert.Equal(HttpStatusCode.OK, k_Admin.Status);
        }

        [Fact]
        public void ScriptsDefaultLogsTheClientOut()
        {
            var k_Browser = new Browser(mk_Site, "127.0.0.7");
            k_Browser.Get("Login.aspx");
            Assert.Contains("127.0.0.7", ListedClients());
            // Requesting Scripts/Default.aspx on its own logs the client out.
            k_Browser.Get("Scripts/Default.aspx");
            Assert.Equal(HttpStatusCode.OK, k_Browser.Status);
            Assert.DoesNotContain("127.0.0.7", ListedClients());
        }

        [Fact]
        public void ErrorShowsTheClientsMessage()
        {
            // Before any login, Error.aspx shows a default text; after a refused login it shows
            // the server's message.
            Assert.Contains("unbekannter Fehler", new Browser(mk_Site, "127.0.0.3").Get("Error.aspx"));
            var k_Browser = new Browser(mk_Site, "127.0.0.3");
            k_Browser.Get("Login.aspx");
            Assert.Contains(">this client has no group<", k_Browser.Get("Error.aspx"));
        }

        [Fact]
        public void ConfirmTopsTheCodeUpOnlyWhenPayPalHasBeenPaid()
        {
            var k_Browser = new Browser(mk_Site, "127.0.0.8");
            // Without a login, Confirm.aspx sends the client back to /Login.aspx.
            k_Browser.Get("Confirm.aspx");
            Assert.Equal("/Login.aspx", k_Browser.Location);
            k_Browser.Get("Login.aspx");

            // PayPal.aspx with a code and an amount leads to Confirm.aspx, which shows the amount;
            // confirming while unpaid answers OK but leaves the client unlisted.
            k_Browser.Get("PayPal.aspx?code=2222&amount=5");
            Assert.Equal("/Confirm.aspx", k_Browser.Location);
            Assert.Contains(">5 EUR<", k_Browser.Get("Confirm.aspx"));
            k_Browser.Post("Confirm.aspx", "ConfirmBtn", "OK");
            Assert.Equal(HttpStatusCode.OK, k_Browser.Status);
            Assert.DoesNotContain("127.0.0.8", ListedClients());

            // With the paid flag on, confirming redirects to Success.aspx; the finally turns it
            // off again for the other tests.
            mk_Site.SetPaid(true);
            try
            {
                k_Browser.Get("PayPal.aspx?code=2222&amount=3");
                k_Browser.Get("Confirm.aspx");
                k_Browser.Post("Confirm.aspx", "ConfirmBtn", "OK");
                Assert.Equal("/Success.aspx", k_Browser.Location);
            }
            finally
            {
                mk_Site.SetPaid(false);
            }
            // Only the paid 3 reached the code.
            Assert.Matches("127\\.0\\.0\\.8<.*?>2222<.*?>(3\\.00|2\\.99)<", Regex.Replace(new Browser(mk_Site, "127.0.0.2").Get("Stats.aspx"), "\\s+", " "));
        }
    }
}
