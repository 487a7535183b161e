/*
 * Declares the dispatch events that a native email job raises while sending. Progress comes as
 * current and maximum counts, and status text comes as a BSTR. The completion result of
 * OnSendComplete is marshalled as UnmanagedType.Error, an HRESULT carried in an int, together with
 * a message.
 */
using System.Runtime.InteropServices;

namespace SiteKioskRuntimeLib
{
    [ComImport()]
    [Guid("B1A0EA2A-03EF-4A74-94D7-B28B988DE994")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDispatchable)]
    public interface _IEmailJobEvents
    {
        [PreserveSig]
        [DispId(10000)]
        void OnProgressChange([In] int al_Cur, [In] int al_Max);

        [PreserveSig]
        [DispId(10001)]
        void OnStatusTextChange([MarshalAs(UnmanagedType.BStr), In] string abs_Msg);

        [PreserveSig]
        [DispId(10002)]
        void OnSendComplete([MarshalAs(UnmanagedType.Error), In] int ah_Res, [MarshalAs(UnmanagedType.BStr), In] string abs_Msg);
    }
}
