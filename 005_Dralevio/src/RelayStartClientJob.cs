/*
 * Starts the VNC session when an ActivateScreen job runs, logs the activation and reports the job
 * completed. The start gets no cancellation token, so the job waits until the session start
 * finishes.
 */
using Longinus.Client.Contracts.Monitoring;
using Microsoft;
using NLog;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common;
using System;
using System.Threading;
using System.Threading.Tasks;

internal sealed class RelayStartClientJob : k_ClientJobBase
{
    public const string JobName = "ActivateScreen";
    private readonly VncSession vncSession;

    public RelayStartClientJob(VncSession vncSession)
        : base(JobName)
    {
        Requires.NotNull(vncSession, nameof(vncSession));

        this.vncSession = vncSession;
    }

    static Logger logger = LogManager.GetCurrentClassLogger();

    protected override async Task<bool> RunMethod(ISuspendNextJob handler)
    {
        await vncSession.StartAsync(CancellationToken.None);
        
        logger.Info($"Activated screen");

        this.State = e_JobExecutionState.Completed;

        return true;
    }
}
