/*
 * Client job that deletes every log message through the log manager and then reports success.
 */
using System.Threading.Tasks;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Jobs
{
    public partial class DeleteAllMachineLogsClientJob : k_ClientJobBase
    {
        private static readonly ILogger sm_Logger = LoggerFactory.Default.Create(nameof(DeleteAllMachineLogsClientJob));
        public const string JobName = "DeleteAllMachineLogs";

        private readonly ILogManager m_LogManager;

        protected override Task<bool> RunMethod(ISuspendNextJob nextJob)
        {
            // These bounds cover the whole range of long, so no message falls outside them.
            m_LogManager.DeleteMessages(long.MinValue, long.MaxValue);
            sm_Logger.Info("Deleted all Logs!");
            // The job runs synchronously and returns an already completed task.
            State = e_JobExecutionState.Succeeded;
            return Task.FromResult(true);
        }
    }
}
