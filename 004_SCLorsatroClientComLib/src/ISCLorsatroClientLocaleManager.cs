/*
 * Describes the locale object that the client interface hands out through LocaleManager. It offers
 * a read-write current language, a collection of languages returned as IDispatch, and lookups of a
 * string or a language name by unsigned numeric ID. FNonExtensible tells late-bound callers that
 * no members exist beyond these.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace SCLorsatroClientComLib;

[ComImport,
 TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable),
 Guid("5BC6E672-4CEA-4CD7-B648-C22663186340")]
public interface ISCLorsatroClientLocaleManager
{
    [DispId(1)]
    uint CurrentLanguage
    {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;

        // The getter and setter share DispId 1 because IDispatch tells them apart as property-get
        // versus property-put.
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [param: In]
        set;
    }

    [DispId(2)]
    object Languages
    {
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        get;
    }

    [DispId(50)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.BStr)]
    string LoadString([In] uint adw_StringID);

    [DispId(51)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.BStr)]
    string GetName([In] uint adw_LangID);

    [DispId(52)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.BStr)]
    string GetEnglishName([In] uint adw_LangID);
}
