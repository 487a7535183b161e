/*
 * Declares the dispatch events of a native dial-up source. None of the four takes arguments, so a
 * handler learns only which event fired. PreserveSig marks each signature as exact, with no
 * implied HRESULT return.
 */
using System.Runtime.InteropServices;

namespace SiteKioskRuntimeLib
{
    [ComImport()]
    [Guid("3E1C0005-38EA-4FB2-86B5-BE91AD9166A8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDispatchable)]
    public interface _IDialupEvents
    {
        [PreserveSig]
        [DispId(10000)]
        void OnConnect();

        [PreserveSig]
        [DispId(10001)]
        void OnDisconnect();

        [PreserveSig]
        [DispId(10002)]
        void OnError();

        [PreserveSig]
        [DispId(10003)]
        void OnProgress();
    }
}
