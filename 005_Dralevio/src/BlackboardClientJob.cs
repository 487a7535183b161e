/*
 * Passes a blackboard synchronization request from the job's arguments to the connection. It reads
 * the blackboard id and the required class path, builds one synchronize command around the
 * injected blackboard manager, sends it to the job's sender and marks the job completed.
 */
using Microsoft;
using NLog;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common;
using Dralevio.Common;
using System;
using System.Threading.Tasks;

sealed class BlackboardClientJob : k_ClientJobBase
{
    private readonly Dralevio.Collections.SpecializedT.IBlackboardManager blackboard;


    public BlackboardClientJob(Dralevio.Collections.SpecializedT.IBlackboardManager blackboard)
        : base("SynchronizeBlackboard")
    {
        Requires.NotNull(blackboard, nameof(blackboard));

        this.blackboard = blackboard;
    }
    
            
    protected override async Task<bool> RunMethod(ISuspendNextJob handler)
    {
        var blackboardId = Arguments.GetNInt64Value("BlackboardId");
        // A missing ClassName argument ends the job with InvalidValue before any command is built.
        if(!Arguments.TryGetValue("ClassName", out var blackboardClassPath))
        {
            throw new k_ClientJobException(this, "ClassName is required", e_JobResult.InvalidValue);
        }

        // The using declaration disposes the command only when the method returns, so it stays
        // alive while the send is awaited.
        using var clientJobCommand = Connection.CommandFactory.SynchronizeBlackboardClientCommand(blackboard, blackboardClassPath, blackboardId, Dralevio.Longinus.Common.Blackboard.k_ClassPath<Dralevio.Longinus.Common.Blackboard.StC>.FP);

        await Connection.SendCommandAsync(clientJobCommand, SenderAddress);            

        this.State = e_JobExecutionState.Completed;

        return true;
    }
}
