/// <summary>
/// Reports whether an array has at least one element, throwing ArgumentNullException for a null
/// array instead of returning false.
/// </summary>
[global::System.Runtime.InteropServices.StructLayoutAttribute(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet=global::System.Runtime.InteropServices.CharSet.Auto)]
internal static class ArrayUtil {
    internal static bool HasElements<T>(T[] items
        ) {
        if (items == null) {
            throw new global::System.ArgumentNullException();
        }
        return (items.Length != 0);
    }
}
