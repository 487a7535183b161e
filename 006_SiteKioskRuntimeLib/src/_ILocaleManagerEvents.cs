/*
 * Declares the dispatch event raised on a language change, carrying a language id as an int under
 * DispId 10000.
 */
using System.Runtime.InteropServices;

namespace SiteKioskRuntimeLib
{
    [ComImport()]
    [Guid("E241FB2D-8B39-4722-9D61-230E7C9F0116")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDispatchable)]
    public interface _ILocaleManagerEvents
    {
        [DispId(10000)]
        void OnLanguageChange([In] int al_LanguageID);
    }
}
