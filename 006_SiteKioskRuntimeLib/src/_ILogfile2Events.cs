/*
 * Declares the dispatch event that a native log source raises with a message. It passes a sequence
 * number, a local time with a UTC offset, type, level, facility and text. The last argument is an
 * optional by-reference VARIANT with a default value.
 */
using System;
using System.Runtime.InteropServices;

namespace SiteKioskRuntimeLib
{
    [ComImport()]
    [Guid("E50D3548-20B2-4D4F-B214-9355AA3B2DD5")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDispatchable)]
    public interface _ILogfile2Events
    {
        [PreserveSig]
        [DispId(10000)]
        void OnMessage([In] int al_SequenceNo, [In] DateTime ad_LocalTime, [In] short aw_UtcOffset, [In] short aw_Type, [In] short aw_Level, [MarshalAs(UnmanagedType.BStr), In] string abs_Facility, [MarshalAs(UnmanagedType.BStr), In] string abs_Text, [Optional, In, MarshalAs(UnmanagedType.Struct), DefaultParameterValue("")] ref object ak_Parameters_);
    }
}
