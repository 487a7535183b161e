using whCcTalkCommunication;

namespace cct900
{
    /// <summary>
    /// A ccTalk coin acceptor: its items are coins.
    /// </summary>
    public class k_ccTalkCoinSelector : k_ccTalkDevice
    {
        public k_ccTalkCoinSelector(k_cct900Settings.k_DeviceConfig ak_DeviceConfig) : base(ak_DeviceConfig)
        {
        }

        protected override void Notify(whItemEventType ae_Type, int ai_Index)
        {
            NotifyCoin(ae_Type, ai_Index);
        }
    }
}
