/*
 * Runs as a job that sends a job-result command back to its sender for selected jobs held by the
 * job manager: the one given by the job-idx argument, all jobs named by the job-name argument, or,
 * when neither is given, every other job.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Microsoft;

using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Net {
   public class k_JobResultClientJob : k_ClientJobBase, IClientJob {
      private IClientJobManager mk_JobManager;

      public k_JobResultClientJob(IClientJobManager ak_JobManager)
         : base("JobResult") {
         if (ak_JobManager == null)
            throw new ArgumentNullException("ak_JobManager", "JobManager may not be null for JobResultJob.");

         mk_JobManager = ak_JobManager;
      }

      protected override async Task<Boolean> RunMethod(ISuspendNextJob suspender) {
         String ls_JobIdx;
         // An unknown job-idx throws before any job-name handling; if both arguments are given, a
         // job matching both is reported twice.
         if (Arguments.TryGetValue("job-idx", out ls_JobIdx)) {
            IClientJob it;
            if (!mk_JobManager.TryGetJob(ls_JobIdx, out it))
               throw new k_ClientJobException(this, "Unknown job-idx!", e_JobResult.Error_SvcLogic_JobNotFound);
            await SendJobResult(it);
         }
         String ls_JobName;
         if (Arguments.TryGetValue("job-name", out ls_JobName)) {
            foreach (IClientJob it in mk_JobManager.GetJobs(ls_JobName)) {
               await SendJobResult(it);
            }
         }
         if (ls_JobIdx == null && ls_JobName == null) {
            // Excludes this job so it does not report on itself.
            var jobs = mk_JobManager.GetJobs().Where(it => it != this);
            foreach (IClientJob it in jobs) {
               await SendJobResult(it);
            }
         }

         Progress = UInt16.MaxValue; // For JobResults, we're always done
         State = e_JobExecutionState.RunSucceeded;

         return true;
      }

      private async Task SendJobResult(IClientJob job) {
         Requires.NotNull(job, "job");

         // Each command is disposed after sending, and results go to this job's SenderAddress.
         using (IClientCommand command = Connection.CommandFactory.JobResultClientCommand(job)) {
            await Connection.SendCommandAsync(command, SenderAddress);
         }
      }
   }
}
