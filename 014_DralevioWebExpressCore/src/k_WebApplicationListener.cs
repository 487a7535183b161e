/*
 * Owns the HttpListener of one web application inside the application domain it is created in, and
 * accepts requests one at a time for the ASP.NET runtime there. Initialize must run before Start,
 * since it creates the listener and stores the paths that each k_WebWorkerRequest copies.
 * ProcessRequest waits for one connection on a helper thread and hands it to HttpRuntime. Stop
 * aborts that wait, and Close or Abort release the listener and detach the domain event handlers
 * that Start attached.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;

namespace Dralevio.WebExpress.Core
{
    public class k_WebApplicationListener : MarshalByRefObject
	{
        private HttpListener mk_Listener;
        private Thread mk_Thread;
        private string ms_Prefix;

        /// <summary>
        /// Public so k_WebWorkerRequest can copy them into every request.
        /// </summary>
        public string ms_RelVirtualDir;
        public string ms_PhysicalDir;
        public string ms_DefaultUrl;


        public k_WebApplicationListener()
        {
        }

        public void Initialize(string as_RelVirtualDir, string as_PhysicalDir, string as_Prefix, string as_DefaultUrl)
        {
            ms_RelVirtualDir = as_RelVirtualDir;
            ms_PhysicalDir = as_PhysicalDir;
            ms_DefaultUrl = as_DefaultUrl;
            ms_Prefix = as_Prefix;

            mk_Listener = new HttpListener();
            mk_Listener.Prefixes.Add(as_Prefix);
        }

        void OnDomainUnload(object sender, EventArgs e)
        {
            Close();
        }

        void OnDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
        }

        public AppDomain GetAppDomain()
        {
            return Thread.GetDomain();
        }

        /// <summary>
        /// A null lease makes the remoted object live as long as its domain, so the caller's proxy
        /// does not expire between requests.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        internal bool IsListening
        {
            get { return mk_Listener != null && mk_Listener.IsListening; }
        }

        internal void Start()
        {
            AppDomain k_AppDomain = GetAppDomain();
            k_AppDomain.DomainUnload += OnDomainUnload;
            k_AppDomain.UnhandledException += OnDomainUnhandledException;

            mk_Listener.Start();
        }

        internal void Stop()
        {
            if (mk_Thread != null)
                mk_Thread.Abort();

            mk_Listener.Stop();
        }

        internal void Close()
        {
            AppDomain k_AppDomain = GetAppDomain();
            k_AppDomain.DomainUnload -= OnDomainUnload;
            k_AppDomain.UnhandledException -= OnDomainUnhandledException;

            mk_Listener.Close();
        }

        internal void Abort()
        {
            AppDomain k_AppDomain = GetAppDomain();
            k_AppDomain.DomainUnload -= OnDomainUnload;
            k_AppDomain.UnhandledException -= OnDomainUnhandledException;

            mk_Listener.Abort();
        }


        internal void ProcessRequest()
        {
            var k_Listener = new k_ThreadListener(mk_Listener);

            mk_Thread = new Thread(k_Listener.ThreadProc);
            mk_Thread.Start();

            // Waits at most 270000 ms, that is 4.5 minutes, for a connection. On timeout the
            // waiting thread is aborted and the listener is rebuilt with the same prefix, so the
            // next call starts with a fresh listener and this call handles nothing.
            if (!mk_Thread.Join(TimeSpan.FromMilliseconds(270000)))
            {
                mk_Thread.Abort();

                // We need to recreate prefix
                mk_Listener.Stop();
                mk_Listener = new HttpListener();
                mk_Listener.Prefixes.Add(ms_Prefix);
                mk_Listener.Start();
                return;
            }

            HttpListenerContext k_Context = k_Listener.ListenerContext;

            // The context is null when GetContext threw, for instance after the listener was
            // stopped.
            if (k_Context != null)
            {
                HttpRuntime.ProcessRequest(new k_WebWorkerRequest(this, k_Context));
            }
        }

        /// <summary>
        /// Runs GetContext on its own thread so the caller can bound the wait; listener errors are
        /// swallowed and leave ListenerContext null.
        /// </summary>
        class k_ThreadListener
        {
            private HttpListenerContext mk_ListenerContext;
            private HttpListener mk_Listener;

            public k_ThreadListener(HttpListener ak_Listener)
            {
                mk_Listener = ak_Listener;
            }

            public void ThreadProc()
            {
                try
                {
                    mk_ListenerContext = mk_Listener.GetContext();
                }
                catch (HttpListenerException)
                {
                }
                catch (InvalidOperationException)
                {
                }
            }

            public HttpListenerContext ListenerContext
            {
                get { return mk_ListenerContext; }
            }
        }
	}
}
