/*
 * Describes the IDispatch events that a native source raises, each found by its DispId from 10000
 * upward. FHidden hides the interface from type-library browsers.
 */
using System.Runtime.InteropServices;

namespace SiteKioskRuntimeLib
{
    [ComImport()]
    [Guid("C3B89A65-B6C1-4A62-A6B5-E9EC1062E114")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDispatchable)]
    public interface _IBounceSlideEvents
    {
        [DispId(10000)]
        void OnStart();

        [DispId(10001)]
        void OnStop();

        [DispId(10002)]
        void OnUpdatePosition([In] float af_Pos);
    }
}
