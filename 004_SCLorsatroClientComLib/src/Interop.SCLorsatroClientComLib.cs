/*
 * Declares managed bindings for a COM component whose operations mostly take a client IP string:
 * login by code, by user name or by free password, logout, credit reading and updating, localized
 * strings and news. Every member is an extern stub that the runtime forwards to the COM object by
 * DispId through IDispatch, so each signature and DispId must match the component's type library.
 * Creating SCLorsatroClientComClass instantiates the registered component by its class GUID. Two
 * dispinterfaces describe callbacks the component fires, and the class exposes those of
 * _ISCLorsatroClientComEvents as .NET events typed by the two delegates.
 */
namespace SCLorsatroClientComLib
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Outgoing callback interface: the component calls these methods on a sink, and the runtime
    /// turns each call into a raise of the matching .NET event on SCLorsatroClientComClass. The
    /// GUID identifies the connection point, so it must stay equal to the component's.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("E754722C-1CBC-4A94-8389-C121D80D2A10")]
    [TypeLibTypeAttribute(TypeLibTypeFlags.FDispatchable)]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _ISCLorsatroClientComEvents
    {
        /// <summary>
        /// DispId 10000 is how the component addresses this callback; the news text arrives as a
        /// BSTR and reaches handlers as a managed string.
        /// </summary>
        [PreserveSig()]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispId(10000)]
        void OnNewsReceived([In()] [MarshalAs(UnmanagedType.BStr)] string as_News);
        
        /// <summary>
        /// Fired by DispId 10001 with the client IP string, which handlers of OnSessionEnd receive
        /// unchanged.
        /// </summary>
        [PreserveSig()]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispId(10001)]
        void OnSessionEnd([In()] [MarshalAs(UnmanagedType.BStr)] string as_ClientIp);
    }
    
    /// <summary>
    /// The handler signature must mirror OnNewsReceived in the event interface, because the runtime
    /// builds the sink from it. ComVisible(false) keeps the delegate out of any exported type
    /// library.
    /// </summary>
    [ComVisibleAttribute(false)]
    public delegate void _ISCLorsatroClientComEvents_OnNewsReceivedEventHandler([In()] [MarshalAs(UnmanagedType.BStr)] string as_News);
    
    [ComVisibleAttribute(false)]
    public delegate void _ISCLorsatroClientComEvents_OnSessionEndEventHandler([In()] [MarshalAs(UnmanagedType.BStr)] string as_ClientIp);
    
    /// <summary>
    /// A separate callback interface that is not named in the ComSourceInterfaces list below, so
    /// SCLorsatroClientComClass raises no .NET event for it.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("6EEE0530-4BE8-487F-82EC-29FA27578EE0")]
    [TypeLibTypeAttribute(TypeLibTypeFlags.FDispatchable)]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _ISCLorsatroClientLocaleManagerEvents
    {
        
        /// <summary>
        /// Carries no arguments, only the notification itself, and unlike the callbacks above it
        /// lacks PreserveSig.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispId(10000)]
        void OnLanguageChanged();
    }
    
    /// <summary>
    /// ComImport plus the GUID make new SCLorsatroClientComClass() create the registered COM object
    /// by that CLSID, and creation throws a COMException if the class is not registered. The
    /// ComSourceInterfaces string is a null-separated list ended by a double null; here it names
    /// one event interface, which is what wires OnNewsReceived and OnSessionEnd below.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("E6C19B37-C3DB-45DB-90A0-4ABDA91A0910")]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    [TypeLibTypeAttribute(TypeLibTypeFlags.FCanCreate)]
    [ComSourceInterfacesAttribute("SCLorsatroClientComLib._ISCLorsatroClientComEvents\0\0")]
    public class SCLorsatroClientComClass : ISCLorsatroClientCom2, SCLorsatroClientCom, _ISCLorsatroClientComEvents_Event, ISCLorsatroClientCom
    {
        
        /// <summary>
        /// The IP is passed as a BSTR, and the double returned is whatever the component reports
        /// for that IP.
        /// </summary>
        [DispId(1)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern double CurrentCredit([In()] [MarshalAs(UnmanagedType.BStr)] string abs_Ip);
        
        [DispId(2)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string LoadErrorString([In()] int ai_Id);
        
        [DispId(3)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern double BasicPrice();
        
        [DispId(4)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern int SCGetServerIntervall();
        
        [DispId(5)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern bool IsConnected();
        
        /// <summary>
        /// Returns nothing, so a failure surfaces only as a COMException from the dispatch call,
        /// not as a result value.
        /// </summary>
        [DispId(50)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void Init();
        
        /// <summary>
        /// Returns an int status from the component rather than a bool; LoginUser and
        /// LoginWithFreePassword follow the same pattern, while Logout and UpdateCredit return
        /// bool.
        /// </summary>
        [DispId(51)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern int LoginCode([In()] [MarshalAs(UnmanagedType.BStr)] string abs_Code, [In()] [MarshalAs(UnmanagedType.BStr)] string abs_Ip);
        
        [DispId(52)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern bool Logout([In()] [MarshalAs(UnmanagedType.BStr)] string abs_Ip);
        
        [DispId(53)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern bool UpdateCredit([In()] double ad_NewValue, [In()] [MarshalAs(UnmanagedType.BStr)] string abs_Ip);
        
        /// <summary>
        /// Returned as IDispatch and typed object, so callers reach its members late-bound, for
        /// example through dynamic or reflection; Config below works the same way.
        /// </summary>
        [DispId(54)]
        public virtual extern object LocaleManager
        {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }
        
        /// <summary>
        /// IndexerName makes this indexer appear as a property named UserMAC in metadata, while C#
        /// callers write obj[ip] and get back the BSTR the component returns for that IP.
        /// </summary>
        [DispId(55)]
        [IndexerName("UserMAC")]
        public virtual extern string this[[In()] [MarshalAs(UnmanagedType.BStr)] string abs_Ip]
        {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        [DispId(56)]
        public virtual extern object Config
        {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }
        
        /// <summary>
        /// Read-only; each get is a new dispatch call to the component rather than a cached value.
        /// </summary>
        [DispId(57)]
        public virtual extern string News
        {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// Takes the name, password and IP as three separate BSTRs in that order; swapping
        /// arguments is not caught here, since all three are strings.
        /// </summary>
        [DispId(58)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern int LoginUser([In()] [MarshalAs(UnmanagedType.BStr)] string abs_Name, [In()] [MarshalAs(UnmanagedType.BStr)] string abs_Pwd, [In()] [MarshalAs(UnmanagedType.BStr)] string abs_Ip);
        
        [DispId(60)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void ReActivate();
        
        /// <summary>
        /// This flag and the two below are read-only, and their values come from the component on
        /// each get.
        /// </summary>
        [DispId(61)]
        public virtual extern bool FreePasswordLoginEnabled
        {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(62)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern int LoginWithFreePassword([In()] [MarshalAs(UnmanagedType.BStr)] string abs_Pwd, [In()] [MarshalAs(UnmanagedType.BStr)] string abs_Ip);
        
        [DispId(63)]
        public virtual extern bool CodeLoginEnabled
        {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(64)]
        public virtual extern bool UserLoginEnabled
        {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Takes a language number as well as a string id, unlike LoadErrorString. Both ints are
        /// passed through unchanged.
        /// </summary>
        [DispId(6)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string LoadString([In()] int ai_Id, [In()] int ai_Language);
        
        /// <summary>
        /// These explicit members serve callers that hold the object as ISCLorsatroClientCom; they
        /// reach the same native methods as the public members above.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern double ISCLorsatroClientCom.CurrentCredit([In()] [MarshalAs(UnmanagedType.BStr)] string abs_Ip);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        extern string ISCLorsatroClientCom.LoadErrorString([In()] int ai_Id);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern double ISCLorsatroClientCom.BasicPrice();
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern int ISCLorsatroClientCom.SCGetServerIntervall();
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern bool ISCLorsatroClientCom.IsConnected();
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern void ISCLorsatroClientCom.Init();
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern int ISCLorsatroClientCom.LoginCode([In()] [MarshalAs(UnmanagedType.BStr)] string abs_Code, [In()] [MarshalAs(UnmanagedType.BStr)] string abs_Ip);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern bool ISCLorsatroClientCom.Logout([In()] [MarshalAs(UnmanagedType.BStr)] string abs_Ip);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern bool ISCLorsatroClientCom.UpdateCredit([In()] double ad_NewValue, [In()] [MarshalAs(UnmanagedType.BStr)] string abs_Ip);
        
        extern object ISCLorsatroClientCom.LocaleManager
        {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }
        
        extern string ISCLorsatroClientCom.this[[In()] [MarshalAs(UnmanagedType.BStr)] string abs_Ip]
        {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        extern object ISCLorsatroClientCom.Config
        {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }
        
        extern string ISCLorsatroClientCom.News
        {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern int ISCLorsatroClientCom.LoginUser([In()] [MarshalAs(UnmanagedType.BStr)] string abs_Name, [In()] [MarshalAs(UnmanagedType.BStr)] string abs_Pwd, [In()] [MarshalAs(UnmanagedType.BStr)] string abs_Ip);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern void ISCLorsatroClientCom.ReActivate();
        
        extern bool ISCLorsatroClientCom.FreePasswordLoginEnabled
        {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
        }
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern int ISCLorsatroClientCom.LoginWithFreePassword([In()] [MarshalAs(UnmanagedType.BStr)] string abs_Pwd, [In()] [MarshalAs(UnmanagedType.BStr)] string abs_Ip);
        
        extern bool ISCLorsatroClientCom.CodeLoginEnabled
        {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
        }
        
        extern bool ISCLorsatroClientCom.UserLoginEnabled
        {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Adding the first handler makes the runtime connect a sink to the component's connection
        /// point, and removing the last disconnects it. Handlers run whenever the component calls
        /// OnNewsReceived.
        /// </summary>
        public virtual extern event _ISCLorsatroClientComEvents_OnNewsReceivedEventHandler OnNewsReceived;
        
        /// <summary>
        /// Raised when the component fires OnSessionEnd, with the client IP as its only argument.
        /// </summary>
        public virtual extern event _ISCLorsatroClientComEvents_OnSessionEndEventHandler OnSessionEnd;
    }
}
