/*
 * Runs a script job in one of two ways, chosen by its language argument. PowerShell runs on this
 * client: RunMethod starts a worker thread, which starts a further "Script" thread, and each layer
 * enforces its own time limit. JavaScript is handed off to the job pool as a job that runs
 * elevated. The first run registers that job and records its id in Arguments. Later runs poll the
 * pool for the response. The State getter closes the job with an error if the pool no longer knows
 * the id. The threads share _PowerShell and _Timeout so that the outer thread can stop a script
 * that runs too long.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Management.Automation;
using System.Threading;
using System.Threading.Tasks;
using Longinus.Client.Contracts.Monitoring;
using Microsoft;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Common.JobSystem;
using SiteKiosk.Remote.Client.Jobs;

namespace Dralevio.Longinus.Client.Jobs
{
	public class k_ScriptClientJob : k_ClientJobBase, IDisposable
	{
		public const string JobName = k_JobNames.Script;
		private static readonly ILogger s_Logger;
		private readonly IJobPool _JobPool;
		private Language _Language;
		private string _ScriptCode;
		private Thread _Thread;
		private int _Timeout;
		private PowerShell _PowerShell;

		public k_ScriptClientJob(IJobPool jobPool) : base(k_JobNames.Script)
		{
			Requires.NotNull(jobPool, "jobPool");
			_JobPool = jobPool;
		}

		static k_ScriptClientJob()
		{
			var loggerFactory = LoggerFactory.Default;
			s_Logger = loggerFactory.Create("");
		}

		/// <summary>
		/// Once a JobId has been stored, a pool entry that has vanished before completion ends the
		/// job as a permanent error. The getter itself sets Result and State, so simply reading
		/// State can finish the job.
		/// </summary>
		public override e_JobExecutionState State
		{
			get
			{
				if (Arguments.TryGetValue(k_ArgumentNames.JobId, out var _) && _JobPool.GetJobInfo(JobIdx) == null && base.State != e_JobExecutionState.Completed)
				{
					ErrorMessage = "Unable to find job. Probably timed out.";
					Result = e_JobResult.PermanentError;
					State = e_JobExecutionState.Completed;
				}

				return base.State;
			}
			protected set { base.State = value; }
		}

		protected override Task<bool> RunMethod(ISuspendNextJob suspender)
		{
			// Each run re-parses the arguments, so invalid input fails on every call, including
			// the JavaScript polling calls.
			GetArguments(out var language, out _Language, out _ScriptCode, out _Timeout);
			if (_Language != Language.JavaScript)
			{
				_Thread = new Thread(InternalRunScript);
				_Thread.Start();
				// Waits at most 10 s and then returns regardless; the worker keeps running and
				// later sets State itself.
				_Thread.Join(10000);
			}
			else if (!Arguments.TryGetValue(k_ArgumentNames.JobId, out var jobId))
			{
				try
				{
					// Example with _Timeout = 30: the job's TimeoutDateUtc is now + 10 min 30 s,
					// and the pool keeps the entry for 15 min 30 s. After the entry is gone, the
					// State getter reports the job as lost.
					_JobPool.AddJobInfo(new k_JobInfo
					{
						Job = new k_Job
						{
							Id = JobIdx,
							Method = k_JobMethodNames.Script,
							Params = new Dictionary<string, string>
							{
								{
									k_JobMethodArgumentNames.ScriptLanguage,
									language
								},
								{
									k_JobMethodArgumentNames.ExecuteElevated,
									"true"
								},
								{
									k_JobMethodArgumentNames.Script,
									_ScriptCode
								}
							}
						},
						TimeoutDateUtc = DateTime.UtcNow.AddMinutes(10.0).AddSeconds(_Timeout)
					}, TimeSpan.FromMinutes(15L) + TimeSpan.FromSeconds(_Timeout));
					// Storing the id sends every later RunMethod call into the polling branch
					// below instead of registering the job again.
					Arguments.Add(k_ArgumentNames.JobId, JobIdx);
				}
				catch (Exception innerException)
				{
					throw new k_ClientJobException(this, "Unable to perform Job. JobIdx(" + JobIdx + ").Message:" + innerException.Message, e_JobResult.PermanentError, innerException);
				}
			}
			else
			{
				// A null response means the pool has no answer yet; State is left unchanged so the
				// job is run again later.
				k_Response response = _JobPool.GetResponse(jobId);
				if (response != null)
				{
					if (response.Error != null)
					{
						base.ErrorCode = response.Error.Code;
						base.ErrorMessage = response.Error.Message;
						Result = e_JobResult.PermanentError;
					}

					_JobPool.RemoveJob(jobId);
					State = e_JobExecutionState.Completed;
				}
			}

			return Task.FromResult(true);
		}

		protected override Task<bool> AbortMethod()
		{
			// Join(0) returns false only while the worker is still alive. Interrupting it breaks
			// its Join and sends it to the ThreadInterruptedException handler, which sets the
			// Error state.
			if (_Thread != null && !_Thread.Join(0))
			{
				_Thread.Interrupt();
				_Thread.Join(10000);
			}

			_Thread = null;
			return Task.FromResult(true);
		}

		private void InternalRunScript()
		{
			var thread = new Thread(RunScriptInternal);
			thread.Name = "Script";
			thread.Start();
			// Progress moves from 10 to 1000 when the inner thread succeeds.
			Progress = 10;
			try
			{
				if (!thread.Join(TimeSpan.FromSeconds(_Timeout)))
				{
					try
					{
						// Stopping the shared PowerShell instance ends a pipeline that an
						// interrupt alone may not reach. Failures are ignored so that the grace
						// join below still runs.
						_PowerShell?.Stop();
						thread.Interrupt();
					}
					catch
					{
					}

					thread.Join(10000);
				}

				// The inner thread sets Completed on both success and failure, so this only fires
				// when the script is still running after the grace period.
				if (State != e_JobExecutionState.Completed)
				{
					Result = e_JobResult.PermanentTimeoutError;
					ErrorMessage = "Timeout";
					State = e_JobExecutionState.Completed;
				}
			}
			catch (ThreadInterruptedException)
			{
				Result = e_JobResult.PermanentTimeoutError;
				ErrorMessage = "Job was interruped";
				State = e_JobExecutionState.Error;
			}
		}

		private void RunScriptInternal()
		{
			try
			{
				Requires.NotNullOrEmpty(_ScriptCode, "_ScriptCode");
				RunScriptInternal(_Language, _ScriptCode);
				Progress = 1000;
				State = e_JobExecutionState.Completed;
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				Result = e_JobResult.PermanentTimeoutError;
				ErrorMessage = ex.Message;
				State = e_JobExecutionState.Completed;
			}
		}

		private bool GetArguments([NotNull] out string stringLanguage, out Language language, [NotNull] out string scriptCode, out int timeout)
		{
			stringLanguage = GetArgumentByName(k_JobMethodArgumentNames.ScriptLanguage);
			// Matching ignores case, so "PS", "Powershell" and "javascript" are all accepted. Any
			// other value is rejected as a temporary error.
			if (!new Dictionary<string, Language>(StringComparer.OrdinalIgnoreCase)
			{
				{
					"javascript",
					Language.JavaScript
				},
				{
					"powershell",
					Language.Powershell
				},
				{
					"ps",
					Language.Powershell
				}
			}.TryGetValue(stringLanguage, out var parsedLanguage))
			{
				throw new k_ClientJobException(this, "Invalid script language " + stringLanguage, e_JobResult.TemporaryError);
			}

			language = parsedLanguage;
			if (!Arguments.TryGetValue(k_JobMethodArgumentNames.Script, out scriptCode) || string.IsNullOrEmpty(scriptCode))
			{
				throw new k_ClientJobException(this, "Script is missing", e_JobResult.TemporaryError);
			}

			var timeoutString = GetArgumentByName(k_JobMethodArgumentNames.TimeoutSeconds);
			if (!int.TryParse(timeoutString, out timeout))
			{
				throw new k_ClientJobException(this, "Invalid timeout " + timeoutString + "; integer required.", e_JobResult.TemporaryError);
			}

			return true;
		}

		/// <summary>
		/// Only PowerShell runs locally; the JavaScript branch in RunMethod never reaches here.
		/// </summary>
		private void RunScriptInternal(Language language, string scriptCode)
		{
			if (language != Language.Powershell)
			{
				throw new NotSupportedException("Script language '" + language + "' is not supported");
			}

			// The instance is published in _PowerShell before Invoke so that the timeout path in
			// InternalRunScript can call Stop on it.
			using (var powerShell = _PowerShell = PowerShell.Create())
			{
				powerShell.Commands.AddScript(scriptCode);
				powerShell.Streams.Progress.DataAdded += OnScriptData;
				powerShell.Invoke();
				// Non-terminating errors do not make Invoke throw. Only the first error record is
				// turned into an exception, using its ErrorDetails when present and otherwise the
				// record itself.
				if (powerShell.Streams.Error.Count > 0)
				{
					var errorRecord = powerShell.Streams.Error[0];
					throw new Exception((errorRecord.ErrorDetails ?? (object)errorRecord).ToString());
				}
			}
		}

		public void Dispose()
		{
			AbortMethod().Wait();
		}

		/// <summary>
		/// Progress records from the script are only written to the debug log.
		/// </summary>
		internal static void OnScriptData(object sender, DataAddedEventArgs args)
		{
			s_Logger.Debug(args.ToString());
		}
	}
}
