using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using ActiveScriptLib;
using Dralevio.Longinus.Client.Net.JobSystem;
using Dralevio.Longinus.Common.JobSystem;
using Newtonsoft.Json;
using SiteKioskRuntimeLib;
using SiteRemoteDll.ServiceClient;
using EXCEPINFO = System.Runtime.InteropServices.ComTypes.EXCEPINFO;

namespace SiteRemoteDll
{
    /// <summary>
    /// Runs the jobs that the local client holds for the kiosk (IJobService): every two seconds,
    /// while it has the kiosk's runtime object, it fetches them, confirms their receipt and hands
    /// each to the kiosk's script engine (the runtime object's IActiveScriptParse): a "script"
    /// job's JavaScript (parameter Script), any other method as a call of the kiosk's function of
    /// that name with the job's parameters as one object, e.g. test({}) or
    /// WindowsCmd({"WindowsCmd":"Logoff","ExecuteAt":"..."}). The response carries the value the
    /// call returned, or the error the engine raised (its HRESULT and message). A failed request
    /// drops the channel, and the next round opens a new one.
    /// </summary>
    class k_JobsThread
    {
        const string ms_AllJobs = "";
        const string ms_ScriptMethod = "script";
        const string ms_ScriptParameter = "Script";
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
                ak_Service.SetResponse(RunJob(k_Job));
            }
        }

        k_Response RunJob(k_Job ak_Job)
        {
            k_Response k_Response = new k_Response { Id = ak_Job.Id };
            Dictionary<string, string> k_Params = ak_Job.Params ?? new Dictionary<string, string>();
            bool b_Script = ak_Job.Method == ms_ScriptMethod;
            try
            {
                IActiveScriptParse k_Engine = mk_SiteKiosk as IActiveScriptParse;
                if (k_Engine == null)
                {
                    throw new NotSupportedException("The kiosk runs no scripts");
                }
                string s_Code = b_Script ? (k_Params.TryGetValue(ms_ScriptParameter, out string s_Script) ? s_Script : string.Empty)
                    : ak_Job.Method + "(" + JsonConvert.SerializeObject(k_Params) + ")";
                k_Engine.ParseScriptText(s_Code, null, null, null, 0, 0, b_Script ? ScriptText.None : ScriptText.IsExpression, out object k_Result, out EXCEPINFO x_Info);
                k_Response.Result = Convert.ToString(k_Result, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (!(e is ThreadAbortException))
            {
                k_Response.Error = new k_ResponseError { Code = e.HResult, Message = e.Message };
            }
            return k_Response;
        }
    }
}
