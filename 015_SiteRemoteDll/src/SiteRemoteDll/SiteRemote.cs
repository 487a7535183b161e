/*
 * A COM-visible plugin that the kiosk host creates, registers and drives through its plugin
 * interfaces. Initialize sets up file tracing, the user name and the help path, and then waits for
 * the registration service. Service clients and the log and screen-saver event hooks are created
 * only when the machine is registered. Run reports a session open, the configuration path and a
 * startup log entry, and starts the jobs thread; Stop undoes this in reverse. Uninitialize
 * releases the COM references and disposes the clients. Registration data is fetched once and
 * cached, and each property that reads it shares that cache.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SiteKioskRuntimeLib;
using System.Threading;
using SiteRemoteDll.ServiceClient;
using Dralevio.Longinus.Client.Service;
using Microsoft.Win32;
using System.ComponentModel;
using Dralevio.Longinus.Common;

namespace SiteRemoteDll
{
    /// <summary>
    /// This class GUID must match the value RegisterFunction writes under the plugin key.
    /// ClassInterfaceType.None exposes only the implemented interfaces to COM callers.
    /// </summary>
    [Guid("2F5B83E1-88BC-44d2-9E5D-B3D621C4A292")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ProgId("SiteRemoteDll.SiteRemote")]
    public class SiteRemote : ISiteRemote, PluginBaseLib.IPluginBase2, PluginBaseLib.IPluginBase
    {
        const string ms_DisplayName = "Remote Monitoring";
        const string ms_PluginName = "SiteRemote";
        /// <summary>
        /// Used as the event source for session open, close and time-stamp-change notifications;
        /// screen-saver events use the user name instead.
        /// </summary>
        const string ms_MonitoredApplication = "SiteKiosk";
        const UInt32 mui_RegMask = 0;
        const UInt32 mui_PluginType = 7;

        /// <summary>
        /// Static, so the values are shared by all instances and can be read by the static
        /// GetHelpFilePath; Initialize sets them.
        /// </summary>
        static string ms_SiteKioskPath;
        static string ms_HelpFilePath;

        /// <summary>
        /// These clients stay null unless Initialize finds the machine registered; every user
        /// checks for null before calling them.
        /// </summary>
        k_ServiceClientBase<IAppTrackerService> mk_AppTracker;
        k_MessageLogServiceClient mk_MessageLog;

        k_JobsThread mk_JobsThread = null;
        /// <summary>
        /// Stays null while the registration service cannot be reached, so each RegistrationData
        /// access retries the query until one succeeds.
        /// </summary>
        k_RegistrationData mk_RegistrationData;

        bool mb_Enabled = false;
        ISiteKiosk mk_SiteKiosk = null;

        ILogfile2 mk_LogFile = null;
        _ILogfile2Events_EventProvider mk_LogFileEventProvider = null;
        ScreenSaverEvents._IScreenSaverEvents_EventProvider mk_ScreenSaverEventProvider = null;

        SiteRemoteData mk_PluginData;

        private String ms_FullUserName;

        #region COM Registration
        /// <summary>
        /// Runs during COM registration. It writes the class GUID as the default value of the
        /// plugin key under HKLM, which needs write access to that hive.
        /// </summary>
        [ComRegisterFunction]
        static public void RegisterFunction(Type t)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\DRALEVIO\SiteKiosk\Plugins\SiteRemoteDll.SiteRemote"))
            {
                key.SetValue(String.Empty, "{2F5B83E1-88BC-44D2-9E5D-B3D621C4A292}");
            }
        }

        [ComUnregisterFunction]
        static public void UnregisterFunction(Type t)
        {
            // DeleteSubKey throws if the key is already absent, so unregistering twice fails.
            Registry.LocalMachine.DeleteSubKey(@"SOFTWARE\DRALEVIO\SiteKiosk\Plugins\SiteRemoteDll.SiteRemote");
        }
        #endregion

        /// <summary>
        /// Turns a script object into name/value pairs. It walks every member through IDispatchEx,
        /// reads each one with a property get and keeps only non-empty string results. For example,
        /// {Name:"x", Count:3} yields {"Name":"x"}, because 3 is not a string. It returns null for
        /// a non-IDispatchEx argument, for an object with no members and for one with no string
        /// values.
        /// </summary>
        private static IDictionary<string,string> DispatchToLogMessageParameters(Object ak_Parameters)
        {
            IDispatchEx diDispatchEx = ak_Parameters as IDispatchEx;

            if (diDispatchEx == null)
                return null;

            IDictionary<string,string> k_Values = new Dictionary<string,string>();

            try
            {
                Int32 i_DispId = 0;
                // Starting from -1 asks the engine for the first member.
                diDispatchEx.GetNextDispID((UInt32)fdexEnumeration.fdexEnumAll, -1, out i_DispId);

                // A first id of zero or below means there is nothing to enumerate.
                if (i_DispId <= 0)
                    return null;

                int i_LastDispId;
                do
                {
                    try
                    {
                        String s_DispName;
                        diDispatchEx.GetMemberName(i_DispId, out s_DispName);

                        if (!String.IsNullOrEmpty(s_DispName))
                        {
                            Object k_Result;
                            // An empty DISPPARAMS makes the call a property get with no arguments.
                            System.Runtime.InteropServices.ComTypes.DISPPARAMS x_DISPPARAMS = new System.Runtime.InteropServices.ComTypes.DISPPARAMS();
                            System.Runtime.InteropServices.ComTypes.EXCEPINFO x_EXCEPINFO = new System.Runtime.InteropServices.ComTypes.EXCEPINFO();
                            diDispatchEx.InvokeEx(i_DispId, (UInt32)LocaleID.LOCALE_NEUTRAL, (UInt32)System.Runtime.InteropServices.ComTypes.INVOKEKIND.INVOKE_PROPERTYGET, ref x_DISPPARAMS, out k_Result, out x_EXCEPINFO, null);

                            String s_Result = k_Result as String;
                            if (!String.IsNullOrEmpty(s_Result))
                            {
                                // A repeated name would make Add throw; the inner catch then skips
                                // just that member.
                                k_Values.Add(s_DispName, s_Result);
                            }
                        }
                    }
                    catch{ }

                    i_LastDispId = i_DispId;
                    // The loop also ends when the engine returns the same id again, which prevents
                    // an endless loop on an engine that never advances.
                    diDispatchEx.GetNextDispID((UInt32)fdexEnumeration.fdexEnumAll, i_LastDispId, out i_DispId);
                }
                while (i_LastDispId != i_DispId && i_DispId > 0);
            }
            catch { }

            // Callers treat null as "no parameters".
            if (k_Values.Count < 1)
                k_Values = null;

            return k_Values;
        }

        #region Exception Handling
        /// <summary>
        /// Only writes the exception to the trace listeners and flushes them; the exception is not
        /// rethrown.
        /// </summary>
        public static void ApplicationThreadException(Object ak_Sender, ThreadExceptionEventArgs ak_Args)
        {
            System.Diagnostics.Trace.TraceError("Unhandled application exception in SiteRemoteDll3: " + ak_Args.Exception.ToString());
            System.Diagnostics.Trace.Flush();
        }

        public static void UnhandledException(Object ak_Sender, UnhandledExceptionEventArgs ak_Args)
        {
            System.Diagnostics.Trace.TraceError("Unhandled exception in SiteRemoteDll3");
            System.Diagnostics.Trace.TraceError("Unhandled exception in SiteRemoteDll3: " + ak_Args.ExceptionObject.ToString());
            System.Diagnostics.Trace.Flush();
        }
        #endregion

        #region IPluginBase2 Members
        /// <summary>
        /// Returns an empty string when no install path is known. When the stored help path is
        /// empty or missing on disk, it builds the 1033 file path: install path C:\K gives
        /// C:\K\help\sitekiosk.1033.chm.
        /// </summary>
        public static string GetHelpFilePath()
        {
            if (string.IsNullOrEmpty(ms_SiteKioskPath))
            {
                return string.Empty;
            }
            else if (string.IsNullOrEmpty(ms_HelpFilePath) || !System.IO.File.Exists(ms_HelpFilePath))
            {
                // Fallback for broken translations
                return ms_SiteKioskPath + @"\help\" + "sitekiosk.1033" + ".chm";
            }
            else
            {
                return ms_HelpFilePath;
            }
        }

        /// <summary>
        /// Must be called before Run. Each call adds another trace listener and another pair of
        /// exception handlers, because nothing is removed first.
        /// </summary>
        public void Initialize(String as_InstallPath, Object pSiteKiosk, int LangCode)
        {
            if (pSiteKiosk != null)
            {
                string s_LogDir;
                // Without an install path, the directory is relative and resolves against the
                // process's current directory.
                if (string.IsNullOrEmpty(as_InstallPath))
                {
                    s_LogDir = "Logfiles\\SiteremoteDll3\\";
                }
                else
                {
                    s_LogDir = System.IO.Path.Combine(as_InstallPath, @"Logfiles\SiteremoteDll3\");
                }

                // Any I/O failure is swallowed, so tracing continues without a file listener.
                try
                {
                    if (!System.IO.Directory.Exists(s_LogDir))
                    {
                        System.IO.Directory.CreateDirectory(s_LogDir);
                    }

                    s_LogDir = System.IO.Path.Combine(s_LogDir, @"SiteremoteDll3.log");
                    System.Diagnostics.Trace.Listeners.Add(new TextWriterTraceListener(s_LogDir));
                }
                catch
                {
                }
            }

            Application.ThreadException += new ThreadExceptionEventHandler(ApplicationThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledException);

            System.Diagnostics.Trace.TraceInformation("{0:dd.MM.yy hh:mm:ss} SiteRemoteDll3 tracing initialized.", DateTime.Now);
            System.Diagnostics.Trace.Flush();

            string s_UserName = System.Environment.UserName;
            string s_UserDomain = System.Environment.UserDomainName;

            // Use non-empty domains that are not already inside sUserName
            if (!string.IsNullOrEmpty(s_UserDomain) && !s_UserName.StartsWith(s_UserDomain, StringComparison.OrdinalIgnoreCase))
            {
                // For example, domain "CORP" and user "kiosk" give "CORP\kiosk". A user
                // "CORP-kiosk" already starts with the domain and is kept unchanged.
                ms_FullUserName = s_UserDomain + '\\' + s_UserName;
            }
            else
            {
                ms_FullUserName = s_UserName;
            }

            ms_SiteKioskPath = as_InstallPath;
            mk_PluginData = new SiteRemoteData();

            // An invalid LangCode makes CultureInfo throw, which ends Initialize before the
            // runtime is stored or any hooks are made.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(LangCode);
            mk_SiteKiosk = pSiteKiosk as SiteKioskRuntimeLib.ISiteKiosk;

            SiteKioskRuntimeLib.ISiteKiosk5 k_SiteKiosk5 = pSiteKiosk as SiteKioskRuntimeLib.ISiteKiosk5;

            bool b_FallbackToBrokenPath = true;

            if (k_SiteKiosk5 != null)
            {
                try
                {
                    // This asks the host for the "help" resource, with 1033 as the fallback
                    // language; success skips the built path below.
                    ms_HelpFilePath = k_SiteKiosk5.GetUIResource("help" /* Invariant */, 1033);
                    b_FallbackToBrokenPath = false;
                }
                catch { }
            }

            if (b_FallbackToBrokenPath)
            {
                // Fallback for broken translations
                ms_HelpFilePath = string.Format("{0}help\\sitekiosk.{1}.chm", ms_SiteKioskPath, LangCode);
            }

            // Without a runtime object, no clients or hooks are created, and Run and Stop then
            // skip the service calls because the clients are null.
            if (mk_SiteKiosk == null) return;

            mk_LogFile = mk_SiteKiosk.Logfile as ILogfile2;

            // Wait up to 2 minutes for SiteKiosk runtime before timing out
            int i = 0;
            // The limit is 600 passes of 200 ms, about 120 s. Each pass queries the registration
            // service through the uncached property until a query succeeds. DoEvents keeps this
            // thread's message queue pumped while it waits.
            while (!IsServiceAvailable && (++i) < 60 * 10)
            {
                Application.DoEvents();
                Thread.Sleep(200);
            }

            // Unregistered machines get no service clients and no event hooks.
            if (!IsRegistered)
                return;

            mk_MessageLog = new k_MessageLogServiceClient();
            mk_AppTracker = new k_ServiceClientBase<IAppTrackerService>();

            // The provider connects to the log file's event source, so OnLogMessage receives every
            // message the host logs.
            mk_LogFileEventProvider = new _ILogfile2Events_EventProvider(mk_LogFile);
            mk_LogFileEventProvider.OnMessage +=
                new _ILogfile2Events_OnMessageEventHandler(OnLogMessage);

            // Handlers are added through the event interface view of the provider; Uninitialize
            // removes them the same way.
            mk_ScreenSaverEventProvider = new ScreenSaverEvents._IScreenSaverEvents_EventProvider(mk_SiteKiosk.ScreenSaver);
            ScreenSaverEvents._IScreenSaverEvents_Event k_Event = mk_ScreenSaverEventProvider;

            k_Event.OnScreenSaverBegin += new ScreenSaverEvents._IScreenSaverEvents_OnScreenSaverBeginEventHandler(OnScreenSaverBegin);
            k_Event.OnScreenSaverEnd += new ScreenSaverEvents._IScreenSaverEvents_OnScreenSaverEndEventHandler(OnScreenSaverEnd);
        }

        /// <summary>
        /// Sends session open first, then the configuration path, then starts the jobs thread, and
        /// finally writes the startup log entry.
        /// </summary>
        public void Run()
        {
            // Tell the Application tracker service that sitekiosk has been started...
            TrySendSessionInfo(ms_MonitoredApplication, e_SystemActivityEvent.e_SK_SessionOpen);

            // Notify Application Change tracker about library configuration values
            IConfiguration2 k_Config = null;
            ISiteKiosk3 k_SiteKiosk3 = mk_SiteKiosk as ISiteKiosk3;
            if (k_SiteKiosk3 != null)
                k_Config = k_SiteKiosk3.Config as IConfiguration2;

            // EnsureValid returning false skips the notification silently.
            if (k_Config != null && mk_AppTracker != null && mk_AppTracker.EnsureValid())
            {
				try
				{
					mk_AppTracker.Face.NotifyConfigurationChanged(ms_MonitoredApplication, k_Config.Path, string.Empty);
				}
				catch (Exception e)
				{
					// The failed client is disposed and the error traced; Run then continues with
					// the jobs thread.
					mk_AppTracker.Dispose();
					System.Diagnostics.Trace.TraceError("{0:dd.MM.yy hh:mm:ss} Could not send config info: " + e.Message, DateTime.Now);
				}
            }

            // Uses the cached registration result, so no new service query is made here once data
            // exists.
            if (mk_SiteKiosk != null && IsRegistered)
            {
                try
                {
                    mk_JobsThread = new k_JobsThread();
                    mk_JobsThread.SetSiteKiosk(mk_SiteKiosk);
                    mk_JobsThread.Start();
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.TraceError("{0:dd.MM.yy hh:mm:ss} Could not set SiteKiosk:" + e.Message, DateTime.Now);
                }
            }

            // Fire and forget
            object x_Dummy = null;
            // The host's Write takes its parameters by ref; null means no extra parameters.
            if (mk_LogFile != null)
                mk_LogFile.Write(6001, (Int16)LogLevel.Error, ms_PluginName, "startup", ref x_Dummy);
        }

        /// <summary>
        /// Writes the shutdown entry first, then aborts the jobs thread and drops its runtime
        /// reference, then reports the session close.
        /// </summary>
        public void Stop()
        {
            object k_Dummy = null;
            // Fire and forget
            if (mk_LogFile != null)
                mk_LogFile.Write(6002, (Int16)LogLevel.Error, ms_PluginName, "shutdown", ref k_Dummy);

            if (mk_JobsThread != null)
            {
                mk_JobsThread.Abort();
                mk_JobsThread.SetSiteKiosk(null);
            }

            TrySendSessionInfo(ms_MonitoredApplication, e_SystemActivityEvent.e_SK_SessionClose);
        }

        /// <summary>
        /// Never throws. After a failure it disposes the client, makes one more attempt if
        /// EnsureValid succeeds, and only traces when both attempts fail.
        /// </summary>
        private void TrySendSessionInfo(string as_Source, e_SystemActivityEvent ae_Event)
        {
            if (mk_AppTracker == null || !mk_AppTracker.EnsureValid())
            {
                return;
            }

            try
            {
                mk_AppTracker.Face.NotifyEvent(as_Source, ae_Event);
            }
            catch (Exception e)
            {
                mk_AppTracker.Dispose();
                System.Diagnostics.Trace.TraceError("{0:dd.MM.yy hh:mm:ss} Could not send session info ({1}):" + e.Message, DateTime.Now, ae_Event);
                
                try
                {
                    if (mk_AppTracker.EnsureValid())
                    {
                        mk_AppTracker.Face.NotifyEvent(as_Source, ae_Event);
                    }
                    else
                    {
                        System.Diagnostics.Trace.TraceError("{0:dd.MM.yy hh:mm:ss} Could not open interface:" + e.Message, DateTime.Now);
                    }
                }
                catch (Exception x_e)
                {
                    mk_AppTracker.Dispose();
                    System.Diagnostics.Trace.TraceError("{0:dd.MM.yy hh:mm:ss} Could not send session (2 time) info ({1}):" + x_e.Message, DateTime.Now, ae_Event);
                }
            }
        }

        /// <summary>
        /// Does nothing if Initialize never stored a runtime object. Otherwise it releases COM
        /// references, removes the event handlers, disposes the providers and disposes the service
        /// clients.
        /// </summary>
        public void Uninitialize()
        {
            if (mk_SiteKiosk == null) return;

            // Only COM objects are released: the Logfile property may not be an ILogfile2, and a
            // host without COM hands in managed objects.
            if (mk_LogFile != null && System.Runtime.InteropServices.Marshal.IsComObject(mk_LogFile))
                System.Runtime.InteropServices.Marshal.ReleaseComObject(mk_LogFile);
            // Reset even when no release happened, so a later call cannot release the same object
            // twice.
            mk_LogFile = null;

            if (System.Runtime.InteropServices.Marshal.IsComObject(mk_SiteKiosk))
                System.Runtime.InteropServices.Marshal.ReleaseComObject(mk_SiteKiosk);
            mk_SiteKiosk = null;

            // The cast to the event interface is needed to remove the handler that Initialize
            // added.
            _ILogfile2Events_Event k_LogEvent = mk_LogFileEventProvider;
            if (mk_LogFileEventProvider != null)
            {
                k_LogEvent.OnMessage -= new _ILogfile2Events_OnMessageEventHandler(OnLogMessage);
                mk_LogFileEventProvider.Dispose();
                mk_LogFileEventProvider = null;
            }

            ScreenSaverEvents._IScreenSaverEvents_Event k_ScreenSaverEvent = mk_ScreenSaverEventProvider;

            if (k_ScreenSaverEvent != null)
            {
                k_ScreenSaverEvent.OnScreenSaverBegin -= new ScreenSaverEvents._IScreenSaverEvents_OnScreenSaverBeginEventHandler(OnScreenSaverBegin);
                k_ScreenSaverEvent.OnScreenSaverEnd -= new ScreenSaverEvents._IScreenSaverEvents_OnScreenSaverEndEventHandler(OnScreenSaverEnd);
                mk_ScreenSaverEventProvider.Dispose();
                mk_ScreenSaverEventProvider = null;
            }

            if (mk_AppTracker != null)
            {
                mk_AppTracker.Dispose();
            }
            mk_AppTracker = null;

            if (mk_MessageLog != null)
            {
                mk_MessageLog.Dispose();
            }
            mk_MessageLog = null;

            System.Diagnostics.Trace.Flush();
        }

        public void VerifyLicense(int ai_LicKey)
        {
            int i_Key  = ai_LicKey;
            int i_Mask = 0;

            if ((i_Key & 0x40000000) != 0 && i_Mask != 0)
                throw new System.ComponentModel.Win32Exception(1, String.Empty);

            if (mb_Enabled && i_Mask != 0)
                throw new System.ComponentModel.Win32Exception(1, String.Empty);
        }

        public int Type
        {
            get { return (int)mui_PluginType; }
        }

        public String Name
        {
            get { return ms_PluginName; }
        }

        public bool Enabled
        {
            set { mb_Enabled = value; }
            get { return true; }
        }

        public String TabTitle
        {
            get { return String.Empty; }
        }

        /// <summary>
        /// mk_PluginData is created in Initialize, so a caller that asks earlier gets E_UNEXPECTED.
        /// </summary>
        public Object PluginData
        {
            get
            {
                if (mk_PluginData == null)
                    throw new System.Runtime.InteropServices.COMException(String.Empty, Interop.k_Win32Api.E_UNEXPECTED);

                return mk_PluginData;
            }
        }

        /// <summary>
        /// A new page is built on each access, and any constructor failure reaches COM as
        /// E_OUTOFMEMORY.
        /// </summary>
        public Object WizardPage
        {
            get
            {
                try
                {
                    return new Forms.WP_SiteRemote();
                }
                catch
                {
                    throw new System.Runtime.InteropServices.COMException(String.Empty, Interop.k_Win32Api.E_OUTOFMEMORY);
                }
            }
        }

        /// <summary>
        /// These are empty: UI resources are neither stored nor looked up.
        /// </summary>
        public void RegisterUIResource(String as_Name, String as_PathTemplate)
        { }

        public String GetUIResource(String as_Name, int al_FallbackLanguage)
        {
            return String.Empty;
        }
        #endregion

        #region Public interface

        public string DisplayName
        {
            get { return ms_DisplayName; }
        }

        /// <summary>
        /// Queries the registration service once and caches the result. A failed call leaves the
        /// cache null, so the next access tries again.
        /// </summary>
        k_RegistrationData RegistrationData
        {
            get
            {
                if (mk_RegistrationData != null)
                    return mk_RegistrationData;

                // The using block disposes the service client whether or not the query succeeded.
                using (k_ServiceClientBase<IClientRegistration> k_RegServiceAccess = new k_ServiceClientBase<IClientRegistration>())
                {
                    try
                    {
                        bool b_Registered;
                        string s_Host;
                        Int32 i_Port;
                        Int32 i_WebServicePort;
                        Guid x_MachineGuid = Guid.Empty;
                        k_RegServiceAccess.Face.GetRegistrationData(out b_Registered, out s_Host, out i_Port, out i_WebServicePort, out x_MachineGuid, out byte[] x_RegistrationToken);

                        mk_RegistrationData = new k_RegistrationData();
                        mk_RegistrationData.mb_Registered = b_Registered;
                        mk_RegistrationData.ms_HostName = s_Host;
                        mk_RegistrationData.mi_Port = i_Port;
                        mk_RegistrationData.mi_WebServicePort = i_WebServicePort;
                        mk_RegistrationData.machineGuid = x_MachineGuid;
                    }
                    catch { }
                }

                return mk_RegistrationData;
            }
        }

        /// <summary>
        /// True once any query has succeeded, even when that query reported the machine as
        /// unregistered.
        /// </summary>
        public bool IsServiceAvailable
        {
            get
            {
                return RegistrationData != null;
            }
        }

        public bool IsRegistered
        {
            get
            {
                k_RegistrationData k_RegData = RegistrationData;

                if (k_RegData == null)
                    return false;

                return k_RegData.mb_Registered;
            }
        }

        /// <summary>
        /// For example, host "srv" with web service port 8080 gives "srv:8080", and port 0 gives
        /// "srv".
        /// </summary>
        public string UserServiceUrl
        {
            get
            {
                k_RegistrationData k_RegData = RegistrationData;

                if (k_RegData == null)
                {
                    return string.Empty;
                }
                else if (k_RegData.mi_WebServicePort == 0)
                {
                    return k_RegData.ms_HostName;
                }
                else
                {
                    return k_RegData.ms_HostName + ":" + k_RegData.mi_WebServicePort;
                }
            }
        }

        public String MachineGuid
        {
            get
            {
                k_RegistrationData k_RegData = RegistrationData;

                if (k_RegData == null)
                    return String.Empty;

                // Guid.ToString gives the hyphenated 36-character form.
                return k_RegData.machineGuid.ToString();
            }
        }
        #endregion

        #region Members

        /// <summary>
        /// Drops messages below Error level and messages on unregistered machines. Startup messages
        /// also report a time-stamp change, unless their parameters carry IgnoreTimeStamp "true".
        /// Every message that passes is forwarded to the message log with its parameters.
        /// </summary>
        void OnLogMessage(Int32 al_SequenceNo,
                   DateTime ad_LocalTime,
                   Int16 aw_UtcOffset,
                   Int16 aw_Type,
                   Int16 aw_Level,
                   String as_Facility,
                   String as_Text,
                   ref Object ak_Parameters)
        {
            // Block low level log messages
            if (aw_Level < (Int16)LogLevel.Error)
                return;

            // mk_MessageLog exists only if the machine was registered during Initialize; both
            // checks read the same cached data.
            if (!IsRegistered)
                return;

            IDictionary<string,string> k_Params = DispatchToLogMessageParameters(ak_Parameters);

            if (aw_Type == (short)LogMessageType.LM_Startup)
            {
                string s_IgnoreTimeStamp;
                if (k_Params != null
                    && k_Params.TryGetValue("IgnoreTimeStamp", out s_IgnoreTimeStamp)
                    && !string.IsNullOrEmpty(s_IgnoreTimeStamp)
                    && s_IgnoreTimeStamp.Equals("true", StringComparison.OrdinalIgnoreCase)
                    )
                {
                    // This entry was just recorded again, don't record ts change,
                    // because call is not really sk startup, but only plugin reinitialization
                    // This avoids double s_SK_ReplaceSession events being transmitted.
                    return;
                }

                TrySendSessionInfo(ms_MonitoredApplication, e_SystemActivityEvent.e_SK_SessionChangeTS);
            }

            // k_Params may be null when the message has no string parameters.
            mk_MessageLog.Write(aw_Level, aw_Type, as_Facility, as_Text, k_Params);
        }

        void OnScreenSaverBegin()
        {
            // The user name is the source here, so the tracker can tell which account the screen
            // saver ran under.
            TrySendSessionInfo(ms_FullUserName, e_SystemActivityEvent.e_ScreenSaverBegin);
        }

        void OnScreenSaverEnd()
        {
            TrySendSessionInfo(ms_FullUserName, e_SystemActivityEvent.e_ScreenSaverEnd);
        }
        #endregion
    }

    /// <summary>
    /// The plugin's configuration object; it keeps no settings, so all of its load and save methods
    /// are empty.
    /// </summary>
    [Guid("5ECFE493-D974-4ee4-ABAD-8D91DCBE95D1")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class SiteRemoteData : System.MarshalByRefObject, PluginBaseLib.IPluginData2, PluginBaseLib.IPluginData
    {
        /// <summary>
        /// A null lease means this object never expires through remoting and lives as long as
        /// something references it.
        /// </summary>
        public override Object InitializeLifetimeService() { return null; }

        #region IPluginData Members

        public void LoadStandardValues() { }
        public void Load(System.Object ak_XMLDOMNode_) { }

        public void Save(System.Object ak_XMLDOMNode_) { }

        #endregion

        #region IPluginData2 Members

        public void LoadLocal(System.Object ak_XMLDOMNode_) { }
        public void SaveLocal(System.Object ak_XMLDOMNode_) { }

        #endregion
    }
}
