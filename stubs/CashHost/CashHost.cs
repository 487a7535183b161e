// Stand-in for the kiosk's cash host, the program that loads cash-device drivers (not in the
// first commit): a console program that creates the cct900 driver with new (Mono has no COM
// activation), calls it in the host's order and prints its events and log. A simulated coin
// acceptor (ccTalk address 2) and note validator (address 40) stand on the simulated ccTalk bus;
// commands read from standard input put coins and notes in, unplug and plug the devices and make
// the host's calls. "help" lists the commands.
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using cct900;
using MSXML2;
using whCcTalkCommunication;

namespace CashHost
{
    class Program : SiteKioskRuntimeLib.ILogfile2, PluginBaseLib.IPluginBase2
    {
        const string Commands = @"coin N | note N          put a coin or note in on channel N (1-16)
unplug coin|note | plug coin|note
accept | reject           AcceptAll | RejectAll
pause | resume            PauseDevice = true | false
escrow                    EscrowEnabled, CoinCount and GetCoinValue of each held item
coininfo N                the coin-information calls for coin N (1-16)
channelinfo N DEV         the channel-information calls for channel N of payment device DEV
load FILE | save FILE     Load or Save through an XML file
config                    ShowConfigDialog
status                    Active, ErrorCode, PauseDevice and the device's name, type and icon
wait SECONDS | shutdown | quit";

        readonly whCcTalkDevice mk_CoinAcceptor = new whCcTalkDevice(2, whCcTalkCategory.Coin, "SIM", "1.0");
        readonly whCcTalkDevice mk_NoteValidator = new whCcTalkDevice(40, whCcTalkCategory.Note, "SIM", "1.0");
        readonly k_cct900 mk_Driver = new k_cct900();
        bool mb_ShutDown;

        static void Main(string[] args)
        {
            new Program().Run(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cct900.xml"));
        }

        void Run(string as_SettingsFile)
        {
            whCcTalkBus.Attach(mk_CoinAcceptor);
            whCcTalkBus.Attach(mk_NoteValidator);
            mk_Driver.BasePath = AppDomain.CurrentDomain.BaseDirectory;
            Load(as_SettingsFile);
            mk_Driver.OnEscrowed += delegate (decimal ar_Amount) { Print("OnEscrowed " + ar_Amount.ToString(CultureInfo.InvariantCulture)); };
            mk_Driver.OnInpayment += delegate (decimal ar_Amount) { Print("OnInpayment " + ar_Amount.ToString(CultureInfo.InvariantCulture)); };
            mk_Driver.Init(null, this, 0);
            mk_Driver.Activate();
            Print("started " + mk_Driver.DeviceName + ", EscrowEnabled " + mk_Driver.EscrowEnabled);
            new Thread(WatchErrorCode) { IsBackground = true }.Start();
            string s_Line;
            while ((s_Line = Console.ReadLine()) != null && s_Line.Trim() != "quit")
            {
                Execute(s_Line);
            }
            Execute("shutdown");
        }

        /// <summary>
        /// Loads the driver's settings from an XML file.
        /// </summary>
        void Load(string as_File)
        {
            DOMDocument k_In = new DOMDocumentClass();
            if (!k_In.load(as_File))
            {
                throw new IOException("cannot read " + as_File);
            }
            mk_Driver.Load(k_In.documentElement);
            Print("loaded " + as_File);
        }

        /// <summary>
        /// Prints ErrorCode whenever it changes, as the host's status display would.
        /// </summary>
        void WatchErrorCode()
        {
            int i_Last = 0;
            while (!mb_ShutDown)
            {
                int i_Code = mk_Driver.ErrorCode;
                if (i_Code != i_Last)
                {
                    Print("ErrorCode " + i_Code + ": " + mk_Driver.StringFromErrorCode(i_Code));
                    i_Last = i_Code;
                }
                Thread.Sleep(20);
            }
        }

        void Execute(string as_Line)
        {
            string[] k_Words = as_Line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (k_Words.Length == 0)
            {
                return;
            }
            try
            {
                switch (k_Words[0])
                {
                    case "coin": mk_CoinAcceptor.Insert(int.Parse(k_Words[1])); break;
                    case "note": mk_NoteValidator.Insert(int.Parse(k_Words[1])); break;
                    case "unplug": Device(k_Words[1]).Unplug(); break;
                    case "plug": Device(k_Words[1]).Plug(); break;
                    case "accept": mk_Driver.AcceptAll(); break;
                    case "reject": mk_Driver.RejectAll(); break;
                    case "pause": mk_Driver.PauseDevice = true; break;
                    case "resume": mk_Driver.PauseDevice = false; break;
                    case "escrow":
                        string s_Values = "";
                        for (int i = 0; i < mk_Driver.CoinCount; i++)
                        {
                            s_Values += " " + mk_Driver.GetCoinValue(i).ToString(CultureInfo.InvariantCulture);
                        }
                        Print("EscrowEnabled " + mk_Driver.EscrowEnabled + ", CoinCount " + mk_Driver.CoinCount + ", values:" + s_Values);
                        break;
                    case "coininfo":
                        int i_Coin = int.Parse(k_Words[1]);
                        Print("IsCoinEnabled " + mk_Driver.IsCoinEnabled(i_Coin) + ", IsImageTagAvailable " + mk_Driver.IsImageTagAvailable(i_Coin) + ", GetCoinDescription '" + mk_Driver.GetCoinDescription(i_Coin) + "', GetCoinHtmlString '" + mk_Driver.GetCoinHtmlString(i_Coin) + "'");
                        break;
                    case "channelinfo":
                        int i_Channel = int.Parse(k_Words[1]), i_Device = int.Parse(k_Words[2]);
                        Print("IsChannelEnabled " + mk_Driver.IsChannelEnabled(i_Channel, i_Device) + ", IsChannelImageTagAvailable " + mk_Driver.IsChannelImageTagAvailable(i_Channel, i_Device) + ", GetChannelDescription '" + mk_Driver.GetChannelDescription(i_Channel, i_Device) + "', GetChannelHtmlString '" + mk_Driver.GetChannelHtmlString(i_Channel, i_Device) + "'");
                        break;
                    case "load":
                        Load(k_Words[1]);
                        break;
                    case "save":
                        DOMDocument k_Out = new DOMDocumentClass();
                        k_Out.appendChild(k_Out.createElement("cct900"));
                        mk_Driver.Save(k_Out.documentElement);
                        k_Out.save(k_Words[1]);
                        Print("saved " + k_Words[1]);
                        break;
                    case "config":
                        mk_Driver.ShowConfigDialog(0, "Eur", 2, 0, this);
                        Print("configuration dialog closed");
                        break;
                    case "status":
                        Print("Active " + mk_Driver.Active + ", ErrorCode " + mk_Driver.ErrorCode + ", PauseDevice " + mk_Driver.PauseDevice + ", DeviceName '" + mk_Driver.DeviceName + "', DeviceType " + mk_Driver.DeviceType + ", DeviceIcon " + (mk_Driver.DeviceIcon != 0 ? "present" : "missing"));
                        break;
                    case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(k_Words[1], CultureInfo.InvariantCulture))); break;
                    case "shutdown":
                        if (!mb_ShutDown)
                        {
                            mk_Driver.ShutDown();
                            mb_ShutDown = true;
                            Print("shut down, Active " + mk_Driver.Active);
                        }
                        break;
                    default: Print(Commands); break;
                }
            }
            catch (Exception k_Ex)
            {
                System.ComponentModel.Win32Exception k_Win32 = k_Ex as System.ComponentModel.Win32Exception;
                Print("error: " + (k_Win32 != null ? "HRESULT 0x" + k_Win32.NativeErrorCode.ToString("X8") : k_Ex.GetType().Name + " " + k_Ex.Message));
            }
        }

        whCcTalkDevice Device(string as_Name)
        {
            return as_Name == "note" ? mk_NoteValidator : mk_CoinAcceptor;
        }

        static void Print(string as_Text)
        {
            Console.WriteLine(as_Text);
        }

        public void Write(int al_Type, short aw_Level, string abs_Facility, string abs_Text, ref object ak_Parameters_)
        {
            Print("log " + al_Type + " level " + aw_Level + " " + abs_Facility + ": " + abs_Text);
        }

        /// <summary>
        /// This host has no UI resources such as a help file.
        /// </summary>
        public string GetUIResource(string as_Name, int al_FallbackLanguage)
        {
            return "";
        }
    }
}
