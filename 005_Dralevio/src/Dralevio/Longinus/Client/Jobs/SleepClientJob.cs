/*
 * Runs a sleep job that reads a whole number of seconds from its arguments and waits that long on
 * a dedicated thread. RunMethod starts the thread and reports success at once, so the end of the
 * job is signalled later, when Do_Work sets State to Ended whether or not the sleep failed.
 */
using NLog;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dralevio.Longinus.Client.Jobs;

using Dralevio.Longinus.Common;
using Dralevio.Longinus.Client.Net;

public class SleepClientJob() : k_ClientJobBase(JobName)
{
    public const string JobName = "SleepClientJob";
    #region Fields

    private static Logger s_Logger = LogManager.GetCurrentClassLogger();

    private Thread m_Thread;

    private int m_Time;

    #endregion

    #region Methods

    protected override Task<bool> RunMethod(ISuspendNextJob suspender)
    {
        if (!Arguments.TryGetValue("Seconds", out string strTime) || !int.TryParse(strTime, out m_Time))
        {
            throw new k_ClientJobException(this, "Could not read 'Seconds' parameter!", e_JobResult.ArgumentMissing);
        }

        s_Logger.Debug($"SleepJob started. Go to sleep for {m_Time}seconds");

        m_Thread = new Thread(() => { Do_Work(); });

        m_Thread.Name = "SleepJob";
        m_Thread.Start();

        return Task.FromResult(true);
    }

    private void Do_Work()
    {
        try
        {
            // Seconds become milliseconds here. A negative count such as -5 gives
            // Thread.Sleep(-5000), which throws, and the catch below records that as InvalidValue.
            Thread.Sleep(m_Time * 1000);
        }
        catch(Exception ex)
        {
            Result = e_JobResult.InvalidValue;
            ErrorMessage = ex.Message;
        }

        this.State = e_JobExecutionState.Ended;

        s_Logger.Debug($"SleepJob returned and finished sleeping for {m_Time}seconds");
    }

    #endregion
}
