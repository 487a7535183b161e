// Stand-in for the device maker's ccTalk library (whCcTalkCommunication), which is not served:
// one simulated ccTalk coin acceptor, note validator or peripheral. The driver sets its channel
// inhibits, master inhibit and escrow mode, reads its event buffer and routes what it holds;
// whoever drives the simulation puts coins or notes in and unplugs or plugs the device. While
// unplugged every call from the driver times out, and plugging it back in starts it as from power
// up: every channel inhibited, nothing held, the event buffer empty.
using System;
using System.Collections.Generic;

namespace whCcTalkCommunication
{
    public class whCcTalkDevice
    {
        int mi_Inhibits;
        bool mb_MasterInhibit;
        bool mb_Escrow;
        readonly List<int> mk_Held = new List<int>();
        readonly List<whItemEvent> mk_Events = new List<whItemEvent>();

        public whCcTalkDevice(int ai_Address, whCcTalkCategory ae_Category, string as_Manufacturer, string as_SoftwareRevision)
        {
            Address = ai_Address;
            Category = ae_Category;
            Manufacturer = as_Manufacturer;
            SoftwareRevision = as_SoftwareRevision;
            Plug();
        }

        public int Address { get; }

        public whCcTalkCategory Category { get; }

        public string CategoryString
        {
            get { return Category.ToString(); }
        }

        public string Manufacturer { get; }

        public string SoftwareRevision { get; }

        public bool Plugged { get; private set; }

        public void Unplug()
        {
            lock (this)
            {
                Plugged = false;
            }
        }

        public void Plug()
        {
            lock (this)
            {
                mi_Inhibits = 0;
                mb_MasterInhibit = true;
                mb_Escrow = false;
                mk_Held.Clear();
                mk_Events.Clear();
                Plugged = true;
            }
        }

        /// <summary>
        /// A coin or note put in on a channel (1 to 16). The device rejects it when it is
        /// inhibited, when its channel is inhibited or outside 1 to 16; it holds it in escrow when
        /// escrow is on, and accepts it otherwise. An unplugged device takes nothing.
        /// </summary>
        public void Insert(int ai_Channel)
        {
            lock (this)
            {
                if (!Plugged)
                {
                    return;
                }
                whItemEventType e_Type = whItemEventType.Accepted;
                if (mb_MasterInhibit || ai_Channel < 1 || ai_Channel > 16 || (mi_Inhibits & (1 << (ai_Channel - 1))) == 0)
                {
                    e_Type = whItemEventType.Rejected;
                }
                else if (mb_Escrow)
                {
                    e_Type = whItemEventType.Escrowed;
                    mk_Held.Add(ai_Channel);
                }
                mk_Events.Add(new whItemEvent(ai_Channel, e_Type));
            }
        }

        /// <summary>
        /// Bit n enables channel n + 1.
        /// </summary>
        public void SetInhibits(int ai_EnabledChannels)
        {
            lock (this)
            {
                Answer();
                mi_Inhibits = ai_EnabledChannels;
            }
        }

        public void SetMasterInhibit(bool ab_Inhibit)
        {
            lock (this)
            {
                Answer();
                mb_MasterInhibit = ab_Inhibit;
            }
        }

        public void SetEscrow(bool ab_Escrow)
        {
            lock (this)
            {
                Answer();
                mb_Escrow = ab_Escrow;
            }
        }

        /// <summary>
        /// Returns the events since the last read and empties the buffer.
        /// </summary>
        public whItemEvent[] ReadEvents()
        {
            lock (this)
            {
                Answer();
                whItemEvent[] k_Events = mk_Events.ToArray();
                mk_Events.Clear();
                return k_Events;
            }
        }

        /// <summary>
        /// Sends every held item to the cash box (accept) or back to the customer.
        /// </summary>
        public void Route(bool ab_Accept)
        {
            lock (this)
            {
                Answer();
                mk_Held.Clear();
            }
        }

        void Answer()
        {
            if (!Plugged)
            {
                throw new TimeoutException("ccTalk device at address " + Address + " does not answer");
            }
        }
    }
}
