/*
 * A third locale-manager event interface, which reports a hot key by name as a BSTR. Its DispId
 * 10002 follows the earlier two.
 */
using System.Runtime.InteropServices;

namespace SiteKioskRuntimeLib
{
    [ComImport()]
    [Guid("BCFE2F6B-8CE6-416B-9DF9-AAD665F79097")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDispatchable)]
    public interface _ILocaleManagerEvents3
    {
        [DispId(10002)]
        void OnHotKeyPressed([MarshalAs(UnmanagedType.BStr), In] string abs_Name);
    }
}
