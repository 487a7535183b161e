// Stand-in for the cash host's ccTalkLib type library: the first coin-information interface,
// whose four members ICCTalkDevice2 declares again before its own; nothing calls them through it.
namespace ccTalkLib
{
    public interface ICCTalkDevice
    {
    }
}
