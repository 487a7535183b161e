using System;
using System.Threading.Tasks;

using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Common.JobSystem;

#region Class SessionJob

/// <summary>Remote jobs.</summary>
internal sealed class SessionJob : k_ClientJobBase
{

	#region Fields

	/// <summary>Job pool.</summary>
	private readonly IJobPool m_JobPool;

	#endregion

	#region Constructor

	/// <summary>Constructor.</summary>
	/// <param name="p_JobPool">Job pool object.</param>
	public SessionJob(IJobPool p_JobPool)
		: base("jobs")
	{
		Microsoft.Requires.NotNull<IJobPool>(p_JobPool, nameof(p_JobPool));

		// Remember.
		m_JobPool = p_JobPool;
	}

	#endregion

	#region Properties

	/// <summary>Current job progress.</summary>
	public override e_JobExecutionState State
	{
		get
		{
			// Check.
			if (Arguments.TryGetValue("JobId", out var s_JobId))
				if (m_JobPool.GetJobInfo(JobIdx) == null && base.State != e_JobExecutionState.Finished)
				{
					ErrorMessage = "Job not found, maybe due to timeout. You'd better run it again.";
					Result = e_JobResult.ErrorClientPreCondition;
					State = e_JobExecutionState.Finished;
				}

			// Return.
			return base.State;
		}
		protected set { base.State = value; }
	}

	#endregion

	#region Methods

	/// <summary>Execute the method string supplied via "commanline".</summary>
	/// <param name="p_SuspendNextJob">Can be used to suspend the next job pool job.</param>
	/// <remarks>This method sets the state to finished once the job is done or failed.</remarks>
	protected override Task<Boolean> RunMethod(ISuspendNextJob p_SuspendNextJob)
	{
		// New job?
		if (!Arguments.TryGetValue("JobId", out var s_JobId))
		{
			// Get job method.
			if (!Arguments.TryGetValue("Method", out var s_MethodName))
			{
				Result = e_JobResult.ErrorClientRequest;
				ErrorMessage = "Method not supplied. You need to set the \"Method\" argument.";
				State = e_JobExecutionState.Finished;
				return Task.FromResult(true);
			}

			// Get job type.
			if (!Arguments.TryGetValue("JobType", out var s_JobType))
			{
				Result = e_JobResult.ErrorClientRequest;
				ErrorMessage = "Job type not supplied. You need to set the \"JobType\" argument.";
				State = e_JobExecutionState.Finished;
				return Task.FromResult(true);
			}

			if (s_JobType != "client")
			{
				Result = e_JobResult.ErrorInternal;
				ErrorMessage = $"Unknown job type: \"{s_JobType}\" (must be \"client\").";
				State = e_JobExecutionState.Finished;
				return Task.FromResult(true);
			}

			// Remote job command.
			var s_LongJobCommand = default(String);

			// Select method.
			switch (s_MethodName)
			{
				case "Start":
					s_LongJobCommand = "start";
					p_SuspendNextJob.Suspend(TimeSpan.FromMinutes(2.0));
					break;

				case "JobStart":
					s_LongJobCommand = "job_start";
					p_SuspendNextJob.Suspend(TimeSpan.FromMinutes(2.0));
					break;

				case "Test":
					s_LongJobCommand = "test";
					break;

				case "CriticalTest":
					s_LongJobCommand = "file_disks";
					break;
			}

			// Error?
			if (s_LongJobCommand == null)
			{
				Result = e_JobResult.ErrorClientRequest;
				ErrorMessage = $"The job can't be started (see log). Check if \"Method\"={s_MethodName} is valid.";
				State = e_JobExecutionState.Finished;
				return Task.FromResult(true);
			}

			// Jump in.
			try
			{
				// Add job.
				m_JobPool.AddJobInfo(
					new k_JobInfo()
					{
						Job = new k_Job() { Id = JobIdx, Method = s_LongJobCommand },
						TimeoutDateUtc = DateTime.UtcNow.AddMinutes(10.0),
					},
					TimeSpan.FromMinutes(15.0));
				Arguments.Add("JobId", JobIdx);
			}
			catch (Exception s_E)
			{
				// Set result.
				Result = e_JobResult.ErrorInternal;
				ErrorMessage = $"Server job {JobIdx} of type \"{s_LongJobCommand}\" caused trouble: " + s_E.Message;
				State = e_JobExecutionState.Finished;
			}
		}
		else // We are waiting for response.
		{
			// Child job response.
			var s_Response = m_JobPool.GetResponse(s_JobId);
			if (s_Response != null)
			{
				// Child job error?
				if (s_Response.Error != null)
				{
					ErrorCode = s_Response.Error.Code;
					ErrorMessage = s_Response.Error.Message;
					Result = e_JobResult.ErrorInternal;
				}

				// Finished, used up.
				m_JobPool.RemoveJob(s_JobId);
				State = e_JobExecutionState.Finished;
			}
		}

		// Ready.
		return Task.FromResult(true);
	}

	#endregion
}

#endregion
