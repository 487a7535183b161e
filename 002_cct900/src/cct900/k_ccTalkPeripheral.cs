using whCcTalkCommunication;

namespace cct900
{
    /// <summary>
    /// A ccTalk peripheral on the same bus: it is opened, polled and paused like the others, but
    /// takes no money, so it raises no item callbacks.
    /// </summary>
    public class k_ccTalkPeripheral : k_ccTalkDevice
    {
        public k_ccTalkPeripheral(k_cct900Settings.k_DeviceConfig ak_DeviceConfig) : base(ak_DeviceConfig)
        {
        }

        protected override void Notify(whItemEventType ae_Type, int ai_Index)
        {
        }
    }
}
