// Stand-in for the device maker's ccTalk library (whCcTalkCommunication), which is not served:
// the kinds of device on a ccTalk bus and the items a device reports.
namespace whCcTalkCommunication
{
    public enum whCcTalkCategory
    {
        Unknown,
        Coin,
        Note,
        Peripheral
    }

    /// <summary>
    /// Named only by the driver's NotifyPeripheralsDelegate, which nothing raises.
    /// </summary>
    public enum whSelPollResponse
    {
    }

    /// <summary>
    /// What happened to an item (coin or note) that was put into a device.
    /// </summary>
    public enum whItemEventType
    {
        Accepted,
        Escrowed,
        Rejected
    }

    /// <summary>
    /// One entry of a device's event buffer: the channel (1 to 16) and what happened to the item.
    /// </summary>
    public struct whItemEvent
    {
        public int Channel;
        public whItemEventType Type;

        public whItemEvent(int ai_Channel, whItemEventType ae_Type)
        {
            Channel = ai_Channel;
            Type = ae_Type;
        }
    }
}
