/*
 * Declares the single dispatch event that a native HTTP post source raises when a post finishes.
 * It passes an int success value and a BSTR return value.
 */
using System.Runtime.InteropServices;

namespace SiteKioskRuntimeLib
{
    [ComImport()]
    [Guid("2D8E657B-5511-4082-8528-4EDE8BCB8D5D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDispatchable)]
    public interface _IHTTPPostEvents
    {
        [DispId(10000)]
        void OnPostComplete([In] int Success, [MarshalAs(UnmanagedType.BStr), In] string ReturnValue);
    }
}
