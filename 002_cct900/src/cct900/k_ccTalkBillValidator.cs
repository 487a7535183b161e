using whCcTalkCommunication;

namespace cct900
{
    /// <summary>
    /// A ccTalk note validator: its items are notes.
    /// </summary>
    public class k_ccTalkBillValidator : k_ccTalkDevice
    {
        public k_ccTalkBillValidator(k_cct900Settings.k_DeviceConfig ak_DeviceConfig) : base(ak_DeviceConfig)
        {
        }

        protected override void Notify(whItemEventType ae_Type, int ai_Index)
        {
            NotifyNote(ae_Type, ai_Index);
        }
    }
}
