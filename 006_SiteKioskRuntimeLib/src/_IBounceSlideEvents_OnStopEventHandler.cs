/*
 * Parameterless handler for OnStop events; ComVisible(false) hides it from COM.
 */
using System.Runtime.InteropServices;

namespace SiteKioskRuntimeLib
{
    [ComVisible(false)]
    public delegate void _IBounceSlideEvents_OnStopEventHandler();
}
