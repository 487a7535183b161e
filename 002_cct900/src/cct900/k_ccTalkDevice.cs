using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows.Forms;
using whCcTalkCommunication;

namespace cct900
{
    /// <summary>
    /// Every notification carries a severity, so a receiver can filter by comparing the numeric
    /// level.
    /// </summary>
    public delegate void NotifyMessageDelegate( String as_Message, e_LogLevel ae_Level );
    public delegate void NotifyCoinAcceptedDelegate( int ai_CoinIndex, k_ccTalkDevice ak_ccTalkDevice );
    public delegate void NotifyCoinEscrowedDelegate( int ai_CoinIndex, k_ccTalkDevice ak_ccTalkDevice );
    public delegate void NotifyCoinRejectedDelegate( int ai_CoinIndex, k_ccTalkDevice ak_ccTalkDevice );
    public delegate void NotifyNoteAcceptedDelegate( int ai_NoteIndex, k_ccTalkDevice ak_ccTalkDevice );
    public delegate void NotifyNoteEscrowedDelegate( int ai_NoteIndex, k_ccTalkDevice ak_ccTalkDevice );
    public delegate void NotifyNoteRejectedDelegate( int ai_NoteIndex, k_ccTalkDevice ak_ccTalkDevice );
    public delegate void NotifyPeripheralsDelegate( whCcTalkCommunication.whSelPollResponse ae_PollResponse );

    /// <summary>
    /// Levels are spaced ten apart and ascend with severity, so "at least Warning" is a plain
    /// comparison (level &gt;= 30).
    /// </summary>
    public enum e_LogLevel : int
    {
        Noise      =  0,
        Debug      = 10,
        Info       = 20,
        Warning    = 30,
        Error      = 40,
        FatalError = 50,
    }

    /// <summary>
    /// One ccTalk device as the driver sees it: it finds the device at its configured address,
    /// sets it up from its configuration, reads its events and hands them on as the Notify*
    /// callbacks, with the channel as a 0-based index. The subclasses choose the coin or the note
    /// callbacks.
    /// </summary>
    public abstract class k_ccTalkDevice
    {
        public event NotifyMessageDelegate NotifyMessage;
        public event NotifyCoinAcceptedDelegate NotifyCoinAccepted;
        public event NotifyCoinEscrowedDelegate NotifyCoinEscrowed;
        public event NotifyCoinRejectedDelegate NotifyCoinRejected;
        public event NotifyNoteAcceptedDelegate NotifyNoteAccepted;
        public event NotifyNoteEscrowedDelegate NotifyNoteEscrowed;
        public event NotifyNoteRejectedDelegate NotifyNoteRejected;

        protected k_ccTalkDevice(k_cct900Settings.k_DeviceConfig ak_DeviceConfig)
        {
            DeviceConfig = ak_DeviceConfig;
        }

        public k_cct900Settings.k_DeviceConfig DeviceConfig { get; private set; }

        /// <summary>
        /// The driver tries a closed device again once this time has passed.
        /// </summary>
        public DateTime NextInitTime { get; set; }

        /// <summary>
        /// Failed Init calls since the last one that succeeded.
        /// </summary>
        public int InitRetryCount { get; private set; }

        /// <summary>
        /// Failed polls since the last one that succeeded.
        /// </summary>
        public int PollRetryCount { get; set; }

        /// <summary>
        /// The device on the bus; null while closed.
        /// </summary>
        public whCcTalkDevice Device { get; private set; }

        public bool IsOpen
        {
            get { return Device != null; }
        }

        /// <summary>
        /// Opens the device: it must answer at its address as a device of the configured category.
        /// Only channels that are enabled and available take money; escrow follows the
        /// configuration. The driver hands in all its devices, which share the bus.
        /// </summary>
        public bool Init(List<k_ccTalkDevice> ak_Devices)
        {
            whCcTalkDevice k_Device = whCcTalkBus.Find(DeviceConfig.mi_Address);
            try
            {
                if (k_Device == null || k_Device.Category != DeviceConfig.me_Category)
                {
                    throw new TimeoutException("No " + DeviceConfig.me_Category + " device answers at address " + DeviceConfig.mi_Address);
                }
                int i_Enabled = 0;
                for (int i = 0; i < DeviceConfig.mk_CoinOrBillSettings.Length; i++)
                {
                    if (DeviceConfig.mk_CoinOrBillSettings[i].mb_Enabled && DeviceConfig.mk_CoinOrBillSettings[i].mb_Available)
                    {
                        i_Enabled |= 1 << i;
                    }
                }
                k_Device.SetInhibits(i_Enabled);
                k_Device.SetEscrow(DeviceConfig.mb_EscrowEnabled);
                k_Device.SetMasterInhibit(false);
            }
            catch (TimeoutException k_Ex)
            {
                InitRetryCount++;
                Message(k_Ex.Message, e_LogLevel.Warning);
                return false;
            }
            Device = k_Device;
            InitRetryCount = 0;
            PollRetryCount = 0;
            return true;
        }

        /// <summary>
        /// Closes the device, inhibiting it first when it still answers, so it takes no money
        /// while nobody reads it.
        /// </summary>
        public void Exit()
        {
            if (Device == null)
            {
                return;
            }
            try
            {
                Device.SetMasterInhibit(true);
            }
            catch (TimeoutException)
            {
            }
            Device = null;
        }

        /// <summary>
        /// Reads the device's events and raises the escrowed or accepted callback for each item.
        /// False when the device does not answer.
        /// </summary>
        public bool PollDevice()
        {
            whItemEvent[] k_Events;
            try
            {
                k_Events = Device.ReadEvents();
            }
            catch (TimeoutException)
            {
                PollRetryCount++;
                return false;
            }
            PollRetryCount = 0;
            foreach (whItemEvent k_Event in k_Events)
            {
                if (k_Event.Type == whItemEventType.Rejected)
                {
                    // A rejected item never reached escrow or the cash box: only the log hears of
                    // it. The rejected callbacks report held items given back.
                    Message(DeviceConfig.me_Category + " on channel " + k_Event.Channel + " was rejected by the device", e_LogLevel.Info);
                    continue;
                }
                Notify(k_Event.Type, k_Event.Channel - 1);
            }
            return true;
        }

        /// <summary>
        /// Sends what the device holds in escrow to the cash box or back to the customer, then
        /// raises the accepted or rejected callback with the given index (-1: everything held).
        /// </summary>
        public void Route(bool ab_Accept, int ai_Index)
        {
            try
            {
                Device.Route(ab_Accept);
            }
            catch (TimeoutException k_Ex)
            {
                Message(k_Ex.Message, e_LogLevel.Error);
                return;
            }
            Notify(ab_Accept ? whItemEventType.Accepted : whItemEventType.Rejected, ai_Index);
        }

        /// <summary>
        /// Inhibits the whole device or lets it take money again. False when it does not answer.
        /// </summary>
        public bool SetPaused(bool ab_Paused)
        {
            try
            {
                Device.SetMasterInhibit(ab_Paused);
                return true;
            }
            catch (TimeoutException)
            {
                return false;
            }
        }

        protected abstract void Notify(whItemEventType ae_Type, int ai_Index);

        protected void NotifyCoin(whItemEventType ae_Type, int ai_Index)
        {
            switch (ae_Type)
            {
                case whItemEventType.Accepted: NotifyCoinAccepted?.Invoke(ai_Index, this); break;
                case whItemEventType.Escrowed: NotifyCoinEscrowed?.Invoke(ai_Index, this); break;
                case whItemEventType.Rejected: NotifyCoinRejected?.Invoke(ai_Index, this); break;
            }
        }

        protected void NotifyNote(whItemEventType ae_Type, int ai_Index)
        {
            switch (ae_Type)
            {
                case whItemEventType.Accepted: NotifyNoteAccepted?.Invoke(ai_Index, this); break;
                case whItemEventType.Escrowed: NotifyNoteEscrowed?.Invoke(ai_Index, this); break;
                case whItemEventType.Rejected: NotifyNoteRejected?.Invoke(ai_Index, this); break;
            }
        }

        void Message(String as_Message, e_LogLevel ae_Level)
        {
            NotifyMessage?.Invoke(as_Message, ae_Level);
        }
    }
}
