/*
 * A separate dispatch interface for keyboard layout changes. Its DispId 10001 continues the
 * numbering used by _ILocaleManagerEvents.
 */
using System.Runtime.InteropServices;

namespace SiteKioskRuntimeLib
{
    [ComImport()]
    [Guid("B2D01C59-F915-4803-B00C-552919F0393C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDispatchable)]
    public interface _ILocaleManagerEvents2
    {
        [DispId(10001)]
        void OnKeyboardLayoutChange([In] int ah_KeyboardLayoutHandle);
    }
}
