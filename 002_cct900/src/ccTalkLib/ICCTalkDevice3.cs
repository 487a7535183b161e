/*
 * Extends the COM interface with a PauseDevice property that can be read and set. It declares
 * again, with new, the eight methods of ICCTalkDevice2 in the same order, so those calls keep
 * their slots here, and PauseDevice's accessors follow them.
 */
using System;
using System.Runtime.InteropServices;

namespace ccTalkLib
{
    [ComImport()]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("EAB11DF8-5AE7-44C6-9A98-D56CAEA655D6")]
    public interface ICCTalkDevice3 : ICCTalkDevice2, ICCTalkDevice
    {
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.BStr)]
        new string GetCoinHtmlString([In] int Index);

        [DispId(2)]
        new bool IsImageTagAvailable([In] int Index);

        [DispId(3)]
        new bool IsCoinEnabled([In] int Index);

        [DispId(4)]
        [return: MarshalAs(UnmanagedType.BStr)]
        new string GetCoinDescription([In] int Index);

        [DispId(5)]
        [return: MarshalAs(UnmanagedType.BStr)]
        new string GetChannelHtmlString([In] int Index, [In] int DevID);

        [DispId(6)]
        new bool IsChannelImageTagAvailable([In] int Index, [In] int DevID);

        [DispId(7)]
        new bool IsChannelEnabled([In] int Index, [In] int DevID);

        [DispId(8)]
        [return: MarshalAs(UnmanagedType.BStr)]
        new string GetChannelDescription([In] int Index, [In] int DevID);

        /// <summary>
        /// The getter and setter take two slots, in the order written, and the setter's value goes
        /// in as an [In] argument.
        /// </summary>
        [DispId(0x60040000)]
        bool PauseDevice { get; [param: In] set; }
    }
}
