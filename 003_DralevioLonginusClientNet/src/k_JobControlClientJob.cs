/*
 * Job that forwards a run, pause or abort command to another job, found by index through the job
 * manager. It then sends that job's result back to the sender and ends itself.
 */
using System;
using System.Threading.Tasks;

using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Net
{
	public class k_JobControlClientJob : k_ClientJobBase
	{
		public k_JobControlClientJob(IClientJobManager ak_JobManager)
			: base("JobControl")
		{
			if (ak_JobManager == null)
				throw new ArgumentNullException("ak_JobManager", "JobManager may not be null for JobControlJob.");

			mk_JobManager	= ak_JobManager;
		}

        protected override async Task<Boolean> RunMethod(ISuspendNextJob suspender)
		{
			string ls_JobIdx;
			if (!Arguments.TryGetValue("job-idx", out ls_JobIdx))
				throw new k_ClientJobException(this, "Argument \"job-idx\" is missing.", e_JobResult.JR_IllegalJobDefinition);
			
			String ls_Command;
			if (!Arguments.TryGetValue("command", out ls_Command))
				throw new k_ClientJobException(this, "Argument \"command\" is missing.", e_JobResult.JR_IllegalJobDefinition);
			
			// Parsing is case-sensitive; an unknown name throws ArgumentException, which Command
			// records as JR_UnexpectedError with code 87.
			var le_Command = (e_JobCommands)Enum.Parse(typeof(e_JobCommands), ls_Command);
			
			IClientJob lk_Job = null; 
			if (!mk_JobManager.TryGetJob(ls_JobIdx, out lk_Job))
				throw new k_ClientJobException(this, "Unknown job-idx!", e_JobResult.JR_IllegalJobDefinition);
			
			bool lb_Successful = await lk_Job.Command(NonFunctionalSuspender.Default, le_Command);
			
			// The target job's result is sent even when that job refused the command.
			using (IClientCommand command = Connection.CommandFactory.JobResultClientCommand(lk_Job))
			{
				await Connection.SendCommandAsync(command, SenderAddress);
			}

			if (!lb_Successful)
			{
				Result = e_JobResult.JR_Rejected;
				ErrorMessage = "The job did not accept the command.";
			}
			
			// The control job finishes at once with full progress and Killed state; Result changes
			// only when the target refused.
			Progress = UInt16.MaxValue;
			State = e_JobExecutionState.JES_Killed; 
			
			return true;
		}
		
		private IClientJobManager mk_JobManager;
	}
}
