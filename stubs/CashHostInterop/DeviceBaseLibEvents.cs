// Stand-in for the cash host's DeviceBaseLib type library: the two event interfaces that k_cct900
// names as its COM source interfaces. Their ids are not known; only the members are declared.
using System.Runtime.InteropServices;

namespace DeviceBaseLib
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _ISiteCashMonetaryDeviceEvents
    {
        void OnInpayment([In, MarshalAs(UnmanagedType.Currency)] decimal amount);
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _ISiteCashEscrowDeviceEvents
    {
        void OnEscrowed([In, MarshalAs(UnmanagedType.Currency)] decimal amount);
    }
}
