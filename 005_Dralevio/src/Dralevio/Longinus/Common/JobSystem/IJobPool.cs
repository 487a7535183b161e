using System;
using System.Collections.Generic;

namespace Dralevio.Longinus.Common.JobSystem
{
	/// <summary>
	/// Jobs the client hands to the kiosk: added with the time they are kept, taken by the kiosk
	/// (GetJobs, MarkAsReceived), answered (SetResponse) and removed by whoever added them.
	/// </summary>
	public interface IJobPool : IDisposable
	{
		void AddJobInfo(k_JobInfo ak_JobInfo, TimeSpan ar_KeepFor);

		/// <summary>The job, or null if there is none (removed or expired).</summary>
		k_JobInfo GetJobInfo(string as_JobId);

		/// <summary>The job's response, or null while there is none.</summary>
		k_Response GetResponse(string as_JobId);

		void RemoveJob(string as_JobId);

		/// <summary>The jobs not yet received nor timed out whose method starts with the prefix.</summary>
		IEnumerable<k_Job> GetJobs(string as_Prefix);

		void MarkAsReceived(IEnumerable<string> ak_Ids);

		/// <summary>Keeps the response with its job and calls the handlers registered for the job's method.</summary>
		void SetResponse(k_Response ak_Response);

		void RegisterResponseHandler(string as_Method, Action<k_Job, k_Response> ak_Handler);
		void UnregisterResponseHandler(Action<k_Job, k_Response> ak_Handler);
	}
}
