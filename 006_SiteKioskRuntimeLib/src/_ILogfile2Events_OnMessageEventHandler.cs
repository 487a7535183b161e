/*
 * Handler delegate with the same parameters and marshalling as OnMessage. Its final object
 * parameter is passed by reference, matching the interface.
 */
using System;
using System.Runtime.InteropServices;

namespace SiteKioskRuntimeLib
{
    [ComVisible(false)]
    public delegate void _ILogfile2Events_OnMessageEventHandler([In] int al_SequenceNo, [In] DateTime ad_LocalTime, [In] short aw_UtcOffset, [In] short aw_Type, [In] short aw_Level, [MarshalAs(UnmanagedType.BStr), In] string abs_Facility, [MarshalAs(UnmanagedType.BStr), In] string abs_Text, [Optional, In, MarshalAs(UnmanagedType.Struct), DefaultParameterValue("")] ref object ak_Parameters_);
}
