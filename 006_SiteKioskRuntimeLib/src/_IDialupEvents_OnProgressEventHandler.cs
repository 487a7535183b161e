/*
 * Parameterless handler for OnProgress, which carries no progress values.
 */
using System.Runtime.InteropServices;

namespace SiteKioskRuntimeLib
{
    [ComVisible(false)]
    public delegate void _IDialupEvents_OnProgressEventHandler();
}
