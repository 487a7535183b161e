// Stand-in for the device maker's ccTalk library (whCcTalkCommunication), which is not served:
// the simulated ccTalk bus, one line shared by every device of the process. No serial port is
// opened; a device answers at its address while it is plugged in.
using System.Collections.Generic;

namespace whCcTalkCommunication
{
    public static class whCcTalkBus
    {
        static readonly Dictionary<int, whCcTalkDevice> mk_Devices = new Dictionary<int, whCcTalkDevice>();

        /// <summary>
        /// Puts a device on the line at its address, in place of any device that was there.
        /// </summary>
        public static void Attach(whCcTalkDevice ak_Device)
        {
            lock (mk_Devices)
            {
                mk_Devices[ak_Device.Address] = ak_Device;
            }
        }

        /// <summary>
        /// The device that answers at the address, or null when none is attached and plugged in.
        /// </summary>
        public static whCcTalkDevice Find(int ai_Address)
        {
            whCcTalkDevice k_Device;
            lock (mk_Devices)
            {
                mk_Devices.TryGetValue(ai_Address, out k_Device);
            }
            return k_Device != null && k_Device.Plugged ? k_Device : null;
        }
    }
}
