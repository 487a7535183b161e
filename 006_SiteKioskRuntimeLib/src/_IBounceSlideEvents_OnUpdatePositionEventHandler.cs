/*
 * Handler matching OnUpdatePosition, receiving the float position as passed.
 */
using System.Runtime.InteropServices;

namespace SiteKioskRuntimeLib
{
    [ComVisible(false)]
    public delegate void _IBounceSlideEvents_OnUpdatePositionEventHandler([In] float af_Pos);
}
