/*
 * Declares a COM interface that a native object implements. Calls go through its vtable, and each
 * BStr result comes back as a managed string. The order of the members below fixes the slot each
 * call uses, so it must match the native interface.
 */
using System;
using System.Runtime.InteropServices;

namespace ccTalkLib
{
    /// <summary>
    /// Casting a COM object to this type asks it for the GUID below; an object that lacks it makes
    /// the cast fail.
    /// </summary>
    [ComImport()]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("907452E1-E985-415A-87CD-A6FE5185C93B")]
    public interface ICCTalkDevice2 : ICCTalkDevice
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

        [DispId(5)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetChannelHtmlString([In] int Index, [In] int DevID);

        [DispId(6)]
        bool IsChannelImageTagAvailable([In] int Index, [In] int DevID);

        [DispId(7)]
        bool IsChannelEnabled([In] int Index, [In] int DevID);

        [DispId(8)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetChannelDescription([In] int Index, [In] int DevID);
    }
}
