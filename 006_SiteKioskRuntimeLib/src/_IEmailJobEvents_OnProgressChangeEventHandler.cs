/*
 * Handler for OnProgressChange, given the current and maximum counts.
 */
using System.Runtime.InteropServices;

namespace SiteKioskRuntimeLib
{
    [ComVisible(false)]
    public delegate void _IEmailJobEvents_OnProgressChangeEventHandler([In] int al_Cur, [In] int al_Max);
}
