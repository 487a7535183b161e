using System.Runtime.InteropServices;
using DISPPARAMS = System.Runtime.InteropServices.ComTypes.DISPPARAMS;
using EXCEPINFO = System.Runtime.InteropServices.ComTypes.EXCEPINFO;

namespace SiteRemoteDll
{
    /// <summary>
    /// A script object's members by name and id (dispex.h). The methods stand in vtable order after
    /// IDispatch's, up to the last one that is called.
    /// </summary>
    [ComImport]
    [Guid("A6EF9860-C720-11d0-9337-00A0C90DCAA9")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDispatchEx
    {
        void GetDispID([MarshalAs(UnmanagedType.BStr)] string as_Name, uint aui_Flags, out int ai_DispId);

        void InvokeEx(int ai_DispId, uint aui_Lcid, uint aui_Flags, ref DISPPARAMS ak_Params, out object ak_Result, out EXCEPINFO ak_ExcepInfo, [MarshalAs(UnmanagedType.IUnknown)] object ak_Caller);

        void DeleteMemberByName([MarshalAs(UnmanagedType.BStr)] string as_Name, uint aui_Flags);

        void DeleteMemberByDispID(int ai_DispId);

        void GetMemberProperties(int ai_DispId, uint aui_FetchFlags, out uint aui_Properties);

        void GetMemberName(int ai_DispId, [MarshalAs(UnmanagedType.BStr)] out string as_Name);

        /// <summary>
        /// The member after ai_DispId (-1: the first one); at the end S_FALSE with DISPID_UNKNOWN.
        /// </summary>
        void GetNextDispID(uint aui_Flags, int ai_DispId, out int ai_NextDispId);
    }

    public enum fdexEnumeration : uint
    {
        fdexEnumAll = 2
    }

    public enum LocaleID : uint
    {
        LOCALE_NEUTRAL = 0
    }
}
