/*
 * Declares the COM interfaces and flag enums that .NET code needs to host a Windows Active
 * Scripting engine. The two interfaces use IUnknown-based vtable layout, so their methods must
 * stay in the native order. The enums mirror the engine's numeric constants, and the flag enums
 * can be combined bitwise. For example, ScriptText.IsVisible | ScriptText.IsExpression gives 0x22.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using EXCEPINFO = System.Runtime.InteropServices.ComTypes.EXCEPINFO;

namespace ActiveScriptLib
{
    /// <summary>
    /// The script engine hands this object to the host when a script fails; it reports the
    /// exception details and the place in the source where the error occurred.
    /// </summary>
    [ComImport]
    [Guid("EAE1BA61-A4ED-11cf-8F20-00805F2CD064")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    //------------ IActiveScriptError --------------
    public interface IActiveScriptError
    {
        void GetExceptionInfo([MarshalAs(UnmanagedType.Struct)] out EXCEPINFO info);

        /// <summary>
        /// The source context is the cookie the host passed when it added the code, so it
        /// identifies which parsed block failed.
        /// </summary>
        void GetSourcePosition([MarshalAs(UnmanagedType.U4)] out uint sourceContext,
                               [MarshalAs(UnmanagedType.U4)] out uint lineNumber,
                               [MarshalAs(UnmanagedType.U4)] out int characterPosition);
        void GetSourceLineText(out string sourceLine);
    }

    //------------ IActiveScriptParse --------------
    [ComImport]
    [Guid("BB1A2AE2-A4F9-11cf-8F20-00805F2CD064")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    public interface IActiveScriptParse
    {
        /// <summary>
        /// The engine must be initialised with this call before AddScriptlet or ParseScriptText
        /// will accept code.
        /// </summary>
        void InitNew();

        void AddScriptlet(
            [MarshalAs(UnmanagedType.LPWStr)] string defaultName,
            [MarshalAs(UnmanagedType.LPWStr)] string code,
            [MarshalAs(UnmanagedType.LPWStr)] string itemName,
            [MarshalAs(UnmanagedType.LPWStr)] string subItemName,
            [MarshalAs(UnmanagedType.LPWStr)] string eventName,
            [MarshalAs(UnmanagedType.LPWStr)] string delimiter,
            uint sourceContextCookie,
            uint startingLineNumber,
            uint flags,
            IntPtr result,
            out EXCEPINFO info);

        /// <summary>
        /// Result is only filled when flags include IsExpression; otherwise the code runs as
        /// statements and nothing comes back. With DelayExecution the code is parsed now and runs
        /// later.
        /// </summary>
        void ParseScriptText(
            [MarshalAs(UnmanagedType.LPWStr)] string code,
            [MarshalAs(UnmanagedType.LPWStr)] string itemName,
            [MarshalAs(UnmanagedType.IUnknown)] object context,
            [MarshalAs(UnmanagedType.LPWStr)] string delimiter,
            int sourceContextCookie,
            uint startingLineNumber,
            ScriptText flags,
            out object result,
            out EXCEPINFO info);
    }

    /// <summary>
    /// Values are fixed by the engine's own numbering, so Initialized = 5 sits after Closed even
    /// though an engine reaches it earlier.
    /// </summary>
    [ComVisible(true)]
    public enum ScriptState : uint
    {
        Uninitialized = 0,
        Started = 1,
        Connected = 2,
        Disconnected = 3,
        Closed = 4,
        Initialized = 5
    }

    [ComVisible(true)]
    public enum ScriptThreadState : uint
    {
        NotInScript = 0,
        Running = 1
    }

    [ComVisible(true)]
    [Flags]
    public enum ScriptInfo : uint
    {
        None = 0x00,
        IUnknown = 0x01,
        ITypeInfo = 0x02
    }

    [ComVisible(true)]
    [Flags]
    public enum ScriptItem : uint
    {
        None = 0x00,
        IsVisible = 0x02,
        IsSource = 0x04,
        GlobalMembers = 0x08,
        IsPersistent = 0x40,
        CodeOnly = 0x200,
        NoCode = 0x400
    }

    [ComVisible(true)]
    [Flags]
    public enum ScriptText : uint
    {
        None = 0x0,
        DelayExecution = 0x1,
        IsVisible = 0x2,
        IsExpression = 0x20,
        IsPersistent = 0x40,
        HostManageSource = 0x80
    }
}
