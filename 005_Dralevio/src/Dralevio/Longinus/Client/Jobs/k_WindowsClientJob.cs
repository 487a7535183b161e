/*
 * Carries out a Windows power command named by the WindowsCmd argument. For Logoff, Restart or
 * Shutdown it queues a follow-up job in the job pool, then starts a 60-second timer whose
 * continuation calls the matching IOsHelper method. The job marks itself completed right away
 * without waiting for the timer, and any other parsed command just completes. Restart and Shutdown
 * also ask the suspender to hold off the next job for two minutes.
 */
using System;
using System.Threading.Tasks;

using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Common.JobSystem;

using SiteKiosk.Remote.Client;

namespace Dralevio.Longinus.Client.Jobs
{
    public class k_WindowsClientJob : k_ClientJobBase
    {
        public const string JobName = ClientJobNames.k_WindowsCmd;
        /// <summary>
        /// Set in the static constructor from LoggerFactory.Default, not from the constructor's
        /// arguments; used only by the delayed callbacks.
        /// </summary>
        static readonly ILogger s_Logger;        
        readonly IOsHelper m_OsHelper;
        readonly ITerminalSessionHelper m_TerminalSessionHelper;
        readonly IJobPool m_JobPool;
        /// <summary>
        /// Delay before the OS action runs; it is also used to compute the ExecuteAt time of the
        /// queued job.
        /// </summary>
        readonly TimeSpan m_WorkTime = TimeSpan.FromSeconds(60);

        public k_WindowsClientJob(
            IJobPool jobPool,
            IOsHelper osHelper,
            ITerminalSessionHelper terminalSessionHelper)
            : base(ClientJobNames.k_WindowsCmd)
        {
            Microsoft.Requires.NotNull(jobPool, nameof(jobPool));
            Microsoft.Requires.NotNull(osHelper, nameof(osHelper));
            Microsoft.Requires.NotNull(terminalSessionHelper, nameof(terminalSessionHelper));
            m_JobPool = jobPool;
            m_OsHelper = osHelper;
            m_TerminalSessionHelper = terminalSessionHelper;
        }

        static k_WindowsClientJob()
        {
            var loggerFactory = LoggerFactory.Default;
            s_Logger = loggerFactory.Create(nameof(k_WindowsClientJob));
        }


        protected override Task<bool> RunMethod(ISuspendNextJob suspender)
        {
            string cmdStr;
            if (!Arguments.TryGetValue("WindowsCmd", out cmdStr))
            {
                throw new k_ClientJobException(this, "Command is not given!", e_JobResult.Failure);
            }

            // Parsing ignores case. A name that is not an e_WindowsCmd member makes Enum.Parse
            // throw.
            var cmd = (e_WindowsCmd)Enum.Parse(typeof(e_WindowsCmd), cmdStr, true);

            if (cmd == e_WindowsCmd.Logoff)
            {
                // Logoff needs a physical console session. Without one, the job fails with
                // TargetMachineBusy before anything is queued or scheduled.
                if (!m_TerminalSessionHelper.IsPhysicalConsoleExist())
                {
                    throw new k_ClientJobException(this, "Physical console not exists!", e_JobResult.TargetMachineBusy);
                }
                ReAddShutdownJob("Logoff", DateTime.UtcNow + m_WorkTime);
                // The delayed task is not awaited, so RunMethod returns before the logoff happens.
                // The continuation runs on the default scheduler whatever the delay's outcome.
                Task.Delay(m_WorkTime).ContinueWith(LogoffUser, TaskScheduler.Default).ConfigureAwait(false);
            }
            else if (cmd == e_WindowsCmd.Restart)
            {
                ReAddShutdownJob("Reboot", DateTime.UtcNow + m_WorkTime);
                Task.Delay(m_WorkTime).ContinueWith(Restart, TaskScheduler.Default).ConfigureAwait(false);
                suspender.Suspend(TimeSpan.FromMinutes(2));
            }
            else if (cmd == e_WindowsCmd.Shutdown)
            {
                ReAddShutdownJob("Shutdown", DateTime.UtcNow + m_WorkTime);
                Task.Delay(m_WorkTime).ContinueWith(Shutdown, TaskScheduler.Default).ConfigureAwait(false);
                suspender.Suspend(TimeSpan.FromMinutes(2));
            }

            State = e_JobExecutionState.Completed;
            return Task.FromResult(true);
        }

        /// <summary>
        /// Queues a k_WindowsCmd job with a new id, whose ExecuteAt is the UTC time of day in
        /// seconds; for example, 13:30:00 UTC gives 48600. The job info times out two minutes from
        /// now and is added with a two-minute span.
        /// </summary>
        private void ReAddShutdownJob(string cmd, DateTime utcDateTime)
        {
            var job = new k_JobInfo()
            {
                Job = new k_Job()
                {
                    Id = Guid.NewGuid().ToString(),
                    Method = ClientJobNames.k_WindowsCmd,
                    Params = new System.Collections.Generic.Dictionary<string, string>()
                    {
                        { "WindowsCmd", cmd },
                        { "ExecuteAt", utcDateTime.TimeOfDay.TotalSeconds.ToString() }
                    }
                },
                TimeoutDateUtc = DateTime.UtcNow.AddMinutes(2)
            };

            m_JobPool.AddJobInfo(job, TimeSpan.FromMinutes(2));
        }

        /// <summary>
        /// Each callback catches and logs at Info level, so a failing OS call does not surface as
        /// an unobserved task exception.
        /// </summary>
        private void LogoffUser(Task t)
        {
            try
            {
                m_OsHelper.LogoffUser();
            }
            catch (Exception ex)
            {
                s_Logger.Info(ex, "Error in Reboot {Message}", ex.Message);
            }
        }

        private void Restart(Task t)
        {
            try
            {
                m_OsHelper.Restart();
            }
            catch (Exception ex)
            {
                s_Logger.Info(ex, "Error in RestartSK {Message}", ex.Message);
            }
        }

        private void Shutdown(Task t)
        {
            try
            {
                m_OsHelper.Shutdown();
            }
            catch (Exception ex)
            {
                s_Logger.Info(ex, "Error in Shutdown {Message}", ex.Message);
            }
        }
   }
}
