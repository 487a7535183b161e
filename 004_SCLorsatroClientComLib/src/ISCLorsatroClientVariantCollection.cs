/*
 * Wraps a read-only COM collection of VARIANT values with a count, an indexer and enumeration, so
 * managed code can use foreach over it.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace SCLorsatroClientComLib;

[ComImport,
 TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable),
 Guid("532B0044-7AB8-43DF-A3E4-1FE4F40332F0")]
public interface ISCLorsatroClientVariantCollection : IEnumerable
{
    [DispId(1)]
    int Count
    {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;
    }

    /// <summary>
    /// DispId -4 is the standard new-enum ID. The custom marshaler turns the returned IEnumVARIANT
    /// into a managed IEnumerator.
    /// </summary>
    [DispId(-4)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.CustomMarshaler, 
        MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    new IEnumerator GetEnumerator();

    /// <summary>
    /// DispId 0 makes the indexer the default member. UnmanagedType.Struct returns each item as a
    /// VARIANT converted to object.
    /// </summary>
    [DispId(0)]
    object this[[In] int Index]
    {
        [DispId(0)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        get;
    }
}
