/*
 * Extends the first client interface with one more method, LoadString, which takes both a string
 * ID and a language. Every inherited member is declared again, with the same DispId and in the
 * same order, because a ComImport interface builds its vtable only from its own declarations and
 * not from its base interface. The new method must stay after them. Inserting or reordering
 * members would shift the vtable slots, and calls would then reach the wrong unmanaged method.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace SCLorsatroClientComLib;

/// <summary>
/// This Guid differs from the base interface's only in its last digit. Each is therefore a separate
/// COM interface ID, and the unmanaged object must implement each one for a cast to it to succeed.
/// </summary>
[ComImport,
 TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable),
 Guid("687543B7-BADA-4334-B275-2529CB2FD6F1")]
public interface ISCLorsatroClientCom2 : ISCLorsatroClientCom
{
    [DispId(1)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    double CurrentCredit([In][MarshalAs(UnmanagedType.BStr)] string abs_Ip);

    [DispId(2)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.BStr)]
    string LoadErrorString([In] int ai_Id);

    [DispId(3)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    double BasicPrice();

    [DispId(4)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    int SCGetServerIntervall();

    [DispId(5)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    bool IsConnected();

    [DispId(50)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void Init();

    [DispId(51)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    int LoginCode([In][MarshalAs(UnmanagedType.BStr)] string abs_Code, [In][MarshalAs(UnmanagedType.BStr)] string abs_Ip);

    [DispId(52)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    bool Logout([In][MarshalAs(UnmanagedType.BStr)] string abs_Ip);

    [DispId(53)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    bool UpdateCredit([In] double ad_NewValue, [In][MarshalAs(UnmanagedType.BStr)] string abs_Ip);

    [DispId(54)]
    object LocaleManager
    {
        [DispId(54)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        get;
    }

    [DispId(55)]
    [IndexerName("UserMAC")]
    string this [[In][MarshalAs(UnmanagedType.BStr)] string abs_Ip]
    {
        [DispId(55)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get;
    }

    [DispId(56)]
    object Config
    {
        [DispId(56)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        get;
    }

    [DispId(57)]
    string News
    {
        [DispId(57)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get;
    }

    [DispId(58)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    int LoginUser([In][MarshalAs(UnmanagedType.BStr)] string abs_Name, [In][MarshalAs(UnmanagedType.BStr)] string abs_Pwd, [In][MarshalAs(UnmanagedType.BStr)] string abs_Ip);

    [DispId(60)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void ReActivate();

    [DispId(61)]
    bool FreePasswordLoginEnabled
    {
        [DispId(61)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;
    }

    [DispId(62)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    int LoginWithFreePassword([In][MarshalAs(UnmanagedType.BStr)] string abs_Pwd, [In][MarshalAs(UnmanagedType.BStr)] string abs_Ip);

    [DispId(63)]
    bool CodeLoginEnabled
    {
        [DispId(63)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;
    }

    [DispId(64)]
    bool UserLoginEnabled
    {
        [DispId(64)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;
    }

    /// <summary>
    /// DispId 6 is not used by any member above, so late-bound callers reach this method by ID
    /// without clashing. Unlike the locale manager's LoadString, it takes a signed int ID plus an
    /// int language.
    /// </summary>
    [DispId(6)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.BStr)]
    string LoadString([In] int ai_Id, [In] int ai_Language);
}
