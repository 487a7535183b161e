/*
 * Presents a set of ccTalk coin, note and peripheral devices to a COM host as a single cash device
 * with escrow. Init builds one device object per enabled configuration and wires its accept,
 * reject and escrow callbacks into NotifyAction. NotifyAction maintains the shared escrow list and
 * raises OnInpayment and OnEscrowed. Activate starts a worker thread whose RunProc loop wakes once
 * per poll interval. Each cycle it applies pending pause changes, takes one queued AcceptAll or
 * RejectAll command, reinitializes closed devices, routes escrowed items and polls the rest. Host
 * calls and the worker share the escrow lists, pause flags and error code under a lock on this
 * object, and the coin and channel queries read the settings directly.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Security;
using System.Drawing;
using System.IO;
using System.Globalization;
using Microsoft.Win32;
using MSXML2;
using cct900.Interop;

namespace cct900
{
    /// <summary>
    /// ComSourceInterfaces lets COM clients sink the OnInpayment and OnEscrowed events through the
    /// listed event interfaces.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [Guid("E917DE15-30C0-4813-97EB-1B576823CCCB")]
    [ComSourceInterfaces(typeof(DeviceBaseLib._ISiteCashMonetaryDeviceEvents), typeof(DeviceBaseLib._ISiteCashEscrowDeviceEvents))]
    [ComVisible(true)]
    public class k_cct900 : DeviceBaseLib.ISiteCashDevice, DeviceBaseLib.ISiteCashMonetaryDevice, DeviceBaseLib.ISiteCashEscrowDevice, DeviceBaseLib.ISiteCashDeviceDataXML, DeviceBaseLib.ISiteCashDeviceData, ccTalkLib.ICCTalkDevice3, ccTalkLib.ICCTalkDevice2, ccTalkLib.ICCTalkDevice
    {
        /// <summary>
        /// Records one escrowed item as the channel index reported by a device together with that
        /// device, so a later route or value lookup can find the device's configured value.
        /// </summary>
        internal class k_EscrowItem
        {
            internal int mi_Index;
            internal k_ccTalkDevice mk_ccTalkDevice;

            internal k_EscrowItem(int ai_Indx, k_ccTalkDevice ak_ccTalkDevice)
            {
                this.mi_Index = ai_Indx;
                this.mk_ccTalkDevice = ak_ccTalkDevice;
            }
        }

        /// <summary>
        /// Both event delegates receive the channel's configured value divided by 10000, as
        /// computed in NotifyAction.
        /// </summary>
        public delegate void OnEscrowedHandler(decimal amount);

        public delegate void OnInpaymentHandler(decimal amount);

        /// <summary>
        /// The declaration order must match the s_Actions array in NotifyAction, which is indexed
        /// by the enum value: Accept 0, Reject 1, Escrow 2.
        /// </summary>
        internal enum e_EscrowAction
        {
            Accept,
            Reject,
            Escrow
        }

        /// <summary>
        /// Component category id written under the class's CLSID key by RegisterFunction and
        /// removed again by UnregisterFunction.
        /// </summary>
        private const string CATID_SiteCashDevice = "{58235a6e-3564-11d4-2293-00a0cc20d58c}";

        public event OnInpaymentHandler OnInpayment;

        public event OnEscrowedHandler OnEscrowed;

        /// <summary>
        /// Replaced as a whole by LoadDefaultSettings and Load; both carry the current ms_BasePath
        /// into the new instance.
        /// </summary>
        private k_cct900Settings mk_Settings;

        private Icon mk_DeviceIcon;

        /// <summary>
        /// Set by the worker thread through SetErrorCode and reset to NoError at the start of every
        /// unpaused cycle, so ErrorCode reports the most recent cycle's failure.
        /// </summary>
        private k_SiteCashErrors.e_Error me_LastErrorCode;

        /// <summary>
        /// Requested pause state; the PauseDevice setter changes it and CheckPaused pushes it to
        /// the devices on the worker thread.
        /// </summary>
        private bool mb_Paused;

        /// <summary>
        /// True while a pause change is waiting to be applied by CheckPaused.
        /// </summary>
        private bool mb_PausedPending;

        private SiteKioskRuntimeLib.ILogfile2 mk_LogFile;

        /// <summary>
        /// A non-null value means the worker is running; Active, PauseDevice and CheckPaused all
        /// test it.
        /// </summary>
        private Thread mk_Thread;

        /// <summary>
        /// Signalled by Abort to end the RunProc loop; a fresh event is created on each Activate.
        /// </summary>
        private AutoResetEvent mk_StoppingEvent;

        /// <summary>
        /// Milliseconds RunProc waits on the stopping event between cycles.
        /// </summary>
        private int mi_PollInterval = 200;

        /// <summary>
        /// Items currently held in escrow by any device; CoinCount and GetCoinValue slot numbers
        /// index into it.
        /// </summary>
        private List<k_EscrowItem> mk_EscrowList;

        /// <summary>
        /// Commands queued by AcceptAll and RejectAll; RunProc takes the first entry and clears the
        /// rest.
        /// </summary>
        private List<e_EscrowAction> mk_EscrowCommanList;

        /// <summary>
        /// Built by Init; null until Init or Activate runs.
        /// </summary>
        private List<k_ccTalkDevice> mk_ccTalkDeviceList;

        /// <summary>
        /// Used only by the constructor to pick the UI culture on older Windows versions.
        /// </summary>
        [DllImport("kernel32.dll", CharSet=CharSet.Ansi, ExactSpelling=true, CallingConvention=CallingConvention.Winapi)]
        private static extern int GetThreadLocale();

        public string BasePath
        {
            get
            {
                return this.mk_Settings.ms_BasePath;
            }
            set
            {
                this.mk_Settings.ms_BasePath = value;
            }
        }

        public bool Enabled
        {
            get
            {
                return this.mk_Settings.mb_Enabled;
            }
            set
            {
                this.mk_Settings.mb_Enabled = value;
            }
        }

        /// <summary>
        /// Adds the cash-device category key under this class's CLSID, so hosts that enumerate that
        /// category find the class after COM registration.
        /// </summary>
        [ComRegisterFunction]
        public static void RegisterFunction(Type t)
        {
            Registry.ClassesRoot.CreateSubKey(string.Concat("CLSID\\{", t.GUID.ToString().ToUpper(), "}\\Implemented Categories\\", CATID_SiteCashDevice));
        }

        [ComUnregisterFunction]
        public static void UnregisterFunction(Type t)
        {
            Registry.ClassesRoot.DeleteSubKey(string.Concat("CLSID\\{", t.GUID.ToString().ToUpper(), "}\\Implemented Categories\\", CATID_SiteCashDevice));
        }

        /// <summary>
        /// On Windows versions before major version 6, sets the UI culture from the thread locale;
        /// any failure there is swallowed so construction still succeeds. Settings start with an
        /// empty base path.
        /// </summary>
        public k_cct900()
        {
            try
            {
                if (Environment.OSVersion.Version.Major < 6)
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(k_cct900.GetThreadLocale());
                }
            }
            catch (Exception)
            {
            }
            this.mk_Settings = new k_cct900Settings("");
            this.mk_EscrowList = new List<k_EscrowItem>();
            this.mk_EscrowCommanList = new List<e_EscrowAction>();
        }

        /// <summary>
        /// Rebuilds default settings while keeping the base path the host already set.
        /// </summary>
        public void LoadDefaultSettings()
        {
            this.mk_Settings = new k_cct900Settings(this.mk_Settings.ms_BasePath);
        }

        /// <summary>
        /// The node is cast to IXMLDOMNode, so any other object type fails with an invalid cast.
        /// </summary>
        public void Load(object ak_XMLDOMNode_)
        {
            this.mk_Settings = new k_cct900Settings((IXMLDOMNode)ak_XMLDOMNode_, this.mk_Settings.ms_BasePath);
        }

        public void Save(object ak_XMLDOMNode_)
        {
            this.mk_Settings.Save((IXMLDOMNode)ak_XMLDOMNode_);
        }

        /// <summary>
        /// Reports whether the worker thread exists, not whether any device is open.
        /// </summary>
        public bool Active
        {
            get
            {
                return this.mk_Thread != null;
            }
        }

        /// <summary>
        /// Loads the icon once and caches it; returns its handle as an int, or 0 when the resource
        /// is not found.
        /// </summary>
        public int DeviceIcon
        {
            get
            {
                if (this.mk_DeviceIcon == null)
                {
                    this.mk_DeviceIcon = k_ResourceManager.RetriveIcon("ccTalk");
                }
                if (this.mk_DeviceIcon != null)
                {
                    return this.mk_DeviceIcon.Handle.ToInt32();
                }
                return 0;
            }
        }

        public string DeviceName
        {
            get
            {
                return k_ResourceManager.RetriveString("IDS_DEVICENAME");
            }
        }

        public int DeviceType
        {
            get
            {
                return 18;
            }
        }

        public int ErrorCode
        {
            get
            {
                return (int)this.me_LastErrorCode;
            }
        }

        public object ExternalDispatch
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Reads the dialog snippet from the SiteCash html folder under the base path. Any read
        /// failure returns an inline error message naming the file instead of throwing.
        /// </summary>
        public string HtmlDialogSnippet
        {
            get
            {
                string fileName = this.mk_Settings.ms_BasePath + "SiteCash\\html\\" + "cct900dlg.hsn";
                string s_Snippet = "<b>config error: file '" + fileName + "' not found!</b>";
                try
                {
                    using (StreamReader streamReader = new StreamReader(fileName))
                    {
                        s_Snippet = streamReader.ReadToEnd();
                    }
                }
                catch (Exception)
                {
                }
                return s_Snippet;
            }
        }

        public bool MayDisplayUI
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public string ScriptDeviceName
        {
            get
            {
                return "cct900";
            }
        }

        public object SessionSettings
        {
            get
            {
                throw new Win32Exception(k_Win32Api.E_NOTIMPL, string.Empty);
            }
        }

        /// <summary>
        /// Starts the polling thread. If Init was never called, an empty device list is created, so
        /// the thread runs with nothing to poll.
        /// </summary>
        public void Activate()
        {
            if (this.mk_ccTalkDeviceList == null)
            {
                this.mk_ccTalkDeviceList = new List<k_ccTalkDevice>();
            }
            // Clears the pause flag even when the thread is already running; the early return that
            // follows then skips starting a second thread.
            this.mb_Paused = false;
            if (this.mk_Thread != null || this.mk_ccTalkDeviceList == null)
            {
                return;
            }
            // A new stopping event is needed because Abort signalled the previous one.
            this.mk_StoppingEvent = new AutoResetEvent(false);
            if (this.mk_Thread == null)
            {
                this.mk_Thread = new Thread(new ThreadStart(this.RunProc));
                this.mk_Thread.Name = "cct900Thread";
                this.mk_Thread.Start();
            }
        }

        /// <summary>
        /// Waits up to 500 ms for the worker to finish, then clears the pause flag so the next
        /// Activate starts unpaused.
        /// </summary>
        public void Deactivate()
        {
            this.Abort(500);
            this.mb_Paused = false;
        }

        /// <summary>
        /// Rebuilds the device list from the current settings; Load or LoadDefaultSettings should
        /// precede it. Disabled configurations are skipped, and a category not handled by the
        /// switch leaves k_Device null, so that configuration is skipped too.
        /// </summary>
        public void Init(object pHostingAccount, object pLogfile, int hMainWnd)
        {
            // Every device gets this time as NextInitTime, so the first worker cycle tries to open
            // all of them at once.
            DateTime now = DateTime.Now;
            this.mk_LogFile = pLogfile as SiteKioskRuntimeLib.ILogfile2;
            this.mk_ccTalkDeviceList = new List<k_ccTalkDevice>();
            foreach (k_cct900Settings.k_DeviceConfig k_Config in this.mk_Settings.DeviceConfigs)
            {
                if (!k_Config.mb_ConfigEnabled)
                {
                    continue;
                }
                k_ccTalkDevice k_Device = null;
                switch (k_Config.me_Category)
                {
                    case whCcTalkCommunication.whCcTalkCategory.Note:
                        {
                            k_Device = new k_ccTalkBillValidator(k_Config);
                            k_Device.NotifyNoteAccepted += new NotifyNoteAcceptedDelegate(this.NotifyNoteAccepted);
                            k_Device.NotifyNoteRejected += new NotifyNoteRejectedDelegate(this.NotifyNoteRejected);
                            // A note validator reports escrow only when its configuration enables
                            // escrow; ShutDown repeats this test to unsubscribe the same handlers.
                            if (k_Config.mb_EscrowEnabled)
                            {
                                k_Device.NotifyNoteEscrowed += new NotifyNoteEscrowedDelegate(this.NotifyNoteEscrowed);
                            }
                            break;
                        }
                    case whCcTalkCommunication.whCcTalkCategory.Coin:
                        {
                            // Coin selectors always get the escrow handler, whatever the escrow
                            // flag says.
                            k_Device = new k_ccTalkCoinSelector(k_Config);
                            k_Device.NotifyCoinAccepted += new NotifyCoinAcceptedDelegate(this.NotifyCoinAccepted);
                            k_Device.NotifyCoinRejected += new NotifyCoinRejectedDelegate(this.NotifyCoinRejected);
                            k_Device.NotifyCoinEscrowed += new NotifyCoinEscrowedDelegate(this.NotifyCoinEscrowed);
                            break;
                        }
                    case whCcTalkCommunication.whCcTalkCategory.Peripheral:
                        {
                            // Peripherals receive no payment handlers, only the log message
                            // handler added below.
                            k_Device = new k_ccTalkPeripheral(k_Config);
                            break;
                        }
                }
                if (k_Device == null)
                {
                    continue;
                }
                k_Device.NextInitTime = now;
                k_Device.NotifyMessage += new NotifyMessageDelegate(this.Report);
                this.mk_ccTalkDeviceList.Add(k_Device);
            }
        }

        public void LogoffButtonPressed()
        {
        }

        public void Poll(DateTime CurDateTime)
        {
            throw new Win32Exception(k_Win32Api.E_NOTIMPL, string.Empty);
        }

        /// <summary>
        /// Fetches the help path from the host when the object supports IPluginBase2 and ignores
        /// failures from that call. It then shows the configuration dialog modally over the given
        /// parent window handle.
        /// </summary>
        public void ShowConfigDialog(int ah_ParentWnd, string as_Currency, int ai_Digits, int ai_SymPlacement, object av_SiteCash_)
        {
            PluginBaseLib.IPluginBase2 pluginBase2 = av_SiteCash_ as PluginBaseLib.IPluginBase2;
            if (pluginBase2 != null)
            {
                try
                {
                    this.mk_Settings.HelpPath = pluginBase2.GetUIResource("Help", 0);
                }
                catch (Exception)
                {
                }
            }
            new k_MainConfigDlg(this.mk_Settings, as_Currency).ShowDialog(new k_HandleWrapper(new IntPtr(ah_ParentWnd)));
        }

        /// <summary>
        /// Forwards with fixed currency "Eur", 2 digits and placement 0 rather than reading the
        /// formatter object.
        /// </summary>
        public void ShowConfigDialog2(int hParentWnd, object ak_CurrencyFormatter_, object ak_SiteCash_)
        {
            this.ShowConfigDialog(hParentWnd, "Eur", 2, 0, ak_SiteCash_);
        }

        /// <summary>
        /// Deactivate runs first so the worker thread has stopped before devices are closed and
        /// their handlers removed.
        /// </summary>
        public void ShutDown()
        {
            this.Deactivate();
            // Each unsubscribe mirrors the subscriptions made in Init, including the conditional
            // note escrow handler.
            foreach (k_ccTalkDevice current in this.mk_ccTalkDeviceList)
            {
                current.Exit();
                switch (current.DeviceConfig.me_Category)
                {
                    case whCcTalkCommunication.whCcTalkCategory.Note:
                        {
                            current.NotifyNoteAccepted -= new NotifyNoteAcceptedDelegate(this.NotifyNoteAccepted);
                            current.NotifyNoteRejected -= new NotifyNoteRejectedDelegate(this.NotifyNoteRejected);
                            if (current.DeviceConfig.mb_EscrowEnabled)
                            {
                                current.NotifyNoteEscrowed -= new NotifyNoteEscrowedDelegate(this.NotifyNoteEscrowed);
                            }
                            break;
                        }
                    case whCcTalkCommunication.whCcTalkCategory.Coin:
                        {
                            current.NotifyCoinAccepted -= new NotifyCoinAcceptedDelegate(this.NotifyCoinAccepted);
                            current.NotifyCoinRejected -= new NotifyCoinRejectedDelegate(this.NotifyCoinRejected);
                            current.NotifyCoinEscrowed -= new NotifyCoinEscrowedDelegate(this.NotifyCoinEscrowed);
                            break;
                        }
                    case whCcTalkCommunication.whCcTalkCategory.Peripheral:
                        {
                            break;
                        }
                }
                current.NotifyMessage -= new NotifyMessageDelegate(this.Report);
            }
            // Releases the COM log object so the host's reference is not held after shutdown;
            // later Report calls then do nothing.
            if (this.mk_LogFile != null)
            {
                if (Marshal.IsComObject(this.mk_LogFile)) Marshal.ReleaseComObject(this.mk_LogFile);
                this.mk_LogFile = null;
            }
        }

        public string StringFromErrorCode(int iErrCode)
        {
            return k_SiteCashErrors.GetErrorString((k_SiteCashErrors.e_Error)iErrCode);
        }

        public decimal AvailablePullMoney
        {
            get
            {
                throw new Win32Exception(k_Win32Api.E_NOTIMPL, string.Empty);
            }
        }

        public decimal MoneyBeingInLimbo
        {
            get
            {
                throw new Win32Exception(k_Win32Api.E_NOTIMPL, string.Empty);
            }
        }

        public bool Volatile
        {
            get
            {
                throw new Win32Exception(k_Win32Api.E_NOTIMPL, string.Empty);
            }
        }

        public decimal CheckChange(decimal amount)
        {
            throw new Win32Exception(k_Win32Api.E_NOTIMPL, string.Empty);
        }

        public void DebitTrial(decimal amount)
        {
            throw new Win32Exception(k_Win32Api.E_NOTIMPL, string.Empty);
        }

        public void EnterPullMode(decimal amount)
        {
            throw new Win32Exception(k_Win32Api.E_NOTIMPL, string.Empty);
        }

        public void ExitPullMode(bool avb_EatMoney)
        {
            throw new Win32Exception(k_Win32Api.E_NOTIMPL, string.Empty);
        }

        public void PayOutChange(decimal amount)
        {
            throw new Win32Exception(k_Win32Api.E_NOTIMPL, string.Empty);
        }

        /// <summary>
        /// Counts every escrow entry, notes included, not only coins.
        /// </summary>
        public int CoinCount
        {
            get
            {
                return this.mk_EscrowList.Count;
            }
        }

        /// <summary>
        /// True as soon as any enabled configuration has escrow switched on.
        /// </summary>
        public bool EscrowEnabled
        {
            get
            {
                foreach (k_cct900Settings.k_DeviceConfig current in this.mk_Settings.DeviceConfigs)
                {
                    if (!current.mb_ConfigEnabled || !current.mb_EscrowEnabled)
                    {
                        continue;
                    }
                    return true;
                }
                return false;
            }
        }

        public bool SequentialReturn
        {
            get
            {
                return true;
            }
        }

        public bool SingleReturn
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Single-slot accept is not supported; callers must use AcceptAll. Reject below works the
        /// same way, with RejectAll.
        /// </summary>
        public void Accept(int al_SlotNumber)
        {
            throw new Win32Exception(k_Win32Api.E_FAIL, string.Empty);
        }

        /// <summary>
        /// Only queues the command; the worker applies it on its next unpaused cycle, so the effect
        /// lags by up to one poll interval.
        /// </summary>
        public void AcceptAll()
        {
            lock (this)
            {
                this.mk_EscrowCommanList.Add(e_EscrowAction.Accept);
            }
        }

        /// <summary>
        /// Looks up the escrowed item's configured value through its device configuration. For
        /// example, a stored mr_Value of 5000 returns 0.5. Slots at or beyond the list count are
        /// rejected with E_INVALIDARG.
        /// </summary>
        public decimal GetCoinValue(int al_SlotNumber)
        {
            lock (this)
            {
                if (this.mk_EscrowList.Count <= al_SlotNumber)
                {
                    throw new Win32Exception(k_Win32Api.E_INVALIDARG, string.Empty);
                }
                return this.mk_EscrowList[al_SlotNumber].mk_ccTalkDevice.DeviceConfig.mk_CoinOrBillSettings[this.mk_EscrowList[al_SlotNumber].mi_Index].mr_Value / new decimal(0x2710);
            }
        }

        public void Reject(int al_SlotNumber)
        {
            throw new Win32Exception(k_Win32Api.E_FAIL, string.Empty);
        }

        public void RejectAll()
        {
            lock (this)
            {
                this.mk_EscrowCommanList.Add(e_EscrowAction.Reject);
            }
        }

        /// <summary>
        /// Index is 1-based over 16 coin channels and maps to array position ai_Index - 1. Only the
        /// first enabled coin configuration with channel settings is consulted. It yields an img
        /// tag when an image file is set, otherwise the description, and an empty string when no
        /// such configuration exists.
        /// </summary>
        public string GetCoinHtmlString(int ai_Index)
        {
            if (ai_Index < 1 || ai_Index > 16)
            {
                throw new Win32Exception(k_Win32Api.E_INVALIDARG, string.Empty);
            }
            foreach (k_cct900Settings.k_DeviceConfig current in this.mk_Settings.DeviceConfigs)
            {
                if (!current.mb_ConfigEnabled || current.me_Category != whCcTalkCommunication.whCcTalkCategory.Coin || current.mk_CoinOrBillSettings == null)
                {
                    continue;
                }
                k_cct900Settings.k_DeviceConfig.k_CoinOrBill k_Item = current.mk_CoinOrBillSettings[ai_Index - 1];
                if (k_Item.ms_ImageFilename.Length > 0)
                {
                    return string.Format("<img src=\"{0}\" alt=\"{1}\">", k_Item.ms_ImageFilename, k_Item.ms_Description);
                }
                return k_Item.ms_Description;
            }
            return "";
        }

        /// <summary>
        /// Same 1-based lookup on the first enabled coin configuration; false when there is none.
        /// </summary>
        public bool IsImageTagAvailable(int ai_Index)
        {
            if (ai_Index < 1 || ai_Index > 16)
            {
                throw new Win32Exception(k_Win32Api.E_INVALIDARG, string.Empty);
            }
            foreach (k_cct900Settings.k_DeviceConfig current in this.mk_Settings.DeviceConfigs)
            {
                if (!current.mb_ConfigEnabled || current.me_Category != whCcTalkCommunication.whCcTalkCategory.Coin || current.mk_CoinOrBillSettings == null)
                {
                    continue;
                }
                return current.mk_CoinOrBillSettings[ai_Index - 1].ms_ImageFilename.Length > 0;
            }
            return false;
        }

        /// <summary>
        /// A coin counts as enabled only when its channel is both enabled and available in that
        /// first enabled coin configuration.
        /// </summary>
        public bool IsCoinEnabled(int ai_Index)
        {
            if (ai_Index < 1 || ai_Index > 16)
            {
                throw new Win32Exception(k_Win32Api.E_INVALIDARG, string.Empty);
            }
            foreach (k_cct900Settings.k_DeviceConfig current in this.mk_Settings.DeviceConfigs)
            {
                if (!current.mb_ConfigEnabled || current.me_Category != whCcTalkCommunication.whCcTalkCategory.Coin || current.mk_CoinOrBillSettings == null)
                {
                    continue;
                }
                return (!current.mk_CoinOrBillSettings[ai_Index - 1].mb_Enabled ? false : current.mk_CoinOrBillSettings[ai_Index - 1].mb_Available);
            }
            return false;
        }

        public string GetCoinDescription(int ai_Index)
        {
            if (ai_Index < 1 || ai_Index > 16)
            {
                throw new Win32Exception(k_Win32Api.E_INVALIDARG, string.Empty);
            }
            foreach (k_cct900Settings.k_DeviceConfig current in this.mk_Settings.DeviceConfigs)
            {
                if (!current.mb_ConfigEnabled || current.me_Category != whCcTalkCommunication.whCcTalkCategory.Coin || current.mk_CoinOrBillSettings == null)
                {
                    continue;
                }
                return current.mk_CoinOrBillSettings[ai_Index - 1].ms_Description;
            }
            return "";
        }

        /// <summary>
        /// ai_DevID is a 1-based position among configurations whose IsPaymentDevice is true,
        /// counted in settings order. Disabled payment configurations still take a position but
        /// return an empty string.
        /// </summary>
        public string GetChannelHtmlString(int ai_Index, int ai_DevID)
        {
            // The upper bound checks against the count of all configurations, so an id past the
            // last payment device passes here and reaches the E_NOTIMPL throw at the end.
            if (ai_DevID < 1 || ai_DevID > this.mk_Settings.DeviceConfigs.Count || ai_Index < 1 || ai_Index > 16)
            {
                throw new Win32Exception(k_Win32Api.E_INVALIDARG, string.Empty);
            }
            int i_DevID = 0;
            foreach (k_cct900Settings.k_DeviceConfig current in this.mk_Settings.DeviceConfigs)
            {
                // The counter advances only for payment devices, so peripherals do not shift the
                // numbering.
                if (!current.IsPaymentDevice() || ++i_DevID != ai_DevID)
                {
                    continue;
                }
                if (!current.mb_ConfigEnabled)
                {
                    return "";
                }
                k_cct900Settings.k_DeviceConfig.k_CoinOrBill k_Item = current.mk_CoinOrBillSettings[ai_Index - 1];
                if (k_Item.ms_ImageFilename.Length > 0)
                {
                    return string.Format("<img src=\"{0}\" alt=\"{1}\">", k_Item.ms_ImageFilename, k_Item.ms_Description);
                }
                return k_Item.ms_Description;
            }
            throw new Win32Exception(k_Win32Api.E_NOTIMPL, string.Empty);
        }

        /// <summary>
        /// Uses the same payment-device numbering as GetChannelHtmlString; a disabled configuration
        /// yields false.
        /// </summary>
        public bool IsChannelImageTagAvailable(int ai_Index, int ai_DevID)
        {
            if (ai_DevID < 1 || ai_DevID > this.mk_Settings.DeviceConfigs.Count || ai_Index < 1 || ai_Index > 16)
            {
                throw new Win32Exception(k_Win32Api.E_INVALIDARG, string.Empty);
            }
            int i_DevID = 0;
            foreach (k_cct900Settings.k_DeviceConfig current in this.mk_Settings.DeviceConfigs)
            {
                if (!current.IsPaymentDevice())
                {
                    continue;
                }
                if (++i_DevID == ai_DevID)
                {
                    return (!current.mb_ConfigEnabled ? false : current.mk_CoinOrBillSettings[ai_Index - 1].ms_ImageFilename.Length > 0);
                }
            }
            throw new Win32Exception(k_Win32Api.E_NOTIMPL, string.Empty);
        }

        /// <summary>
        /// True only for an enabled configuration whose channel is both enabled and available.
        /// </summary>
        public bool IsChannelEnabled(int ai_Index, int ai_DevID)
        {
            if (ai_DevID < 1 || ai_DevID > this.mk_Settings.DeviceConfigs.Count || ai_Index < 1 || ai_Index > 16)
            {
                throw new Win32Exception(k_Win32Api.E_INVALIDARG, string.Empty);
            }
            int i_DevID = 0;
            foreach (k_cct900Settings.k_DeviceConfig current in this.mk_Settings.DeviceConfigs)
            {
                if (!current.IsPaymentDevice())
                {
                    continue;
                }
                if (++i_DevID == ai_DevID)
                {
                    return (!current.mb_ConfigEnabled || !current.mk_CoinOrBillSettings[ai_Index - 1].mb_Enabled ? false : current.mk_CoinOrBillSettings[ai_Index - 1].mb_Available);
                }
            }
            throw new Win32Exception(k_Win32Api.E_NOTIMPL, string.Empty);
        }

        /// <summary>
        /// Returns the channel description, or an empty string for a disabled configuration, using
        /// the same numbering.
        /// </summary>
        public string GetChannelDescription(int ai_Index, int ai_DevID)
        {
            if (ai_DevID < 1 || ai_DevID > this.mk_Settings.DeviceConfigs.Count || ai_Index < 1 || ai_Index > 16)
            {
                throw new Win32Exception(k_Win32Api.E_INVALIDARG, string.Empty);
            }
            int i_DevID = 0;
            foreach (k_cct900Settings.k_DeviceConfig current in this.mk_Settings.DeviceConfigs)
            {
                if (!current.IsPaymentDevice())
                {
                    continue;
                }
                if (++i_DevID == ai_DevID)
                {
                    return (!current.mb_ConfigEnabled ? "" : current.mk_CoinOrBillSettings[ai_Index - 1].ms_Description);
                }
            }
            throw new Win32Exception(k_Win32Api.E_NOTIMPL, string.Empty);
        }

        /// <summary>
        /// Setting records the request and marks it pending only while the worker runs and the
        /// value differs. Otherwise the call is ignored, so pausing before Activate has no effect.
        /// </summary>
        public bool PauseDevice
        {
            get
            {
                lock (this)
                {
                    return this.mb_Paused;
                }
            }
            set
            {
                lock (this)
                {
                    if (this.mk_Thread != null && this.mb_Paused != value)
                    {
                        this.mb_Paused = value;
                        this.mb_PausedPending = true;
                    }
                }
            }
        }

        private void SetErrorCode(k_SiteCashErrors.e_Error ae_ErrorCode)
        {
            lock (this)
            {
                this.me_LastErrorCode = ae_ErrorCode;
            }
        }

        /// <summary>
        /// Runs on the worker thread and returns whether this cycle should be skipped. With no
        /// thread, both flags are forced to false.
        /// </summary>
        private bool CheckPaused()
        {
            int i_Device;
            bool b_Paused;
            lock (this)
            {
                if (this.mk_Thread == null)
                {
                    this.mb_PausedPending = false;
                    this.mb_Paused = this.mb_PausedPending;
                    b_Paused = this.mb_Paused;
                }
                else if (!this.mb_PausedPending)
                {
                    b_Paused = this.mb_Paused;
                }
                else
                {
                    // Applies the requested state to each open device in order. If one device
                    // refuses, the flag flips back and the old state is reapplied to that device
                    // and all earlier ones. For example, pausing three devices where device 1
                    // fails leaves mb_Paused false and devices 1 and 0 unpaused, and device 2 is
                    // never touched.
                    for (i_Device = 0; i_Device < this.mk_ccTalkDeviceList.Count; i_Device++)
                    {
                        k_ccTalkDevice k_Device = this.mk_ccTalkDeviceList[i_Device];
                        if (k_Device.IsOpen && !k_Device.SetPaused(this.mb_Paused))
                        {
                            this.mb_Paused = !this.mb_Paused;
                            for (int i = i_Device; i >= 0; i--)
                            {
                                if (this.mk_ccTalkDeviceList[i].IsOpen)
                                {
                                    this.mk_ccTalkDeviceList[i].SetPaused(this.mb_Paused);
                                }
                            }
                            break;
                        }
                    }
                    this.mb_PausedPending = false;
                    b_Paused = this.mb_Paused;
                }
            }
            return b_Paused;
        }

        /// <summary>
        /// Signals the worker, waits up to ai_Timeout ms for it to exit, and aborts it if it does
        /// not. The field is cleared either way so Activate can start a new thread.
        /// </summary>
        private void Abort(int ai_Timeout)
        {
            if (this.mk_Thread != null)
            {
                this.mk_StoppingEvent.Set();
                if (!this.mk_Thread.Join(ai_Timeout))
                {
                    this.mk_Thread.Abort();
                }
                this.mk_Thread = null;
            }
        }

        /// <summary>
        /// Worker loop. It ends when the stopping event is signalled or the wait throws; then it
        /// closes every device.
        /// </summary>
        protected void RunProc()
        {
            bool b_Running = true;
            while (b_Running)
            {
                try
                {
                    // The wait doubles as the poll delay: a timeout means run a cycle, a signal
                    // means stop.
                    if (this.mk_StoppingEvent.WaitOne(this.mi_PollInterval, false))
                    {
                        break;
                    }
                }
                catch (Exception exception)
                {
                    this.ReportNotification(exception.Message);
                    break;
                }
                // A paused cycle does no polling and leaves the queued escrow commands for later.
                if (this.CheckPaused())
                {
                    continue;
                }
                this.SetErrorCode(k_SiteCashErrors.e_Error.NoError);
                e_EscrowAction escrowAction = e_EscrowAction.Escrow;
                bool b_DropNotes = false;
                // Only the first queued command is used; any later AcceptAll or RejectAll calls in
                // the same interval are discarded with it.
                lock (this)
                {
                    if (this.mk_EscrowCommanList.Count > 0)
                    {
                        escrowAction = this.mk_EscrowCommanList[0];
                        this.mk_EscrowCommanList.Clear();
                        b_DropNotes = true;
                    }
                }
                DateTime now = DateTime.Now;
                lock (this)
                {
                    IEnumerator<k_ccTalkDevice> enumerator = this.mk_ccTalkDeviceList.GetEnumerator();
                    try
                    {
                        while (enumerator.MoveNext())
                        {
                            k_ccTalkDevice current = enumerator.Current;
                            // Closed devices are reopened once NextInitTime has passed.
                            if (!current.IsOpen)
                            {
                                if (current.NextInitTime > now)
                                {
                                    continue;
                                }
                                // A failed init postpones the next attempt by InitRetryCount times
                                // 30 seconds; for example, a count of 2 waits 60 seconds.
                                // CannotInitDevice is recorded and logged.
                                if (!current.Init(this.mk_ccTalkDeviceList))
                                {
                                    current.NextInitTime = now.Add(TimeSpan.FromSeconds((double)(current.InitRetryCount * 30)));
                                    this.SetErrorCode(k_SiteCashErrors.e_Error.CannotInitDevice);
                                    this.ReportError(string.Concat(k_SiteCashErrors.GetErrorString(k_SiteCashErrors.e_Error.CannotInitDevice), " ", current.DeviceConfig.me_Category.ToString()));
                                    continue;
                                }
                                else
                                {
                                    this.ReportNotification(string.Concat(new string[] { current.Device.CategoryString, " ", current.Device.Manufacturer, " ", current.Device.SoftwareRevision, " successfully initialized." }));
                                }
                            }
                            // A device with items in escrow is routed instead of polled when a
                            // command is pending; -1 is passed as the index to Route.
                            if (escrowAction != e_EscrowAction.Escrow && this.mk_EscrowList.Exists((k_EscrowItem Item) => Item.mk_ccTalkDevice == current))
                            {
                                current.Route(escrowAction == e_EscrowAction.Accept, -1);
                                // Only a coin device clears b_DropNotes. If no coin device was
                                // routed, the escrowed notes are dropped from mk_EscrowList after
                                // the loop.
                                if (current.DeviceConfig.me_Category != whCcTalkCommunication.whCcTalkCategory.Coin)
                                {
                                    continue;
                                }
                                b_DropNotes = false;
                            }
                            else if (!current.PollDevice() && current.PollRetryCount > 4)
                            {
                                this.SetErrorCode(k_SiteCashErrors.e_Error.DeviceNotConnected);
                                this.ReportError("Connection lost when reading credit events");
                                current.PollRetryCount = 0;
                                current.Exit();
                                current.NextInitTime = now.Add(TimeSpan.FromSeconds(3));
                            }
                        }
                    }
                    finally
                    {
                        if (enumerator != null)
                        {
                            enumerator.Dispose();
                        }
                    }
                    // Notes remain in mk_EscrowList after routing unless a coin device was routed
                    // this cycle; when b_DropNotes is still true, the note entries are removed
                    // here.
                    if (b_DropNotes)
                    {
                        this.mk_EscrowList.RemoveAll((k_EscrowItem Item) => Item.mk_ccTalkDevice.DeviceConfig.me_Category == whCcTalkCommunication.whCcTalkCategory.Note);
                    }
                }
            }
            // After the loop ends, every device is closed, including on the exception path from
            // the wait.
            IEnumerator<k_ccTalkDevice> enumerator1 = this.mk_ccTalkDeviceList.GetEnumerator();
            try
            {
                while (enumerator1.MoveNext())
                {
                    enumerator1.Current.Exit();
                }
            }
            finally
            {
                if (enumerator1 != null)
                {
                    enumerator1.Dispose();
                }
            }
        }

        /// <summary>
        /// Writes to the host log with the level cast to short; does nothing once no log object is
        /// held.
        /// </summary>
        private void Report(string as_Message, e_LogLevel ae_Level)
        {
            object missing = null;
            if (this.mk_LogFile != null)
            {
                this.mk_LogFile.Write(2107, (short)ae_Level, "cct900", as_Message, ref missing);
            }
        }

        private void ReportWarning(string as_Msg)
        {
            this.Report(as_Msg, e_LogLevel.Warning);
        }

        private void ReportError(string as_Msg)
        {
            this.Report(as_Msg, e_LogLevel.Error);
        }

        private void ReportNotification(string as_Msg)
        {
            this.Report(as_Msg, e_LogLevel.Info);
        }

        /// <summary>
        /// Common handler for all six device callbacks. A negative index means the action covers
        /// everything the device holds in escrow rather than one channel.
        /// </summary>
        private void NotifyAction(int ai_Index, k_ccTalkDevice ak_ccTalkDevice, e_EscrowAction ae_Action, string as_Item)
        {
            // Indexed by the e_EscrowAction value, so its order must follow the enum.
            string[] s_Actions = new string[] { "Accepted", "Rejected", "Escrowed" };
            // Rejects indexes above 15. A negative index is rejected for escrow, or when the
            // device has nothing in escrow. Both cases are logged without changing state or
            // raising events.
            if (ai_Index > 15 || ai_Index < 0 && (ae_Action == e_EscrowAction.Escrow || !this.mk_EscrowList.Exists((k_EscrowItem Item) => Item.mk_ccTalkDevice == ak_ccTalkDevice)))
            {
                this.ReportError(string.Format(string.Concat("Notify{0}{1}: Invalid {0}-Index: {2}, valid: 0-15"), as_Item, s_Actions[(int)ae_Action], ai_Index));
                return;
            }
            decimal r_Amount = new decimal(0);
            switch (ae_Action)
            {
                case e_EscrowAction.Accept:
                    {
                        lock (this)
                        {
                            // For a negative index the inpayment is the sum of the device's
                            // escrowed items. For example, two items with mr_Value 5000 and 20000
                            // give 2.5. Either way, every escrow entry of that device is then
                            // removed.
                            if (ai_Index < 0)
                            {
                                foreach (k_EscrowItem k_Item in this.mk_EscrowList.FindAll((k_EscrowItem Item) => Item.mk_ccTalkDevice == ak_ccTalkDevice))
                                {
                                    r_Amount += ak_ccTalkDevice.DeviceConfig.mk_CoinOrBillSettings[k_Item.mi_Index].mr_Value / new decimal(0x2710);
                                }
                            }
                            else
                            {
                                r_Amount = ak_ccTalkDevice.DeviceConfig.mk_CoinOrBillSettings[ai_Index].mr_Value / new decimal(0x2710);
                            }
                            this.mk_EscrowList.RemoveAll((k_EscrowItem Item) => Item.mk_ccTalkDevice == ak_ccTalkDevice);
                        }
                        // OnInpayment is raised outside the lock with the amount computed above.
                        if (this.OnInpayment != null)
                        {
                            this.OnInpayment(r_Amount);
                        }
                        break;
                    }
                case e_EscrowAction.Escrow:
                    {
                        // The entry is added even when nobody listens; the value is computed only
                        // if OnEscrowed has a subscriber.
                        lock (this)
                        {
                            this.mk_EscrowList.Add(new k_EscrowItem(ai_Index, ak_ccTalkDevice));
                        }
                        if (this.OnEscrowed != null)
                        {
                            r_Amount = ak_ccTalkDevice.DeviceConfig.mk_CoinOrBillSettings[ai_Index].mr_Value / new decimal(0x2710);
                            this.OnEscrowed(r_Amount);
                        }
                        break;
                    }
                case e_EscrowAction.Reject:
                    {
                        lock (this)
                        {
                            // With an empty escrow list, an aggregate reject returns early and
                            // logs nothing.
                            if (this.mk_EscrowList.Count == 0 && ai_Index < 0)
                            {
                                return;
                            }
                            // Reject raises no event. The summed amount only feeds the log
                            // message, and the device's entries are removed for single-channel
                            // rejects as well.
                            if (ai_Index < 0)
                            {
                                foreach (k_EscrowItem k_Item in this.mk_EscrowList.FindAll((k_EscrowItem Item) => Item.mk_ccTalkDevice == ak_ccTalkDevice))
                                {
                                    r_Amount += ak_ccTalkDevice.DeviceConfig.mk_CoinOrBillSettings[k_Item.mi_Index].mr_Value / new decimal(0x2710);
                                }
                            }
                            this.mk_EscrowList.RemoveAll((k_EscrowItem Item) => Item.mk_ccTalkDevice == ak_ccTalkDevice);
                        }
                        break;
                    }
            }
            string s_Message;
            // Aggregate messages use the invariant culture with an empty currency symbol, so a
            // total of 1.5 reads as "1.50"; single-channel messages show the index as two digits,
            // e.g. "Coin 03".
            if (ai_Index < 0)
            {
                CultureInfo cultureInfo = (CultureInfo)CultureInfo.InvariantCulture.Clone();
                cultureInfo.NumberFormat.CurrencySymbol = "";
                s_Message = string.Format(cultureInfo, "{0}(s) of total value {1:C} was {2}", new object[] { as_Item, r_Amount, s_Actions[(int)ae_Action].ToLower() });
            }
            else
            {
                s_Message = string.Format("{0} {1:d2}: '{2}' was {3}", new object[] { as_Item, ai_Index, ak_ccTalkDevice.DeviceConfig.mk_CoinOrBillSettings[ai_Index].ms_Description, s_Actions[(int)ae_Action].ToLower() });
            }
            this.ReportNotification(s_Message);
        }

        /// <summary>
        /// Each of the six callbacks forwards to NotifyAction with a fixed action and the item
        /// label "Coin" or "Note".
        /// </summary>
        private void NotifyCoinEscrowed(int ai_CoinIndex, k_ccTalkDevice ak_ccTalkDevice)
        {
            this.NotifyAction(ai_CoinIndex, ak_ccTalkDevice, e_EscrowAction.Escrow, "Coin");
        }

        private void NotifyCoinAccepted(int ai_CoinIndex, k_ccTalkDevice ak_ccTalkDevice)
        {
            this.NotifyAction(ai_CoinIndex, ak_ccTalkDevice, e_EscrowAction.Accept, "Coin");
        }

        private void NotifyCoinRejected(int ai_CoinIndex, k_ccTalkDevice ak_ccTalkDevice)
        {
            this.NotifyAction(ai_CoinIndex, ak_ccTalkDevice, e_EscrowAction.Reject, "Coin");
        }

        private void NotifyNoteEscrowed(int ai_NoteIndex, k_ccTalkDevice ak_ccTalkDevice)
        {
            this.NotifyAction(ai_NoteIndex, ak_ccTalkDevice, e_EscrowAction.Escrow, "Note");
        }

        private void NotifyNoteAccepted(int ai_NoteIndex, k_ccTalkDevice ak_ccTalkDevice)
        {
            this.NotifyAction(ai_NoteIndex, ak_ccTalkDevice, e_EscrowAction.Accept, "Note");
        }

        private void NotifyNoteRejected(int ai_NoteIndex, k_ccTalkDevice ak_ccTalkDevice)
        {
            this.NotifyAction(ai_NoteIndex, ak_ccTalkDevice, e_EscrowAction.Reject, "Note");
        }
    }
}
