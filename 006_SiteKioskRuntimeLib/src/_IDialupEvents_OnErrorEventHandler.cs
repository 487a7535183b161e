/*
 * Parameterless handler for OnError, which carries no error detail.
 */
using System.Runtime.InteropServices;

namespace SiteKioskRuntimeLib
{
    [ComVisible(false)]
    public delegate void _IDialupEvents_OnErrorEventHandler();
}
