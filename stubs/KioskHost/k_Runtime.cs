// Stand-in for the kiosk browser's runtime object, which the host hands to its plug-ins (the host
// is not in the first commit; Mono has no COM, so these are managed objects): its log raises
// OnMessage for each message written to it, its screensaver raises begin and end, its
// configuration is the file kiosk.json beside the host, and script objects carry a log message's
// parameters. The log and the screensaver are connection point containers, so the plug-in's event
// providers advise their sinks at them as at the host's COM objects. Its script engine hands the
// code to node with the page functions of kiosk.js beside the host.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using ActiveScriptLib;
using ScreenSaverEvents;
using SiteKioskRuntimeLib;
using SiteRemoteDll;
using DISPPARAMS = System.Runtime.InteropServices.ComTypes.DISPPARAMS;
using EXCEPINFO = System.Runtime.InteropServices.ComTypes.EXCEPINFO;
using INVOKEKIND = System.Runtime.InteropServices.ComTypes.INVOKEKIND;

namespace KioskHost
{
    public class k_Runtime : ISiteKiosk, ISiteKiosk3, ISiteKiosk5, IConfiguration2, IActiveScriptParse
    {
        readonly string ms_InstallPath;

        public k_Runtime(string as_InstallPath)
        {
            ms_InstallPath = as_InstallPath;
        }

        public k_Logfile Log { get; } = new k_Logfile();

        public k_ScreenSaver Saver { get; } = new k_ScreenSaver();

        public object Logfile => Log;

        public object ScreenSaver => Saver;

        public object Config => this;

        public string Path => System.IO.Path.Combine(ms_InstallPath, "kiosk.json");

        public string GetUIResource(string as_Name, int al_FallbackLanguage)
        {
            return System.IO.Path.Combine(ms_InstallPath, as_Name, al_FallbackLanguage + ".chm");
        }

        /// <summary>
        /// Runs the code with node and kiosk.js (see there) in the install folder; the value node
        /// printed is the result when an expression was asked for. An error the code raised is a
        /// COMException (DISP_E_EXCEPTION) with its message.
        /// </summary>
        public void ParseScriptText(string as_Code, string as_ItemName, object ak_Context, string as_Delimiter, int ai_SourceContextCookie, uint aui_StartingLineNumber, ScriptText ae_Flags, out object ak_Result, out EXCEPINFO ak_Info)
        {
            string s_Script = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "kiosk.js");
            var k_Start = new ProcessStartInfo("node", "\"" + s_Script + "\" \"" + ms_InstallPath + "\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            };
            using (Process k_Node = Process.Start(k_Start))
            {
                k_Node.StandardInput.Write(as_Code);
                k_Node.StandardInput.Close();
                var k_Error = k_Node.StandardError.ReadToEndAsync();
                string s_Value = k_Node.StandardOutput.ReadToEnd();
                string s_Error = k_Error.Result;
                k_Node.WaitForExit();
                Console.WriteLine("script {0} -> {1}", as_Code, k_Node.ExitCode == 0 ? s_Value : "error: " + s_Error);
                if (k_Node.ExitCode != 0)
                {
                    throw new COMException(s_Error, DISP_E_EXCEPTION);
                }
                ak_Result = (ae_Flags & ScriptText.IsExpression) != 0 ? s_Value : null;
                ak_Info = new EXCEPINFO();
            }
        }

        const int DISP_E_EXCEPTION = unchecked((int)0x80020009);

        public void InitNew()
        {
            throw new NotSupportedException();
        }

        public void AddScriptlet(string as_DefaultName, string as_Code, string as_ItemName, string as_SubItemName, string as_EventName, string as_Delimiter, uint aui_SourceContextCookie, uint aui_StartingLineNumber, uint aui_Flags, IntPtr ak_Result, out EXCEPINFO ak_Info)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// An event source with one connection point, for the events interface TSink: it calls each
    /// sink advised there.
    /// </summary>
    public class k_EventSource<TSink> : IConnectionPointContainer, IConnectionPoint where TSink : class
    {
        const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);

        readonly Dictionary<int, TSink> mk_Sinks = new Dictionary<int, TSink>();
        int mi_LastCookie;

        public void FindConnectionPoint(ref Guid ak_EventsId, out IConnectionPoint ak_ConnectionPoint)
        {
            if (ak_EventsId != typeof(TSink).GUID)
            {
                throw new COMException("No connection point for " + ak_EventsId, CONNECT_E_NOCONNECTION);
            }
            ak_ConnectionPoint = this;
        }

        public void Advise(object ak_Sink, out int ai_Cookie)
        {
            lock (mk_Sinks)
            {
                ai_Cookie = ++mi_LastCookie;
                mk_Sinks.Add(ai_Cookie, (TSink)ak_Sink);
            }
        }

        public void Unadvise(int ai_Cookie)
        {
            lock (mk_Sinks)
            {
                if (!mk_Sinks.Remove(ai_Cookie))
                {
                    throw new COMException("No sink " + ai_Cookie, CONNECT_E_NOCONNECTION);
                }
            }
        }

        public void GetConnectionInterface(out Guid ak_EventsId)
        {
            ak_EventsId = typeof(TSink).GUID;
        }

        public void GetConnectionPointContainer(out IConnectionPointContainer ak_Container)
        {
            ak_Container = this;
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ak_Enum)
        {
            throw new NotSupportedException();
        }

        public void EnumConnections(out IEnumConnections ak_Enum)
        {
            throw new NotSupportedException();
        }

        protected void Raise(Action<TSink> ak_Call)
        {
            TSink[] k_Sinks;
            lock (mk_Sinks)
            {
                k_Sinks = mk_Sinks.Values.ToArray();
            }
            foreach (TSink k_Sink in k_Sinks)
            {
                ak_Call(k_Sink);
            }
        }
    }

    /// <summary>
    /// The host's log: prints each message with its sequence number and raises OnMessage with the
    /// local time and its offset to UTC in minutes.
    /// </summary>
    public class k_Logfile : k_EventSource<_ILogfile2Events>, ILogfile2
    {
        int mi_SequenceNo;

        public void Write(int al_Type, short aw_Level, string as_Facility, string as_Text, ref object ak_Parameters)
        {
            int i_SequenceNo = Interlocked.Increment(ref mi_SequenceNo);
            DateTime d_Now = DateTime.Now;
            short w_UtcOffset = (short)TimeZoneInfo.Local.GetUtcOffset(d_Now).TotalMinutes;
            Console.WriteLine("log {0} {1:HH:mm:ss} type {2} level {3} {4}: {5}", i_SequenceNo, d_Now, al_Type, aw_Level, as_Facility, as_Text);
            object k_Parameters = ak_Parameters;
            Raise(k_Sink => k_Sink.OnMessage(i_SequenceNo, d_Now, w_UtcOffset, (short)al_Type, aw_Level, as_Facility, as_Text, ref k_Parameters));
        }
    }

    public class k_ScreenSaver : k_EventSource<_IScreenSaverEvents>
    {
        public void Begin()
        {
            Raise(k_Sink => k_Sink.OnScreenSaverBegin());
        }

        public void End()
        {
            Raise(k_Sink => k_Sink.OnScreenSaverEnd());
        }
    }

    /// <summary>
    /// A script object whose members are string properties, numbered from 1 in the order given.
    /// </summary>
    public class k_ScriptObject : IDispatchEx
    {
        const int DISPID_UNKNOWN = -1;

        readonly KeyValuePair<string, string>[] mk_Members;

        public k_ScriptObject(IEnumerable<KeyValuePair<string, string>> ak_Members)
        {
            mk_Members = ak_Members.ToArray();
        }

        public void GetNextDispID(uint aui_Flags, int ai_DispId, out int ai_NextDispId)
        {
            ai_NextDispId = ai_DispId < 0 ? 1 : ai_DispId + 1;
            if (ai_NextDispId > mk_Members.Length)
            {
                ai_NextDispId = DISPID_UNKNOWN;
            }
        }

        public void GetMemberName(int ai_DispId, out string as_Name)
        {
            as_Name = mk_Members[ai_DispId - 1].Key;
        }

        public void InvokeEx(int ai_DispId, uint aui_Lcid, uint aui_Flags, ref DISPPARAMS ak_Params, out object ak_Result, out EXCEPINFO ak_ExcepInfo, object ak_Caller)
        {
            if (aui_Flags != (uint)INVOKEKIND.INVOKE_PROPERTYGET)
            {
                throw new NotSupportedException();
            }
            ak_Result = mk_Members[ai_DispId - 1].Value;
            ak_ExcepInfo = new EXCEPINFO();
        }

        public void GetDispID(string as_Name, uint aui_Flags, out int ai_DispId)
        {
            throw new NotSupportedException();
        }

        public void DeleteMemberByName(string as_Name, uint aui_Flags)
        {
            throw new NotSupportedException();
        }

        public void DeleteMemberByDispID(int ai_DispId)
        {
            throw new NotSupportedException();
        }

        public void GetMemberProperties(int ai_DispId, uint aui_FetchFlags, out uint aui_Properties)
        {
            throw new NotSupportedException();
        }
    }
}
