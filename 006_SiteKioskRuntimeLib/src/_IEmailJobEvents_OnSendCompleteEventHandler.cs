/*
 * Handler for OnSendComplete. The int result keeps the event's HRESULT marshalling and comes with
 * a message.
 */
using System.Runtime.InteropServices;

namespace SiteKioskRuntimeLib
{
    [ComVisible(false)]
    public delegate void _IEmailJobEvents_OnSendCompleteEventHandler([MarshalAs(UnmanagedType.Error), In] int ah_Res, [MarshalAs(UnmanagedType.BStr), In] string abs_Msg);
}
