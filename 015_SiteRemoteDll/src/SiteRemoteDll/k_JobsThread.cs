using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Dralevio.Longinus.Client.Net.JobSystem;
using Dralevio.Longinus.Common.JobSystem;
using SiteKioskRuntimeLib;
using SiteRemoteDll.Interop;
using SiteRemoteDll.ServiceClient;

namespace SiteRemoteDll
{
    /// <summary>
    /// Runs the jobs that the local client holds for the kiosk (IJobService): every two seconds,
    /// while it has the kiosk's runtime object, it fetches all of them, confirms their receipt and
    /// answers each. A "test" job succeeds; a method the kiosk does not know fails with
    /// E_INVALIDARG. A failed request drops the channel, and the next round opens a new one.
    /// </summary>
    class k_JobsThread
    {
        const string ms_AllJobs = "";
        const string ms_TestMethod = "test";
        static readonly TimeSpan mk_Interval = TimeSpan.FromSeconds(2);

        ISiteKiosk mk_SiteKiosk;
        Thread mk_Thread;

        public void SetSiteKiosk(ISiteKiosk ak_SiteKiosk)
        {
            mk_SiteKiosk = ak_SiteKiosk;
        }

        public void Start()
        {
            mk_Thread = new Thread(Run) { IsBackground = true, Name = "SiteRemote jobs" };
            mk_Thread.Start();
        }

        /// <summary>
        /// Ends the thread and waits for it.
        /// </summary>
        public void Abort()
        {
            mk_Thread.Abort();
            mk_Thread.Join();
        }

        void Run()
        {
            using (k_ServiceClientBase<IJobService> k_Service = new k_ServiceClientBase<IJobService>())
            {
                while (true)
                {
                    if (mk_SiteKiosk != null && k_Service.EnsureValid())
                    {
                        try
                        {
                            RunJobs(k_Service.Face);
                        }
                        catch (Exception e) when (!(e is ThreadAbortException))
                        {
                            k_Service.Dispose();
                            Trace.TraceError("{0:dd.MM.yy HH:mm:ss} Could not run jobs: {1}", DateTime.Now, e.Message);
                        }
                    }
                    Thread.Sleep(mk_Interval);
                }
            }
        }

        void RunJobs(IJobService ak_Service)
        {
            k_Job[] k_Jobs = ak_Service.GetJobs(ms_AllJobs).ToArray();
            if (k_Jobs.Length == 0)
            {
                return;
            }
            ak_Service.MarkAsReceived(k_Jobs.Select(k_Job => k_Job.Id).ToArray());
            foreach (k_Job k_Job in k_Jobs)
            {
                k_Response k_Response = new k_Response { Id = k_Job.Id };
                if (k_Job.Method != ms_TestMethod)
                {
                    k_Response.Error = new k_ResponseError { Code = k_Win32Api.E_INVALIDARG, Message = "Unknown method: " + k_Job.Method };
                }
                ak_Service.SetResponse(k_Response);
            }
        }
    }
}
