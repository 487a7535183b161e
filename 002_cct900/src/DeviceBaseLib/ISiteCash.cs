/*
 * Declares COM interfaces through which .NET code drives native cash-handling devices: setup,
 * activation, polling and shutdown of a device; money handling with trial debits, change payout
 * and a pull mode; escrow slots to accept or reject; access checks; stored settings with XML load
 * and save; and session settings read by dispatch id. Each interface is bound by its Guid and
 * called through vtable slots in declaration order, so members must not be reordered. Each derived
 * interface restates its base's members first. Because no method uses PreserveSig, a failing
 * HRESULT surfaces as a COMException and the declared return value is the COM retval.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DeviceBaseLib
{
    /// <summary>
    /// Extends ISiteCashDevice by one method. The base members are restated in the same order
    /// because a .NET COM import does not place inherited interface methods in the derived vtable,
    /// and ShowConfigDialog2 only reaches the right slot if it follows MayDisplayUI's setter.
    /// </summary>
    [ComImport]
    [Guid("4C3662F2-E692-427F-B751-0CFFE93441A6")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeLibType(TypeLibTypeFlags.FOleAutomation)]
    public interface ISiteCashDevice2 : ISiteCashDevice
    {
        /// <summary>
        /// pHostingAccount and pLogfile travel as raw IUnknown pointers, and the window handle is
        /// passed as a 32-bit int.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Init([MarshalAs(UnmanagedType.IUnknown), In] object pHostingAccount, [MarshalAs(UnmanagedType.IUnknown), In] object pLogfile, [In] int hMainWnd);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ShutDown();
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Activate();
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Deactivate();
        /// <summary>
        /// DateTime marshals as an OLE Automation DATE, a double counting days from that format's
        /// epoch, so the value keeps only the precision that format holds.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Poll([In] DateTime CurDateTime);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string StringFromErrorCode([In] int iErrCode);
        /// <summary>
        /// The trailing VARIANT is marked optional, so callers may leave it out.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ShowConfigDialog([In] int hParentWnd, [MarshalAs(UnmanagedType.BStr), In] string sCurrency, [In] int iDigits, [In] int iSymPlacement, [MarshalAs(UnmanagedType.Struct), In, Optional] object av_SiteCash_);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void LogoffButtonPressed();
        /// <summary>
        /// Each read-only property takes one getter slot. The DispIds match those in
        /// ISiteCashDevice, so both declarations describe the same members.
        /// </summary>
        [DispId(0x60020008)]
        string HtmlDialogSnippet { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(0x60020009)]
        object ExternalDispatch { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(0x6002000a)]
        string ScriptDeviceName { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(0x6002000b)]
        string DeviceName { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(0x6002000c)]
        int DeviceType { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(0x6002000d)]
        bool Active { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(0x6002000e)]
        int ErrorCode { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(0x6002000f)]
        int DeviceIcon { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(0x60020010)]
        object SessionSettings { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.IUnknown)] get; }
        /// <summary>
        /// This is the only writable property here, so it takes two slots in order: getter, then
        /// setter.
        /// </summary>
        [DispId(0x60020011)]
        bool MayDisplayUI { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        /// <summary>
        /// This is the one slot added after all base slots. The first object goes as IDispatch, so
        /// it can be called late-bound, while the second is a plain IUnknown.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ShowConfigDialog2([In] int hParentWnd, [MarshalAs(UnmanagedType.IDispatch), In] object ak_CurrencyFormatter_, [MarshalAs(UnmanagedType.IUnknown), In] object ak_SiteCash_);
    }

    /// <summary>
    /// Base device contract. Its member order also fixes the first slots of ISiteCashDevice2, so
    /// any change here must be mirrored there.
    /// </summary>
    [ComImport]
    [TypeLibType(TypeLibTypeFlags.FOleAutomation)]
    [Guid("CD02F2F5-D343-4984-B399-69A44EF9B19D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISiteCashDevice
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Init([MarshalAs(UnmanagedType.IUnknown), In] object pHostingAccount, [MarshalAs(UnmanagedType.IUnknown), In] object pLogfile, [In] int hMainWnd);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ShutDown();
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Activate();
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Deactivate();
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Poll([In] DateTime CurDateTime);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string StringFromErrorCode([In] int iErrCode);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ShowConfigDialog([In] int hParentWnd, [MarshalAs(UnmanagedType.BStr), In] string sCurrency, [In] int iDigits, [In] int iSymPlacement, [MarshalAs(UnmanagedType.Struct), In, Optional] object av_SiteCash_);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void LogoffButtonPressed();
        [DispId(0x60020008)]
        string HtmlDialogSnippet { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(0x60020009)]
        object ExternalDispatch { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(0x6002000a)]
        string ScriptDeviceName { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(0x6002000b)]
        string DeviceName { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(0x6002000c)]
        int DeviceType { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(0x6002000d)]
        bool Active { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(0x6002000e)]
        int ErrorCode { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(0x6002000f)]
        int DeviceIcon { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(0x60020010)]
        object SessionSettings { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.IUnknown)] get; }
        [DispId(0x60020011)]
        bool MayDisplayUI { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
    }

    /// <summary>
    /// Adds no members of its own. It restates ISiteCashMonetaryDevice in identical order, so the
    /// same vtable layout is reached through this Guid.
    /// </summary>
    [ComImport]
    [Guid("1C105C52-8B1A-4A8E-9511-9B3FB3B7D20B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeLibType(TypeLibTypeFlags.FOleAutomation)]
    public interface ISiteCashECashMonetaryDevice : ISiteCashMonetaryDevice
    {
        /// <summary>
        /// Currency marshalling sends a decimal as a 64-bit integer scaled by 10000, so 2.50
        /// crosses as 25000. Only four decimal places can be carried, and amounts outside that
        /// range fail to convert.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void DebitTrial([In, MarshalAs(UnmanagedType.Currency)] decimal amount);
        /// <summary>
        /// The argument and the result both use the same scaled currency form.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Currency)]
        decimal CheckChange([In, MarshalAs(UnmanagedType.Currency)] decimal amount);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void PayOutChange([In, MarshalAs(UnmanagedType.Currency)] decimal amount);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void EnterPullMode([In, MarshalAs(UnmanagedType.Currency)] decimal amount);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ExitPullMode([In] bool avb_EatMoney);
        /// <summary>
        /// These read-only amounts come back as currency values with four decimal places.
        /// </summary>
        [DispId(0x60020005)]
        decimal MoneyBeingInLimbo { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Currency)] get; }
        [DispId(0x60020006)]
        decimal AvailablePullMoney { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Currency)] get; }
        [DispId(0x60020007)]
        bool Volatile { [MethodImpl(MethodImplOptions.InternalCall)] get; }
    }

    /// <summary>
    /// Base money interface. ISiteCashECashMonetaryDevice repeats these members, so the two
    /// declarations must stay in step.
    /// </summary>
    [Guid("E87B3AEF-D8E6-4F63-99F9-EF91C1DDBBF7")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeLibType(TypeLibTypeFlags.FOleAutomation)]
    [ComImport]
    public interface ISiteCashMonetaryDevice
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void DebitTrial([In, MarshalAs(UnmanagedType.Currency)] decimal amount);
        [return: MarshalAs(UnmanagedType.Currency)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        decimal CheckChange([In, MarshalAs(UnmanagedType.Currency)] decimal amount);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void PayOutChange([In, MarshalAs(UnmanagedType.Currency)] decimal amount);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void EnterPullMode([In, MarshalAs(UnmanagedType.Currency)] decimal amount);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ExitPullMode([In] bool avb_EatMoney);
        [DispId(0x60020005)]
        decimal MoneyBeingInLimbo { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Currency)] get; }
        [DispId(0x60020006)]
        decimal AvailablePullMoney { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Currency)] get; }
        [DispId(0x60020007)]
        bool Volatile { [MethodImpl(MethodImplOptions.InternalCall)] get; }
    }

    /// <summary>
    /// The slot order is LoadDefaultSettings, then Enabled's getter and setter, then BasePath's
    /// getter and setter.
    /// </summary>
    [Guid("1B78EDA0-06BC-4209-A5E4-685A4F5B9078")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeLibType(TypeLibTypeFlags.FOleAutomation)]
    [ComImport]
    public interface ISiteCashDeviceData
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void LoadDefaultSettings();
        [DispId(0x60020001)]
        bool Enabled { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        /// <summary>
        /// The path crosses as a BSTR in both directions.
        /// </summary>
        [DispId(0x60020003)]
        string BasePath { 
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)] 
            get; 
            [MethodImpl(MethodImplOptions.InternalCall)] 
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set; 
        }
    }

    /// <summary>
    /// Restates the base's five slots first, then adds Load and Save. Both take an object passed as
    /// IDispatch.
    /// </summary>
    [Guid("1317B559-337E-4DFF-999A-4EF72CD2F816")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeLibType(TypeLibTypeFlags.FOleAutomation)]
    [ComImport]
    public interface ISiteCashDeviceDataXML : ISiteCashDeviceData
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void LoadDefaultSettings();
        [DispId(0x60020001)]
        bool Enabled { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        [DispId(0x60020003)]
        string BasePath { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Load([MarshalAs(UnmanagedType.IDispatch), In] object ak_XMLDOMNode_);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Save([MarshalAs(UnmanagedType.IDispatch), In] object ak_XMLDOMNode_);
    }

    /// <summary>
    /// The four flags and counts are read-only. Accept, Reject and GetCoinValue address one slot by
    /// number, while AcceptAll and RejectAll act without one.
    /// </summary>
    [Guid("209E3211-954D-4A13-811E-559926121A2D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeLibType(TypeLibTypeFlags.FOleAutomation)]
    [ComImport]
    public interface ISiteCashEscrowDevice
    {
        [DispId(0x60020000)]
        bool EscrowEnabled { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(0x60020001)]
        bool SingleReturn { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(0x60020002)]
        bool SequentialReturn { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(0x60020003)]
        int CoinCount { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Accept([In] int al_SlotNumber);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void AcceptAll();
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Reject([In] int al_SlotNumber);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void RejectAll();
        /// <summary>
        /// The coin value returns in the scaled currency form, with four decimal places.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Currency)]
        decimal GetCoinValue([In] int al_SlotNumber);
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("756E29E6-A3C3-4F76-83A5-469E72B1D5EF")]
    [TypeLibType(TypeLibTypeFlags.FOleAutomation)]
    [ComImport]
    public interface ISiteCashAccessControlDevice
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void CheckAccess([In] int type);
        /// <summary>
        /// The flag is the COM retval, while the seconds value comes back through the out
        /// parameter.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool GetTimeInfo(out int ai_Seconds_);
    }

    /// <summary>
    /// Declared dual and dispatchable with no InterfaceType, so it defaults to a dual interface.
    /// Each member has a fixed DispId from 1 to 10 for late-bound lookup. The two URL members
    /// return IDispatch objects, and the rest return VARIANTs of any type, so callers must check
    /// what they hold.
    /// </summary>
    [Guid("539CA849-D343-461B-B82E-A456D0D9E229")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    [ComImport]
    public interface ISiteCashSessionSettings
    {
        [DispId(1)]
        object AllowedURLs { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(2)]
        object ForbiddenURLs { [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(3)]
        object Homepage { [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] [return: MarshalAs(UnmanagedType.Struct)] get; }
        [DispId(4)]
        object LogoffButton { [MethodImpl(MethodImplOptions.InternalCall), DispId(4)] [return: MarshalAs(UnmanagedType.Struct)] get; }
        [DispId(5)]
        object CustomerDateOfBirth { [MethodImpl(MethodImplOptions.InternalCall), DispId(5)] [return: MarshalAs(UnmanagedType.Struct)] get; }
        [DispId(6)]
        object Email { [MethodImpl(MethodImplOptions.InternalCall), DispId(6)] [return: MarshalAs(UnmanagedType.Struct)] get; }
        [DispId(7)]
        object Firstname { [MethodImpl(MethodImplOptions.InternalCall), DispId(7)] [return: MarshalAs(UnmanagedType.Struct)] get; }
        [DispId(8)]
        object Lastname { [MethodImpl(MethodImplOptions.InternalCall), DispId(8)] [return: MarshalAs(UnmanagedType.Struct)] get; }
        [DispId(9)]
        object POPServer { [MethodImpl(MethodImplOptions.InternalCall), DispId(9)] [return: MarshalAs(UnmanagedType.Struct)] get; }
        [DispId(10)]
        object POPPassword { [MethodImpl(MethodImplOptions.InternalCall), DispId(10)] [return: MarshalAs(UnmanagedType.Struct)] get; }
    }

}
