/*
 * Keeps jobs on a blackboard under a prefix, one item per job id with its own expiry. A producer
 * adds job infos. A consumer lists pending jobs by method prefix and marks them received. A
 * response then stores on the job and calls the handlers registered for that job's method. The
 * read-change-write in Update and the handler list share one lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dralevio.Collections.SpecializedT;

namespace Dralevio.Longinus.Common.JobSystem
{
	/// <summary>The job pool kept on the blackboard below a prefix: one item per job id, expiring when the job is no longer kept.</summary>
	public sealed class k_BlackboardJobPool : IJobPool, Dralevio.Longinus.Client.Net.JobSystem.IJobService
	{
		private readonly IBlackboard mk_Jobs;
		private readonly List<(string Method, Action<k_Job, k_Response> Handler)> mk_Handlers = new List<(string, Action<k_Job, k_Response>)>();

		public k_BlackboardJobPool(IBlackboardManager ak_Blackboard, string as_Prefix)
		{
			mk_Jobs = ak_Blackboard.Get(as_Prefix);
		}

		public void AddJobInfo(k_JobInfo ak_JobInfo, TimeSpan ar_KeepFor)
		{
			mk_Jobs.Set(ak_JobInfo.Job.Id, ak_JobInfo, ar_KeepFor);
		}

		public k_JobInfo GetJobInfo(string as_JobId)
		{
			return mk_Jobs.TryGetValue(as_JobId, out k_JobInfo lk_Info) ? lk_Info : null;
		}

		public k_Response GetResponse(string as_JobId)
		{
			return GetJobInfo(as_JobId)?.Response;
		}

		public void RemoveJob(string as_JobId)
		{
			mk_Jobs.Remove(as_JobId);
		}

		/// <summary>
		/// A job is listed only while it is not yet received and its TimeoutDateUtc is ahead of
		/// now. A null prefix matches every method, so "Enforce" matches
		/// "EnforceSiteKioskSettings". The ToList fixes the result at call time.
		/// </summary>
		public IEnumerable<k_Job> GetJobs(string as_Prefix)
		{
			return mk_Jobs.Select(i => i.Value.Value as k_JobInfo)
				.Where(i => i != null && !i.Received && i.TimeoutDateUtc > DateTime.UtcNow && (i.Job.Method ?? string.Empty).StartsWith(as_Prefix ?? string.Empty, StringComparison.Ordinal))
				.Select(i => i.Job).ToList();
		}

		public void MarkAsReceived(IEnumerable<string> ak_Ids)
		{
			foreach (string ls_Id in ak_Ids)
				Update(ls_Id, i => i.Received = true);
		}

		public void SetResponse(k_Response ak_Response)
		{
			k_JobInfo lk_Info = Update(ak_Response.Id, i => i.Response = ak_Response);
			// An unknown or already expired id stores nothing and calls no handler.
			if (lk_Info == null)
				return;
			List<Action<k_Job, k_Response>> lk_Handlers;
			// Handlers are copied under the lock and called outside it, so a handler may register
			// or unregister handlers without changing the list being walked.
			lock (mk_Handlers)
				lk_Handlers = mk_Handlers.Where(h => h.Method == lk_Info.Job.Method).Select(h => h.Handler).ToList();
			foreach (var lk_Handler in lk_Handlers)
				lk_Handler(lk_Info.Job, ak_Response);
		}

		public void RegisterResponseHandler(string as_Method, Action<k_Job, k_Response> ak_Handler)
		{
			lock (mk_Handlers)
				mk_Handlers.Add((as_Method, ak_Handler));
		}

		public void UnregisterResponseHandler(Action<k_Job, k_Response> ak_Handler)
		{
			lock (mk_Handlers)
				mk_Handlers.RemoveAll(h => h.Handler == ak_Handler);
		}

		public void Dispose()
		{
			mk_Jobs.Dispose();
		}

		/// <summary>Changes the stored job (keeping its expiry); null if there is none.</summary>
		private k_JobInfo Update(string as_JobId, Action<k_JobInfo> ak_Change)
		{
			// This is the same lock as the handler list's, so concurrent MarkAsReceived and
			// SetResponse calls cannot overwrite each other's change.
			lock (mk_Handlers)
			{
				k_JobInfo lk_Info = GetJobInfo(as_JobId);
				if (lk_Info == null)
					return null;
				ak_Change(lk_Info);
				mk_Jobs.SetValue(as_JobId, lk_Info);
				return lk_Info;
			}
		}
	}
}
