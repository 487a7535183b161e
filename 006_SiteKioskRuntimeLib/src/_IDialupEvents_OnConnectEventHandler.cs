/*
 * Parameterless handler for OnConnect; ComVisible(false) hides it from COM.
 */
using System.Runtime.InteropServices;

namespace SiteKioskRuntimeLib
{
    [ComVisible(false)]
    public delegate void _IDialupEvents_OnConnectEventHandler();
}
