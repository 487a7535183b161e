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
			string job_idx;
			if (!Arguments.TryGetValue("job-idx", out job_idx))
				throw new k_ClientJobException(this, "Argument \"job-idx\" is missing.", e_JobResult.JR_IllegalJobDefinition);
			
			String as_Command;
			if (!Arguments.TryGetValue("command", out as_Command))
				throw new k_ClientJobException(this, "Argument \"command\" is missing.", e_JobResult.JR_IllegalJobDefinition);
			
			var ae_Command = (e_JobCommands)Enum.Parse(typeof(e_JobCommands), as_Command);
			
			IClientJob lk_Job = null; 
			if (!mk_JobManager.TryGetJob(job_idx, out lk_Job))
				throw new k_ClientJobException(this, "Unknown job-idx!", e_JobResult.JR_IllegalJobDefinition);
			
			bool lb_Successful = await lk_Job.Command(NonFunctionalSuspender.Default, ae_Command);
			
			using (IClientCommand command = Connection.CommandFactory.JobResultClientCommand(lk_Job))
			{
				await Connection.SendCommandAsync(command, SenderAddress);
			}

			if (!lb_Successful)
			{
				Result = e_JobResult.JR_Rejected;
				ErrorMessage = "The job did not accept the command.";
			}
			
			Progress = 65535;
			State = e_JobExecutionState.JES_Killed; 
			
			return true;
		}
		
		private IClientJobManager mk_JobManager;
	}
}
