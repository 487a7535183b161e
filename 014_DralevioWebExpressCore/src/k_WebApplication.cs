using System;
using System.Linq;
using System.IO;
using System.Threading;
using System.Web.Hosting;
using System.Net;
using System.Diagnostics;

namespace Dralevio.WebExpress.Core
{
	/// <summary>
	/// Owns one hosted ASP.NET application: a listener in its own application domain plus a thread
	/// that pumps requests into it.
	/// </summary>
	public class k_WebApplication : IDisposable
	{
		public readonly k_WebHost WebHost;
		public readonly string RelVirtualDir;
		public readonly string PhysicalDir;
        public readonly string DefaultUrl;

        private const int ERROR_OPERATION_ABORTED = 995;

        private k_WebApplicationListener mk_WebListener;
        public EventHandler Unloaded;
        private Thread mk_ProcessingThread;
        private Exception mk_LastException;

        public k_WebApplication(k_WebHost ak_WebHost, string as_RelVirtualDir, string as_PhysicalDir, string as_DefaultUrl)
        {
            WebHost = ak_WebHost;

            // Normalises the virtual directory to start and end with '/', so "app" becomes "/app/"
            // and "" becomes "/".
            if (as_RelVirtualDir.Length == 0 || as_RelVirtualDir[as_RelVirtualDir.Length - 1] != '/')
                as_RelVirtualDir += '/';
            if (as_RelVirtualDir[0] != '/')
                as_RelVirtualDir = '/' + as_RelVirtualDir;
            RelVirtualDir = as_RelVirtualDir;

            DefaultUrl = as_DefaultUrl.TrimStart('/');

            // A relative physical folder is resolved against the folder of this assembly, not the
            // current directory.
            if (!Path.IsPathRooted(as_PhysicalDir))
            {
                as_PhysicalDir = Path.GetFullPath( Path.Combine(
                    Path.GetDirectoryName(typeof(k_WebApplication).Assembly.Location), as_PhysicalDir) );
            }
            // The trailing separator matters because request paths are appended directly to this
            // folder when translated.
            if (as_PhysicalDir[as_PhysicalDir.Length - 1] != Path.DirectorySeparatorChar)
                as_PhysicalDir += Path.DirectorySeparatorChar;
            PhysicalDir = as_PhysicalDir;
        }

        public void Start()
        {
            // Calling Start again first stops any listener that is already running.
            Stop();

            // The listener is created inside a new application domain set up for the virtual and
            // physical directories, and is reached through remoting.
            mk_WebListener = (k_WebApplicationListener)ApplicationHost.CreateApplicationHost(
                              typeof(k_WebApplicationListener), RelVirtualDir, PhysicalDir);

            mk_WebListener.Initialize(RelVirtualDir, PhysicalDir, WebHost.GetAppUrl(this), DefaultUrl);

            mk_WebListener.Start();

            var k_WebListener = mk_WebListener;
            mk_ProcessingThread = new Thread(() => ProcessingThreadProc(k_WebListener));
            mk_ProcessingThread.Start();
        }

        public void Stop()
        {
            if (mk_WebListener == null)
                return;

            var k_WebListener = mk_WebListener;

            // The field is cleared before stopping so the processing thread sees that its listener
            // is no longer the application's after its current request and leaves its loop.
            mk_WebListener = null;
            
            k_WebListener.Stop();

            k_WebListener.Close();
        }

        public void Abort()
        {
            if (mk_WebListener == null)
                return;

            var k_WebListener = mk_WebListener;

            mk_WebListener = null;

            k_WebListener.Stop();

            // The processing thread gets up to 40 seconds to finish its request before it is
            // aborted.
            if (mk_ProcessingThread.IsAlive)
                if (!mk_ProcessingThread.Join(TimeSpan.FromSeconds(40)))
                    mk_ProcessingThread.Abort();

            k_WebListener.Close();
        }

        /// <summary>
        /// Handles one request at a time on the listener it was started for, until that listener
        /// stops or is no longer the application's, or the domain unloads; other errors are traced
        /// and the loop goes on.
        /// </summary>
        private void ProcessingThreadProc(k_WebApplicationListener ak_WebListener)
        {
            while (ak_WebListener.IsListening)
            {
                try
                {
                    ak_WebListener.ProcessRequest();

                    if (mk_WebListener != ak_WebListener)
                        break;
                }
                catch (Exception ex)
                {
                    mk_LastException = ex.InnerException ?? ex;

                    var code = (ex is HttpListenerException) ? ((HttpListenerException)ex).ErrorCode : 0;

                    // Error 995 means the listener was stopped under a pending wait; together with
                    // domain unload it ends the loop and raises Unloaded once, unless the listener
                    // was already stopped or replaced.
                    if (code == ERROR_OPERATION_ABORTED || ex is AppDomainUnloadedException)
                    {
                        if (Interlocked.CompareExchange(ref mk_WebListener, null, ak_WebListener) == ak_WebListener && Unloaded != null)
                            Unloaded(this, EventArgs.Empty);
                        break;
                    }
                    else
                    {
                        Trace.TraceError(mk_LastException.ToString());
                    }
                }
            }
        }

		public AppDomain Domain
		{
			get { return ( mk_WebListener != null ) ? mk_WebListener.GetAppDomain() : null; }
		}

        public bool IsRunning
        {
            get
            {
                var k_WebListener = mk_WebListener;
                return mk_ProcessingThread != null && mk_ProcessingThread.IsAlive && k_WebListener != null && k_WebListener.IsListening;
            }
        }

        public void Dispose()
        {
            Stop();
        }
	}
}
