/*
 * Handler for OnStatusTextChange, receiving the message as a .NET string.
 */
using System.Runtime.InteropServices;

namespace SiteKioskRuntimeLib
{
    [ComVisible(false)]
    public delegate void _IEmailJobEvents_OnStatusTextChangeEventHandler([MarshalAs(UnmanagedType.BStr), In] string abs_Msg);
}
