// Stand-in for the cash host's ccTalkLib type library: the first coin-information interface,
// whose four members ICCTalkDevice2 repeats before its own. Its ids are not known.
using System.Runtime.InteropServices;

namespace ccTalkLib
{
    public interface ICCTalkDevice
    {
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetCoinHtmlString([In] int Index);

        [DispId(2)]
        bool IsImageTagAvailable([In] int Index);

        [DispId(3)]
        bool IsCoinEnabled([In] int Index);

        [DispId(4)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetCoinDescription([In] int Index);
    }
}
