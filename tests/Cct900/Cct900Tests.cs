/*
 * Tests the cct900 driver against simulated ccTalk devices attached to whCcTalkBus: coins at
 * address 2 and notes at address 40, matching the Device entries of Settings. xUnit makes a new
 * instance for each test, so the constructor attaches both devices, loads the settings and
 * subscribes to OnEscrowed and OnInpayment, which append to mk_Events. The class is also the log
 * handed to Init, so driver log lines collect in mk_Log. Start initialises and activates the
 * driver, and tests then insert coins and wait on events or log lines. Both lists are read and
 * written under their own lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using cct900;
using MSXML2;
using whCcTalkCommunication;
using Xunit;

namespace Tests.Cct900
{
    /// <summary>
    /// The driver as the cash host calls it, with a coin acceptor (escrow on) and a note validator
    /// (escrow off) on the simulated ccTalk bus.
    /// </summary>
    public class Cct900Tests : IDisposable, SiteKioskRuntimeLib.ILogfile2
    {
        /// <summary>
        /// The events the tests expect show the scale: value 1000 escrows as 0.1, 5000 as 0.5 and
        /// the note's 50000 pays in as 5. The third coin channel is disabled, and only channel 2
        /// has an image.
        /// </summary>
        private const string Settings = @"<cct900 Enabled=""1"">
  <Device Category=""Coin"" Enabled=""1"" Escrow=""1"" Address=""2"">
    <Channel Value=""1000"" Description=""10 Cent"" Image="""" Enabled=""1"" Available=""1"" />
    <Channel Value=""5000"" Description=""50 Cent"" Image=""50c.png"" Enabled=""1"" Available=""1"" />
    <Channel Value=""20000"" Description=""2 Euro"" Image="""" Enabled=""0"" Available=""1"" />
  </Device>
  <Device Category=""Note"" Enabled=""1"" Escrow=""0"" Address=""40"">
    <Channel Value=""50000"" Description=""5 Euro"" Image="""" Enabled=""1"" Available=""1"" />
  </Device>
</cct900>";

        /// <summary>
        /// The address and category must match a Device entry in Settings; "SIM 1.0" appears in the
        /// device's initialised log line.
        /// </summary>
        private readonly whCcTalkDevice mk_Coins = new whCcTalkDevice(2, whCcTalkCategory.Coin, "SIM", "1.0");
        private readonly whCcTalkDevice mk_Notes = new whCcTalkDevice(40, whCcTalkCategory.Note, "SIM", "1.0");
        private readonly k_cct900 mk_Driver = new k_cct900();
        private readonly List<string> mk_Events = new List<string>();
        private readonly List<string> mk_Log = new List<string>();
        /// <summary>
        /// Set before Init is called, so Dispose also shuts the driver down when Start fails
        /// partway.
        /// </summary>
        private bool mb_Started;

        public Cct900Tests()
        {
            whCcTalkBus.Attach(mk_Coins);
            whCcTalkBus.Attach(mk_Notes);
            mk_Driver.Load(Node(Settings));
            mk_Driver.OnEscrowed += delegate (decimal ar_Amount) { Add(mk_Events, "escrowed " + ar_Amount); };
            mk_Driver.OnInpayment += delegate (decimal ar_Amount) { Add(mk_Events, "inpayment " + ar_Amount); };
        }

        /// <summary>
        /// The host shuts down only a driver it has initialised.
        /// </summary>
        public void Dispose()
        {
            if (mb_Started)
            {
                mk_Driver.ShutDown();
            }
        }

        /// <summary>
        /// Only the text is kept, and that is what Count searches.
        /// </summary>
        void SiteKioskRuntimeLib.ILogfile2.Write(int al_Type, short aw_Level, string abs_Facility, string abs_Text, ref object ak_Parameters_)
        {
            Add(mk_Log, abs_Text);
        }

        private static void Add(List<string> ak_List, string as_Line)
        {
            lock (ak_List)
            {
                ak_List.Add(as_Line);
            }
        }

        /// <summary>
        /// Matches substrings, so a part such as "inpayment" counts every inpayment line whatever
        /// its amount.
        /// </summary>
        private static int Count(List<string> ak_List, string as_Part)
        {
            lock (ak_List)
            {
                return ak_List.Count(s => s.Contains(as_Part));
            }
        }

        /// <summary>
        /// Polls every 10 ms and fails the test through Assert once the limit, 3 seconds by
        /// default, has passed; a condition that is already true returns at once.
        /// </summary>
        private static void WaitFor(Func<bool> ak_Condition, int ai_Milliseconds = 3000)
        {
            Stopwatch k_Watch = Stopwatch.StartNew();
            while (!ak_Condition())
            {
                Assert.True(k_Watch.ElapsedMilliseconds < ai_Milliseconds, "timed out");
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// A parse failure fails the test at once instead of handing the driver an empty node.
        /// </summary>
        private static IXMLDOMNode Node(string as_Xml)
        {
            DOMDocument k_Document = new DOMDocumentClass();
            Assert.True(k_Document.loadXML(as_Xml));
            return k_Document.documentElement;
        }

        /// <summary>
        /// Waiting for two "successfully initialized" lines, one per device, makes sure both
        /// devices are ready before anything is inserted.
        /// </summary>
        private void Start()
        {
            mb_Started = true;
            mk_Driver.Init(null, this, 0);
            mk_Driver.Activate();
            WaitFor(() => Count(mk_Log, "successfully initialized") == 2);
        }

        /// <summary>
        /// Puts in coins, waits until each shows, and checks nothing else happened.
        /// </summary>
        private void Insert(whCcTalkDevice ak_Device, int ai_Channel, string as_Event)
        {
            // The count is taken before inserting; waiting for exactly one more event makes any
            // extra event time out instead of passing.
            int i_Count = mk_Events.Count;
            ak_Device.Insert(ai_Channel);
            WaitFor(() => Count(mk_Events, as_Event) > 0 && mk_Events.Count == i_Count + 1);
        }

        [Fact]
        public void CoinsAreEscrowedWithTheirValuesAndAcceptAllPaysInTheTotal()
        {
            Start();
            // 0.5 and then 0.1 sit in escrow, so CoinCount is 2 and GetCoinValue(1) gives channel
            // 1's value.
            Insert(mk_Coins, 2, "escrowed 0.5");
            Insert(mk_Coins, 1, "escrowed 0.1");
            Assert.Equal(2, mk_Driver.CoinCount);
            Assert.Equal(0.1m, mk_Driver.GetCoinValue(1));

            // AcceptAll raises a single inpayment for the escrow total: 0.5 + 0.1 = 0.6.
            mk_Driver.AcceptAll();
            WaitFor(() => mk_Driver.CoinCount == 0);
            Assert.Equal(new[] { "escrowed 0.5", "escrowed 0.1", "inpayment 0.6" }, mk_Events);

            mk_Driver.ShutDown();
            Assert.False(mk_Driver.Active);
        }

        [Fact]
        public void RejectAllEmptiesTheEscrowAndPaysNothingIn()
        {
            Start();
            Insert(mk_Coins, 2, "escrowed 0.5");
            mk_Driver.RejectAll();
            WaitFor(() => mk_Driver.CoinCount == 0);
            // The rejected total is logged with two decimals, 0.50 here.
            Assert.Equal(1, Count(mk_Log, "total value 0.50 was rejected"));

            // The device gave the coin back: a later AcceptAll pays in only what came after it.
            Insert(mk_Coins, 1, "escrowed 0.1");
            mk_Driver.AcceptAll();
            WaitFor(() => Count(mk_Events, "inpayment") == 1);
            Assert.Equal("inpayment 0.1", mk_Events.Last());
        }

        [Fact]
        public void NoteWithoutEscrowIsPaidInAtOnce()
        {
            Start();
            // Notes have Escrow 0 in Settings, so the 5 Euro note raises inpayment 5 at once and
            // the coin escrow stays empty.
            Insert(mk_Notes, 1, "inpayment 5");
            Assert.Equal(0, mk_Driver.CoinCount);
        }

        [Fact]
        public void CoinOnADisabledChannelIsRejectedAndLeavesTheEscrowAlone()
        {
            Start();
            Insert(mk_Coins, 2, "escrowed 0.5");
            // Channel 3 is disabled in Settings, so this raises no event and is only logged; the
            // raw device Insert is used because the helper would wait for an event.
            mk_Coins.Insert(3);
            WaitFor(() => Count(mk_Log, "Coin on channel 3 was rejected") == 1);
            Assert.False(mk_Driver.IsCoinEnabled(3));

            mk_Driver.AcceptAll();
            // The two events are the earlier escrowed 0.5 and this inpayment 0.5, so the rejected
            // coin added nothing.
            WaitFor(() => mk_Events.Count == 2);
            Assert.Equal("inpayment 0.5", mk_Events[1]);
        }

        [Fact]
        public void PausedDeviceTakesNoCoinsUntilResumed()
        {
            Start();
            mk_Driver.PauseDevice = true;
            // The worker inhibits the device on its next pass, and polls nothing while paused.
            Thread.Sleep(500);
            mk_Coins.Insert(1);
            Thread.Sleep(500);
            // No log line about channel 1 during the pause shows that the coin was not taken.
            Assert.Equal(0, Count(mk_Log, "channel 1"));

            mk_Driver.PauseDevice = false;
            // After resuming, the coin put in during the pause is logged as rejected, not
            // escrowed; a fresh insert then escrows, and it is the only event.
            WaitFor(() => Count(mk_Log, "Coin on channel 1 was rejected") == 1);
            Insert(mk_Coins, 1, "escrowed 0.1");
            Assert.Single(mk_Events);
        }

        [Fact]
        public void LostDeviceShowsInErrorCodeAndIsInitialisedAgainWhenItComesBack()
        {
            Start();
            mk_Coins.Unplug();
            // An unplugged device shows up as DeviceNotConnected in ErrorCode.
            WaitFor(() => mk_Driver.ErrorCode == (int)k_SiteCashErrors.e_Error.DeviceNotConnected);

            // Plugged back in, the device starts with every channel inhibited: only a new Init
            // lets it take coins again.
            mk_Coins.Plug();
            // The first initialised line came from Start, so a second one shows the device was
            // initialised again; the wait is raised to 6 seconds for the reconnect.
            WaitFor(() => Count(mk_Log, "Coin SIM 1.0 successfully initialized") == 2, 6000);
            Insert(mk_Coins, 2, "escrowed 0.5");
        }

        [Fact]
        public void SettingsSavedAndLoadedGiveTheSameSettings()
        {
            // Saving, loading into a new driver and saving again must give equal XML, so Save and
            // Load round-trip the settings loaded in the constructor.
            IXMLDOMNode k_First = Node("<cct900/>");
            mk_Driver.Save(k_First);
            k_cct900 k_Other = new k_cct900();
            k_Other.Load(k_First);
            IXMLDOMNode k_Second = Node("<cct900/>");
            k_Other.Save(k_Second);

            Assert.Equal(k_First.xml, k_Second.xml);
            Assert.Equal("50 Cent", k_Other.GetCoinDescription(2));
            Assert.Equal(2, k_First.selectNodes("Device").Cast<object>().Count());
        }

        [Fact]
        public void CoinInformationComesFromTheSettings()
        {
            // Channel 2 has an image, so its HTML is an img tag with the description as alt;
            // channel 1 has none and gives the plain description.
            Assert.Equal("<img src=\"50c.png\" alt=\"50 Cent\">", mk_Driver.GetCoinHtmlString(2));
            Assert.Equal("10 Cent", mk_Driver.GetCoinHtmlString(1));
            Assert.True(mk_Driver.IsImageTagAvailable(2));
            Assert.True(mk_Driver.IsCoinEnabled(1));
            // Channel 4 is not in Settings and reports disabled, while a description for channel
            // 17 throws Win32Exception.
            Assert.False(mk_Driver.IsCoinEnabled(4));
            Assert.Equal("5 Euro", mk_Driver.GetChannelDescription(1, 2));
            Assert.True(mk_Driver.IsChannelEnabled(1, 2));
            Assert.Throws<Win32Exception>(() => mk_Driver.GetCoinDescription(17));
        }

        [Fact]
        public void DeviceNameAndIconComeFromTheResources()
        {
            Assert.Equal("ccTalk coin and note acceptor", mk_Driver.DeviceName);
            // The icon only has to be non-zero.
            Assert.NotEqual(0, mk_Driver.DeviceIcon);
        }

        [Fact]
        public void ConfigDialogOpensAndEditsTheSettings()
        {
            VirtualDisplay.Ensure();
            k_MainConfigDlg k_Shown = null;
            // The timer is started before ShowConfigDialog, and the asserts after that call assume
            // it returns only after the tick's click has closed the dialog.
            System.Windows.Forms.Timer k_Timer = new System.Windows.Forms.Timer { Interval = 200 };
            k_Timer.Tick += delegate
            {
                // Stopped first so the edits run on the first tick only.
                k_Timer.Stop();
                k_Shown = Application.OpenForms.OfType<k_MainConfigDlg>().First();
                DataGridView k_Channels = (DataGridView)k_Shown.Controls.Find("Channels", true)[0];
                // The asserts after the dialog show which cells are used: row 1 is the 50 Cent
                // channel, cell 2 its description and cell 4 its enabled flag.
                k_Channels.Rows[1].Cells[2].Value = "Fifty Cent";
                k_Channels.Rows[1].Cells[4].Value = false;
                ((Button)k_Shown.AcceptButton).PerformClick();
            };
            k_Timer.Start();
            mk_Driver.ShowConfigDialog(0, "Eur", 2, 0, null);

            Assert.NotNull(k_Shown);
            Assert.Equal("Fifty Cent", mk_Driver.GetCoinDescription(2));
            Assert.False(mk_Driver.IsCoinEnabled(2));
        }
    }

    /// <summary>
    /// Starts Xvfb for Windows Forms when no display is set. It ends by itself when the test
    /// process, its last client, disconnects.
    /// </summary>
    internal static class VirtualDisplay
    {
        private static readonly object mk_Lock = new object();

        internal static void Ensure()
        {
            // The lock keeps concurrent tests from starting two servers; the second caller finds
            // DISPLAY already set and returns.
            lock (mk_Lock)
            {
                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                {
                    return;
                }
                // -displayfd 1 has Xvfb write the number of the display it chose to stdout, which
                // is read here as the first line; -nolisten tcp keeps it off the network.
                Process k_Xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -terminate -nolisten tcp") { UseShellExecute = false, RedirectStandardOutput = true });
                Environment.SetEnvironmentVariable("DISPLAY", ":" + k_Xvfb.StandardOutput.ReadLine().Trim());
            }
        }
    }
}
